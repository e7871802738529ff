/*
 * Declares XmlSerializer mappings for the device configuration documents. Enum member names, or
 * their XmlEnum overrides, are the exact text written and accepted, and class fields become child
 * elements. Each group names its schema namespace in XmlType, so enums with the same members, such
 * as EnableDisable and WMM, still bind to different namespaces. The only nested data is the IO
 * adaptor chain: IOAdaptorConfig holds one NetworkAdaptorConfig, which holds repeated
 * IPVersionConfig entries, and each of those holds repeated IPConfig addresses.
 */
namespace Chimera.Common.Serialization.LEDM {
    using System.Xml.Serialization;

    // Dictionary (dictionaries/1.0) values shared by the device configuration documents.

    [XmlType(Namespace="http://www.hp.com/schemas/imaging/con/dictionaries/1.0/")]
    public enum EnableDisable {
        /// <summary>
        /// Enum text is matched case-sensitively against member names, so a document holding
        /// Enabled instead of enabled fails to deserialize.
        /// </summary>
        enabled,
        disabled,
    }

    [XmlType(Namespace="http://www.hp.com/schemas/imaging/con/dictionaries/1.0/")]
    public enum OnOff {
        on,
        off,
    }

    [XmlType(Namespace="http://www.hp.com/schemas/imaging/con/dictionaries/1.0/")]
    public enum Plex {
        simplex,
        duplex,
    }

    [XmlType(Namespace="http://www.hp.com/schemas/imaging/con/dictionaries/1.0/")]
    public enum DaysOfWeek {
        /// <summary>
        /// Unlike the other dictionary enums these members are capitalized, so the text must be
        /// Sunday, not sunday, to be read.
        /// </summary>
        Sunday,
        Monday,
        Tuesday,
        Wednesday,
        Thursday,
        Friday,
        Saturday,
    }

    [XmlType(Namespace="http://www.hp.com/schemas/imaging/con/dictionaries/1.0/")]
    public enum EncryptionStrength {
        low,
        medium,
        high,
    }

    /// <summary>
    /// With no fields this type writes an empty element in the dictionaries namespace, and on read
    /// XmlSerializer skips any child elements it has no member for; the same holds for the other
    /// memberless classes below.
    /// </summary>
    [XmlType(Namespace="http://www.hp.com/schemas/imaging/con/dictionaries/1.0/")]
    public class Protocols8021x {
    }

    // IO configuration (ioconfigdyn): the adaptors and the IP addresses they hold.

    [XmlType(Namespace="http://www.hp.com/schemas/imaging/con/dictionaries/2009/04/06")]
    public class IOAdaptorConfig {
        /// <summary>
        /// A null value writes no NetworkAdaptorConfig element, because XmlSerializer omits null
        /// reference fields that aren't marked nullable.
        /// </summary>
        public NetworkAdaptorConfig NetworkAdaptorConfig;
    }

    [XmlType(Namespace="http://www.hp.com/schemas/imaging/con/dictionaries/2009/04/06")]
    public class NetworkAdaptorConfig {
        /// <summary>
        /// XmlElement on the array writes each entry as a sibling IPVersionConfig element with no
        /// wrapper; two entries give two consecutive IPVersionConfig children, and a null or empty
        /// array writes none.
        /// </summary>
        [XmlElement("IPVersionConfig")]
        public IPVersionConfig[] IPVersionConfig;
    }

    [XmlType(Namespace="http://www.hp.com/schemas/imaging/con/dictionaries/2009/04/06")]
    public class IPVersionConfig {
        /// <summary>
        /// As a non-nullable enum this is always written, so an entry built without setting it goes
        /// out as SupportsIPv4, the zero value.
        /// </summary>
        public IPVersionConfigIPVersionSupport IPVersionSupport;

        /// <summary>
        /// Same unwrapped layout: an IPv6 entry with two addresses writes IPVersionSupport followed
        /// by two IPConfig siblings in array order.
        /// </summary>
        [XmlElement("IPConfig")]
        public IPConfig[] IPConfig;
    }

    /// <summary>
    /// AnonymousType keeps this enum as an inline type of its element rather than a named schema
    /// type.
    /// </summary>
    [XmlType(AnonymousType=true, Namespace="http://www.hp.com/schemas/imaging/con/dictionaries/2009/04/06")]
    public enum IPVersionConfigIPVersionSupport {
        SupportsIPv4,
        SupportsIPv6,
    }

    [XmlType(Namespace="http://www.hp.com/schemas/imaging/con/dictionaries/2009/04/06")]
    public class IPConfig {
        /// <summary>
        /// Held as plain text with no format check, so any string is read and written unchanged.
        /// </summary>
        public string IPAddress;
    }

