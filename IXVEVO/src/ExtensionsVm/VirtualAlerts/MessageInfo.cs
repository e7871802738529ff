/*
 * Holds one virtual alert message: the DataMember properties are filled from serialized data under
 * their wire names, while the dates, title bar, parameter and HTML content are set separately.
 * RemoveMessage raises RemoveButtonClickedEvent with the message as sender.
 */
using System;
using System.Runtime.Serialization;
using IXVEVO.ExtensionViewModels.CommonUi;

namespace IXVEVO.ExtensionsVm.VirtualAlerts
{
    [DataContract]
    public class MessageInfo
    {
        /// <summary> Occurs when remove button Clicked. </summary>  
        public event VirtualAlertsPromoRemoveEventHandler RemoveButtonClickedEvent;

        public IShellTitleBar ShellTitleBar { get; set; }

        public object Parameter { get; set; }

        [DataMember(Name = "messageId")]
        public string MessageId { get; set; }

        [DataMember(Name = "messageTitle")]
        public string Title { get; set; }

        [DataMember(Name = "messageSubtitle")]
        public string SubTitle { get; set; }

        [DataMember(Name = "messageThumbnailUrl")]
        public string Image { get; set; }

        [DataMember(Name = "createDateTime")]
        public string CreateDateFullStr { get; set; }

        /// <summary>
        /// Not a data member, so deserialization leaves it unset; only CreateDateFullStr receives
        /// the raw text.
        /// </summary>
        public DateTime CreateDate { get; set; }
    
        /// <summary>
        /// Parts are joined without zero padding, so month 3 and day 5 give "3-5-" followed by the
        /// year.
        /// </summary>
        public string CreateDateShortStr => CreateDate.Month + "-" + CreateDate.Day + "-" + CreateDate.Year;

        [DataMember(Name = "toDate")]
        public string EndDateFullStr { get; set; }

        public DateTime EndDate { get; set; }
	    /// <summary>
	    /// The "d" short date pattern follows the current culture, unlike the fixed order of
	    /// CreateDateShortStr.
	    /// </summary>
	    public string EndDateStr => EndDate.ToString("d");

        public string PromoHtmlContent { get; set; }



        public delegate void VirtualAlertsPromoRemoveEventHandler(object sender);

        public void RemoveMessage()
        {
            // With no subscribers, removal does nothing.
            if (RemoveButtonClickedEvent != null)
            {
                RemoveButtonClickedEvent(this);
            }
        }
    }
}
