/*
 * A data-contract wrapper for serializing a set of discovered devices. Items is an array snapshot
 * of an observable collection that the UI can bind to.
 */
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.Serialization;
using Chimera.Discovery.WSDiscovery;

namespace Chimera.Discovery.DataModel
{
    /// <summary>
    /// The KnownType attributes let WSDiscoveredDevice instances serialize through the
    /// DiscoveredDevice-typed array.
    /// </summary>
    [DataContract(Name = "DiscoveredDeviceList")]
    [KnownType(typeof(DiscoveredDevice))]
    [KnownType(typeof(WSDiscoveredDevice))]
    public class DiscoveredDeviceList
    {
        protected ObservableCollection<DiscoveredDevice> ItemList_;

        [DataMember]
        public DiscoveredDevice[] Items
        {
            get {
                // The getter returns a new array on each read, so changes to that array do not
                // reach the list.
                return ItemList.ToArray();
            }
            set
            {
                // Items are added one by one, so a listener sees a Reset followed by one Add event
                // per device.
                ItemList.Clear();
                foreach (DiscoveredDevice device in value)
                {
                    ItemList.Add(device);
                }
            }
        }

        public ObservableCollection<DiscoveredDevice> ItemList
        {
            // The collection is created lazily because DataContractSerializer does not run
            // constructors or field initializers, and the field can be null after deserialization.
            get { return ItemList_?? (ItemList_ = new ObservableCollection<DiscoveredDevice>()); }
        }
    }
}