    [XmlType(Namespace="http://www.hp.com/schemas/imaging/con/ledm/ioconfigdyn/2007/11/1")]
    public class HostDomainNameSettings {
    }

    [XmlType(Namespace="http://www.hp.com/schemas/imaging/con/ledm/ioconfigdyn/2007/11/1")]
    public class NetworkSettings {
    }

    // Product configuration (productconfigdyn)

    [XmlType(Namespace="http://www.hp.com/schemas/imaging/con/ledm/productconfigdyn/2007/11/05")]
    public class ProductInformation {
    }

    /// <summary>
    /// TypeName binds this class to the XML type ProductSettings in a different productconfigdyn
    /// namespace from ProductInformation and Memory, while code must use the name ProductSettings1.
    /// </summary>
    [XmlType(TypeName="ProductSettings", Namespace="http://www.hp.com/schemas/imaging/con/ledm/productconfigdyn/2009/03/16")]
    public class ProductSettings1 {
    }

    [XmlType(Namespace="http://www.hp.com/schemas/imaging/con/ledm/productconfigdyn/2007/11/05")]
    public class Memory {
    }

    [XmlType(Namespace="http://www.hp.com/schemas/imaging/con/ledm/productconfigdyn/2007/11/05")]
    public class Address {
    }

    // Wireless (wifi) values and the adaptor profiles of iomgmt.

    [XmlType(Namespace="http://www.hp.com/schemas/imaging/con/ledm/iomgmt/2008/11/30")]
    public class AccessPointProfile {
    }

    [XmlType(Namespace="http://www.hp.com/schemas/imaging/con/ledm/iomgmt/2008/11/30")]
    public class EthProfile {
    }

    [XmlType(Namespace="http://www.hp.com/schemas/imaging/con/ledm/iomgmt/2008/11/30")]
    public class KeyInfo {
    }

    [XmlType(Namespace="http://www.hp.com/schemas/imaging/con/wifi/2009/06/26")]
    public enum CommunicationMode {
        infrastructure,
        adHoc,
    }

    [XmlType(Namespace="http://www.hp.com/schemas/imaging/con/wifi/2009/06/26")]
    public enum EncryptionType {
        none,
        wep,
        tkip,
        aes,
    }

    [XmlType(Namespace="http://www.hp.com/schemas/imaging/con/wifi/2009/06/26")]
    public enum AuthenticationMode {
        open,
        shared,
        wpaPersonal,
        wpa2Personal,
        wpaEnterprise,
    }

    [XmlType(Namespace="http://www.hp.com/schemas/imaging/con/wifi/2009/06/26")]
    public enum Locale {
        us,
        row,
    }

    [XmlType(Namespace="http://www.hp.com/schemas/imaging/con/wifi/2009/06/26")]
    public enum TxBufferSize {
        small,
        large,
    }

    [XmlType(Namespace="http://www.hp.com/schemas/imaging/con/wifi/2009/06/26")]
    public enum ChannelWidth {
        /// <summary>
        /// C# identifiers can't start with a digit, so XmlEnum maps Item20MHz to the text 20MHz and
        /// back; the Item prefix never appears in XML.
        /// </summary>
        [XmlEnum("20MHz")]
        Item20MHz,
        [XmlEnum("40MHz")]
        Item40MHz,
    }

    /// <summary>
    /// WMM repeats the members of EnableDisable in the wifi namespace, so a value of one can't be
    /// assigned to a field of the other without a cast.
    /// </summary>
    [XmlType(Namespace="http://www.hp.com/schemas/imaging/con/wifi/2009/06/26")]
    public enum WMM {
        enabled,
        disabled,
    }

    [XmlType(Namespace="http://www.hp.com/schemas/imaging/con/wifi/2009/06/26")]
    public enum GuardInterval {
        /// <summary>
        /// short and long are C# keywords, so the members carry an Interval suffix and XmlEnum
        /// restores the plain text short and long.
        /// </summary>
        [XmlEnum("short")]
        shortInterval,
        [XmlEnum("long")]
        longInterval,
    }

    [XmlType(Namespace="http://www.hp.com/schemas/imaging/con/wifi/2009/06/26")]
    public enum Compatibility {
        compatible,
        notCompatible,
    }

    [XmlType(Namespace="http://www.hp.com/schemas/imaging/con/wifi/2009/06/26")]
    public enum RsnEncryption {
        tkip,
        aes,
        tkipAes,
    }

    [XmlType(Namespace="http://www.hp.com/schemas/imaging/con/wifi/2009/06/26")]
    public enum RsnAuthorization {
        psk,
        eap,
    }

