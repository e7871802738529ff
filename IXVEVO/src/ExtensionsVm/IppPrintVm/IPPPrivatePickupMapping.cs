/*
 * Pairs PrivatePickupMode values with localized names and decides which ones the UI offers from
 * the cloud-pull flags on a DeviceDataContract. IppPrivatePickupMode only holds one value and its
 * name. PrivatePickupModeMapping builds the On, Off, Required and Invalid entries.
 * CreateCollection uses the mapping list only as a null check and picks entries directly from the
 * device flags.
 */
using IXVEVO.Jarvis.DeviceSvcs;
using IXVEVO.ExtensionsVm.IppPrintVm.Abstractions;
using HPResourceInstance.Abstractions;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace IXVEVO.ExtensionsVm.IppPrintVm
{
    public class IppPrivatePickupMode : IIppPrivatePickupMode
    {
        private PrivatePickupMode _ippIdentifier;


        private string _localizedName;

        public IppPrivatePickupMode() { }

        public IppPrivatePickupMode(
          PrivatePickupMode id,
          string name)

        {
            _localizedName = name;
            _ippIdentifier = id;
        }



        #region IIppPrivatePickupMode implementation
        public string LocalizedName
        {
            get
            {
                return _localizedName;
            }
            set
            {
                _localizedName = value;
            }
        }



        public PrivatePickupMode IppIdentifier
        {
            get
            {
                return _ippIdentifier;
            }
            set
            {
                _ippIdentifier = value;
            }
        }




        #endregion
    }


    public class PrivatePickupModeMapping
    {
        private IResourceInstance _resourceInstance;

        public readonly IppPrivatePickupMode PrivatePickupOn;
        public readonly IppPrivatePickupMode PrivatePickupOff;
        public readonly IppPrivatePickupMode PrivatePickupRequired;
        public readonly IppPrivatePickupMode PrivatePickupInvalid;

        public readonly List<IIppPrivatePickupMode> PrivatePickupModeMappingList;

        public PrivatePickupModeMapping(IResourceInstance resourceInstance)
        {
            _resourceInstance = resourceInstance;

            PrivatePickupOn = new IppPrivatePickupMode(PrivatePickupMode.On, _resourceInstance.GetString("IppPrint_PrivatePickup_On"));
            PrivatePickupOff = new IppPrivatePickupMode(PrivatePickupMode.Off, _resourceInstance.GetString("IppPrint_PrivatePickup_Off"));
            PrivatePickupRequired = new IppPrivatePickupMode(PrivatePickupMode.Required, _resourceInstance.GetString("IppPrint_PrivatePickup_Required"));
            // Invalid gets an empty name and is not put in the mapping list, and CreateCollection
            // never adds it.
            PrivatePickupInvalid = new IppPrivatePickupMode(PrivatePickupMode.Invalid, String.Empty);

            PrivatePickupModeMappingList = new List<IIppPrivatePickupMode>() { PrivatePickupRequired, PrivatePickupOff, PrivatePickupOn };

        }

        /// <summary>
        /// Decision table: if cloud pull is supported and enabled, only Required is added.
        /// Otherwise, if it is supported and settable, Off then On are added. A null ddc,
        /// unsupported cloud pull, or support that is neither enabled nor settable adds nothing.
        /// Entries are appended to the existing collection.
        /// </summary>
        public void CreateCollection(ObservableCollection<IIppPrivatePickupMode> ippPrivatePickupModeCollection, DeviceDataContract ddc)
        {

            if (ippPrivatePickupModeCollection != null)
            {
                if (PrivatePickupModeMappingList != null)
                {
                    bool InvalidFlag = false;

                    if ((ddc != null) && (InvalidFlag == false))
                    {
                        // Enabled is checked before settable, so a device that is both enabled and
                        // settable is offered Required alone.
                        if (ddc.IsCloudPullSupported && ddc.IsCloudPullEnabled)
                        {
                            ippPrivatePickupModeCollection.Add(PrivatePickupRequired);
                            return;
                        }
                        else if (ddc.IsCloudPullSupported && ddc.IsCloudPullSettable)
                        {
                            ippPrivatePickupModeCollection.Add(PrivatePickupOff);
                            ippPrivatePickupModeCollection.Add(PrivatePickupOn);
                        }

                    }
                }
            }
        }
    }
}
