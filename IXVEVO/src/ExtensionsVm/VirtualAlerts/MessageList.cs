/*
 * Declares the data contracts for offer messages. An internal class carries one offer's type,
 * validity window, display text, links, email prompts and terms, all as plain strings. A public
 * envelope holds an array of message entries. Both use opt-in DataContract serialization, so only
 * members marked DataMember are read or written.
 */
using System.Runtime.Serialization;
using IXVEVO.Jarvis.Storage;
using IXVEVO.Jarvis.Definitions;
using IXVEVO.Jarvis.Auth;
using IXVEVO.Jarvis.Logger;
using System.Net.Http;
using IXVEVO.AppTracking;
using IXVEVO.UsageTracking;

namespace IXVEVO.ExtensionsVm.VirtualAlerts
{
    /// <summary>
    /// Offer message payload. The names in DataMember are the JSON keys, so renaming a property
    /// does not change the wire format. The dates are kept as raw strings and are not parsed here.
    /// </summary>
    [DataContract]
    class MessageDetails
    {
        /// <summary>
        /// None of these members set IsRequired, so a key missing from the payload leaves its
        /// property null rather than failing deserialization.
        /// </summary>
        [DataMember(Name = "offerType")]
        public string OfferType { get; set; }

        [DataMember(Name = "fromDate")]
        public string FromDate { get; set; }

        [DataMember(Name = "toDate")]
        public string ToDate { get; set; }

        [DataMember(Name = "offerTitle")]
        public string OfferTitle { get; set; }

        [DataMember(Name = "offerPrompt")]
        public string OfferPrompt { get; set; }

        [DataMember(Name = "offerDescription")]
        public string OfferDescription { get; set; }

        [DataMember(Name = "offerInstructions")]
        public string OfferInstructions { get; set; }

        /// <summary>
        /// The URL members are plain strings, so nothing checks their format on read, and a
        /// malformed link shows up only where it is used.
        /// </summary>
        [DataMember(Name = "mediaUrl")]
        public string MediaUrl { get; set; }

        [DataMember(Name = "imageUrl")]
        public string ImageUrl { get; set; }

        [DataMember(Name = "imageAltText")]
        public string ImageAltText { get; set; }

        [DataMember(Name = "redeemButtonUrl")]
        public string RedeemButtonUrl { get; set; }

        [DataMember(Name = "redeemButtonText")]
        public string RedeemButtonText { get; set; }

        [DataMember(Name = "enterEmailText")]
        public string EnterEmailText { get; set; }

        [DataMember(Name = "emailButtonText")]
        public string EmailButtonText { get; set; }

        [DataMember(Name = "emailSuppliedSuccessMessage")]
        public string EmailSuppliedSuccessMessage { get; set; }

        [DataMember(Name = "emailSuppliedErrorMessage")]
        public string EmailSuppliedErrorMessage { get; set; }

        [DataMember(Name = "postActionButtonText")]
        public string PostActionButtonText { get; set; }

        [DataMember(Name = "postActionUrl")]
        public string PostActionUrl { get; set; }

        /// <summary>
        /// The terms group has its own button text, link and description, and like every other
        /// member each one may be absent and stay null.
        /// </summary>
        [DataMember(Name = "termsButtonText")]
        public string TermsButtonText { get; set; }

        [DataMember(Name = "termsUrl")]
        public string TermsUrl { get; set; }

        [DataMember(Name = "termsDescription")]
        public string TermsDescription { get; set; }

        [DataMember(Name = "emailTemplateName")]
        public string EmailTemplateName { get; set; }
    }

    /// <summary>
    /// The top-level envelope. The "messages" array maps to MessageInfoList and is null when the
    /// key is absent.
    /// </summary>
    [DataContract]
    public class MessageList
    {
        /// <summary>
        /// An empty "messages" array yields a zero-length array, which callers must tell apart from
        /// the null left by an absent key.
        /// </summary>
        [DataMember(Name = "messages")]
        public MessageInfo[] MessageInfoList { get; set; }
    }
}