    [XmlType(Namespace="http://www.hp.com/schemas/imaging/con/wifi/2009/06/26")]
    public enum WEPBitDepth {
        /// <summary>
        /// XmlEnum writes 64 or 128, but the underlying values are 0 and 1, so casting to int does
        /// not give the bit depth.
        /// </summary>
        [XmlEnum("64")]
        Item64,
        [XmlEnum("128")]
        Item128,
    }

    [XmlType(Namespace="http://www.hp.com/schemas/imaging/con/wifi/2009/06/26")]
    public enum WEPKeyIndex {
        /// <summary>
        /// Key indexes are 1 to 4 in XML, while Item1 to Item4 have underlying values 0 to 3, so
        /// (int)WEPKeyIndex.Item3 is 2.
        /// </summary>
        [XmlEnum("1")]
        Item1,
        [XmlEnum("2")]
        Item2,
        [XmlEnum("3")]
        Item3,
        [XmlEnum("4")]
        Item4,
    }

    [XmlType(Namespace="http://www.hp.com/schemas/imaging/con/wifi/2009/06/26")]
    public enum IEEE80211Variants {
        /// <summary>
        /// XmlEnum carries dotted text such as 802.11n, which can't be an identifier.
        /// </summary>
        [XmlEnum("802.11a")]
        Item80211a,
        [XmlEnum("802.11b")]
        Item80211b,
        [XmlEnum("802.11g")]
        Item80211g,
        [XmlEnum("802.11n")]
        Item80211n,
    }

    [XmlType(Namespace="http://www.hp.com/schemas/imaging/con/wifi/2009/06/26")]
    public class VsaCode {
    }

    [XmlType(Namespace="http://www.hp.com/schemas/imaging/con/wifi/2009/06/26")]
    public enum WpsStatus {
        idle,
        inProgress,
        success,
        failed,
    }

    [XmlType(Namespace="http://www.hp.com/schemas/imaging/con/wifi/2009/06/26")]
    public enum WpsReason {
        none,
        timeout,
        overlap,
    }

    // Fax receive settings (fax)

    [XmlType(Namespace="http://www.hp.com/schemas/imaging/con/fax/2008/06/13")]
    public enum ReceiveAnswerMode {
        automatic,
        manual,
    }

    [XmlType(Namespace="http://www.hp.com/schemas/imaging/con/fax/2008/06/13")]
    public enum ReceiveFaxTelRingTime {
        standard,
        extended,
    }

    [XmlType(Namespace="http://www.hp.com/schemas/imaging/con/fax/2008/06/13")]
    public enum ReceiveDistinctiveRing {
        allRings,
        singleRing,
        doubleRing,
        tripleRing,
    }

    [XmlType(Namespace="http://www.hp.com/schemas/imaging/con/fax/2008/06/13")]
    public enum ReceiveMediaSize {
        letter,
        a4,
        legal,
    }

    [XmlType(Namespace="http://www.hp.com/schemas/imaging/con/fax/2008/06/13")]
    public enum ReceiveForward {
        /// <summary>
        /// This off is a separate member from OnOff.off; both write the text off, but in different
        /// namespaces.
        /// </summary>
        off,
        forward,
        printAndForward,
    }

    [XmlType(Namespace="http://www.hp.com/schemas/imaging/con/fax/2008/06/13")]
    public enum InputBin {
        auto,
        tray1,
        tray2,
    }

    [XmlType(Namespace="http://www.hp.com/schemas/imaging/con/ledm/faxconfigdyn/2009/03/03")]
    public class ForwardScheduleSettings {
    }

    // Resource map (resourcemap)

    [XmlType(Namespace="http://www.hp.com/schemas/imaging/con/ledm/resourcemap/2009/01/27")]
    public class ResourceLink {
    }

    [XmlType(Namespace="http://www.hp.com/schemas/imaging/con/ledm/resourcemap/2009/01/27")]
    public class ResourceMap {
    }

    /// <summary>
    /// Member names are lowercase, so the method text is read and written as get, put, post or
    /// delete.
    /// </summary>
    [XmlType(Namespace="http://www.hp.com/schemas/imaging/con/ledm/resourcemap/2009/01/27")]
    public enum Method {
        get,
        put,
        post,
        delete,
    }

    [XmlType(Namespace="http://www.hp.com/schemas/imaging/con/ledm/2007/09/21")]
    public enum Privacy {
        /// <summary>
        /// public and private are C# keywords, so the Access suffix stays in code and XmlEnum
        /// writes public or private.
        /// </summary>
        [XmlEnum("public")]
        publicAccess,
        [XmlEnum("private")]
        privateAccess,
    }
}
