/*
 * Defines the object model that XmlSerializer fills from a tile configuration document: an
 * ApplicationItems root holds Group entries, and each Group holds its AppItem tiles plus its own
 * behavior numbers. Every flag is kept exactly as the raw element text, and a matching read-only
 * Boolean property turns it into true only when the text, lowercased, equals "true". Behavior
 * flags work differently: the XML lists integers, and each Behavior property tests whether its
 * number is in that list. Apart from the settable IsLocked, no property changes state, so values
 * stay as deserialized and reading them in any order gives the same answers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace IXVEVO.ExtensionViewModels.CommonUi
{
    /// <summary>
    /// One tile entry inside a group's GroupItems list. XmlSerializer needs the public
    /// parameterless constructor and the public get/set properties; the computed read-only
    /// properties are not read from the XML. An element that is missing leaves its string null. An
    /// element that is present but empty gives an empty string.
    /// </summary>
    public class AppItem
    {
        /// <summary>
        /// Extension, Command, SortId and PageId have no converting wrapper and reach callers as
        /// plain text. SortId is therefore a string, not a number.
        /// </summary>
        [XmlElement("Extension")]
        public string Extension { get; set; }
        [XmlElement("Command")]
        public string Command { get; set; }
        [XmlElement("SortId")]
        public string SortId { get; set; }
        [XmlElement("Enabled")]
        public string Enabled { get; set; }
        [XmlElement("DisableForOem")]
        public string DisableForOem { get; set; }
        /// <summary>
        /// XML element names are case-sensitive, so the spelling in each XmlElement attribute must
        /// match the document exactly. For example, "DisableForWFH" will not bind an element
        /// written "DisableForWfh".
        /// </summary>
        [XmlElement("DisableForWFH")]
        public string DisableForWFH { get; set; }
        [XmlElement("DisableForOfficeMode")]
        public string DisableForOfficeMode { get; set; }
        [XmlElement("DisableForMac")]
        public string DisableForMac { get; set; }
        [XmlElement("DisableForWin")]
        public string DisableForWin { get; set; }
        [XmlElement("PageId")]
        public string PageId { get; set; }
        [XmlElement("DisableOnArm")]
        public string DisableOnArm { get; set; }
        [XmlElement("DisableOnPhone")]
        public string DisableOnPhone { get; set; }
        [XmlElement("DisableOnDesktop")]
        public string DisableOnDesktop { get; set; }
        [XmlElement("PiwSupportRequired")]
        public string PiwSupportRequired { get; set; }
        [XmlElement("FaxSupportRequired")]
        public string FaxSupportRequired { get; set; }
        [XmlElement("DisableForInkjet")]
        public string DisableForInkjet { get; set; }
        [XmlElement("DeviceRequired")]
        public string DeviceRequired { get; set; }
        [XmlElement("InstalledRequired")]
        public string InstalledRequired { get; set; }
        [XmlElement("ScanSupportRequired")]
        public string ScanSupportRequired { get; set; }
        [XmlElement("WebCamRequired")]
        public string WebCamRequired { get; set; }
        [XmlElement("InstantInkCapableDeviceRequired")]
        public string InstantInkCapableDeviceRequired { get; set; }
        [XmlElement("Gen2OrUcdeDeviceRequired")]
        public string Gen2OrUcdeDeviceRequired { get; set; }
        [XmlElement("DisableForRemotePrinter")]
        public string DisableForRemotePrinter { get; set; }
        [XmlElement("EnableOnlyForRemotePrinter")]
        public string EnableOnlyForRemotePrinter { get; set; }
        [XmlElement("DisableForUsbPrinter")]
        public string DisableForUsbPrinter { get; set; }
        [XmlElement("HideWhenPlusSelected")]
        public string HideWhenPlusSelected { get; set; }
        [XmlElement("HideWhenPrivatePickupOn")]
        public string HideWhenPrivatePickupOn { get; set; }
        [XmlElement("ShowWhenOnlyPlusInCarousel")]
        public string ShowWhenOnlyPlusInCarousel { get; set; }
        [XmlElement("EnableWhenCloudScanEntitlementPresent")]
        public string EnableWhenCloudScanEntitlementPresent { get; set; }
        [XmlElement("ShowWhenSmartTasksEnabled")]
        public string ShowWhenSmartTasksEnabled { get; set; }
        [XmlElement("ShowWhenSoftFaxEnabled")]
        public string ShowWhenSoftFaxEnabled { get; set; }
        [XmlElement("SmartClickEnabled")]
        public string SmartClickEnabled { get; set; }
        [XmlElement("HideWhenSmartClickPrinter")]
        public string HideWhenSmartClickPrinter { get; set; }
        /// <summary>
        /// Behavior integers read from the XML. The behavior properties below call Contains on this
        /// list when it is present.
        /// </summary>
        [XmlArray("Behaviors")]
        [XmlArrayItem("Behavior")]
        public List<Int32> Behaviors { get; set; }
        /// <summary>
        /// These two flags are read together with the Regions and HomeRegions lists below, through
        /// IsCurrentRegionSupported and IsCurrentRegionSupportedOnHome. This class does not combine
        /// them; callers decide how the flag and the list interact.
        /// </summary>
        [XmlElement("SupportedRegionsOnly")]
        public string SupportedRegionsOnly { get; set; }
        [XmlElement("SupportedRegionsOnHomeOnly")]
        public string SupportedRegionsOnHomeOnly { get; set; }
        [XmlElement("LoginRequired")]
        public string LoginRequired { get; set; }
        [XmlElement("ClaimPrinterRequired")]
        public string ClaimPrinterRequired { get; set; }
        [XmlElement("PrivatePickupOnRequired")]
        public string PrivatePickupOnRequired { get; set; }
        [XmlElement("PrivatePickupCapRequired")]
        public string PrivatePickupCapRequired { get; set; }
        [XmlElement("EnableForIInkRegion")]
        public string EnableForIInkRegion { get; set; }
        [XmlElement("EnableForHpcRegion")]
        public string EnableForHpcRegion { get; set; }
        [XmlElement("EnableForUcdeHPPlusUser")]
        public string EnableForUcdeHPPlusUser { get; set; }
        [XmlElement("DisableForUcdeHPPlusUser")]
        public string DisableForUcdeHPPlusUser { get; set; }
        [XmlElement("EnableForDeviceWithShortcutSync")]
        public string EnableForDeviceWithShortcutSync { get; set; }
        [XmlElement("DisableForIIRegionIfNoDeviceOrIiCapableDevice")]
        public string DisableForIIRegionIfNoDeviceOrIiCapableDevice { get; set; }
        /// <summary>
        /// Filled from a Regions element containing Region children. If the Regions element is
        /// absent, the list stays null, and the null checks in the region methods turn that into
        /// false.
        /// </summary>
        [XmlArray("Regions")]
        [XmlArrayItem("Region")]
        public List<string> Regions { get; set; }
        [XmlArray("HomeRegions")]
        [XmlArrayItem("HomeRegion")]
        public List<string> HomeRegions { get; set; }
        /// <summary>
        /// The XML element is named TileColor, while the property carries a String suffix because
        /// the value is kept unparsed. IsTileColorSpecified only tests whether this text is
        /// present.
        /// </summary>
        [XmlElement("TileColor")]
        public string TileColorString { get; set; }
        [XmlElement("TextColor")]
        public string TextColorString { get; set; }
        /// <summary>
        /// Raw text of the TileImage element. IsTileImageSpecified and TileImage test only whether
        /// it is present, while TileImageValue parses it as a Boolean.
        /// </summary>
        [XmlElement("TileImage")]
        public string TileImageString { get; set; }
        [XmlElement("TileGlyph")]
        public string TileGlyphString { get; set; }
        [XmlElement("WizardSupportRequired")]
        public string WizardSupportRequired { get; set; }
        [XmlElement("Lockable")]
        public string Lockable { get; set; }
        [XmlElement("LockedWhenNoLogin")]
        public string LockedWhenNoLogin { get; set; }
        [XmlElement("UsingEntitlements")]
        public string UsingEntitlements { get; set; }
        [XmlElement("EntitlementRequired")]
        public string EntitlementRequired { get; set; }
        [XmlElement("OwnerRequired")]
        public string OwnerRequired { get; set; }
        [XmlElement("SmartSecuritySupported")]
        public string SmartSecuritySupported { get; set; }
        [XmlElement("DisableForAPv2OrHigher")]
        public string DisableForAPv2OrHigher { get; set; }
        [XmlElement("DisableForAPv1")]
        public string DisableForAPv1 { get; set; }
        /// <summary>
        /// These element names use a lowercase "for", and the Is... properties that read them keep
        /// the same spelling. Renaming either one without the other will stop the element from
        /// binding.
        /// </summary>
        [XmlElement("DisableforConnectAnywhereOnly")]
        public string DisableforConnectAnywhereOnly { get; set; }
        [XmlElement("DisableforPOTGUnAvailable")]
        public string DisableforPOTGUnAvailable { get; set; }
        [XmlElement("DisableForSMBUsers")]
        public string DisableForSMBUsers { get; set; }
        [XmlElement("DisableForYetiPrinter")]
        public string DisableForYetiPrinter { get; set; }
        [XmlElement("EnableForYetiPrinter")]
        public string EnableForYetiPrinter { get; set; }
        [XmlElement("PrinterPrivacyUpdateUrlExists")]
        public string PrinterPrivacyUpdateUrlExists { get; set; }

        /// <summary>
        /// This is the pattern every string flag below follows. The null test comes first so that a
        /// missing element returns false instead of throwing from ToLower. "True", "TRUE" and
        /// "true" all give true. "1", "yes", an empty string, or "true" with spaces around it give
        /// false, because nothing trims or interprets the text.
        /// </summary>
        public Boolean IsEnabled
        {
            get
            {
                return Enabled != null && Enabled.ToLower().Equals("true");
            }
        }

        public Boolean IsDisableForOem
        {
            get
            {
                return DisableForOem != null && DisableForOem.ToLower().Equals("true");
            }
        }

        public Boolean IsDisableForWFH
        {
            get
            {
                return DisableForWFH != null && DisableForWFH.ToLower().Equals("true");
            }
        }

        public Boolean IsDisableForOfficeMode
        {
            get
            {
                return DisableForOfficeMode != null && DisableForOfficeMode.ToLower().Equals("true");
            }
        }

        public Boolean IsDisableForMac
        {
            get
            {
                return DisableForMac != null && DisableForMac.ToLower().Equals("true");
            }
        }

        public Boolean IsDisableForWin
        {
            get
            {
                return DisableForWin != null && DisableForWin.ToLower().Equals("true");
            }
        }

        public Boolean IsDisableOnArm
        {
            get
            {
                return DisableOnArm != null && DisableOnArm.ToLower().Equals("true");
            }
        }

        public Boolean IsDisableOnPhone
        {
            get
            {
                return DisableOnPhone != null && DisableOnPhone.ToLower().Equals("true");
            }
        }

        public Boolean IsDisableOnDesktop
        {
            get
            {
                return DisableOnDesktop != null && DisableOnDesktop.ToLower().Equals("true");
            }
        }

        public Boolean IsPiwSupportRequired
        {
            get
            {
                return PiwSupportRequired != null && PiwSupportRequired.ToLower().Equals("true");
            }
        }

        public Boolean IsFaxSupportRequired
        {
            get
            {
                return FaxSupportRequired != null && FaxSupportRequired.ToLower().Equals("true");
            }
        }

        public Boolean IsDisableForInkjet
        {
            get
            {
                return DisableForInkjet != null && DisableForInkjet.ToLower().Equals("true");
            }
        }

        public Boolean IsDeviceRequired
        {
            get
            {
                return DeviceRequired != null && DeviceRequired.ToLower().Equals("true");
            }
        }

        public Boolean IsInstalledRequired
        {
            get
            {
                return InstalledRequired != null && InstalledRequired.ToLower().Equals("true");
            }
        }

        public Boolean IsScanSupportRequired
        {
            get
            {
                return ScanSupportRequired != null && ScanSupportRequired.ToLower().Equals("true");
            }
        }

        public Boolean IsWebCamRequired
        {
            get
            {
                return WebCamRequired != null && WebCamRequired.ToLower().Equals("true");
            }
        }

        public Boolean IsInstantInkCapableDeviceRequired
        {
            get
            {
                return InstantInkCapableDeviceRequired != null && InstantInkCapableDeviceRequired.ToLower().Equals("true");
            }
        }

        public Boolean IsGen2OrUcdeDeviceRequired
        {
            get
            {
                return Gen2OrUcdeDeviceRequired != null && Gen2OrUcdeDeviceRequired.ToLower().Equals("true");
            }
        }

        /// <summary>
        /// IsDisableForUsbPrinter, IsDisableForRemotePrinter and IsEnableOnlyForRemotePrinter each
        /// read their own element independently. The XML can set several of them at once, and
        /// nothing here resolves such a conflict.
        /// </summary>
        public Boolean IsDisableForUsbPrinter
        {
            get
            {
                return DisableForUsbPrinter != null && DisableForUsbPrinter.ToLower().Equals("true");
            }
        }

        public Boolean IsDisableForRemotePrinter
        {
            get
            {
                return DisableForRemotePrinter != null && DisableForRemotePrinter.ToLower().Equals("true");
            }
        }

        public Boolean IsEnableOnlyForRemotePrinter
        {
            get
            {
                return EnableOnlyForRemotePrinter != null && EnableOnlyForRemotePrinter.ToLower().Equals("true");
            }
        }

        public Boolean IsHideWhenPlusSelected
        {
            get
            {
                return HideWhenPlusSelected != null && HideWhenPlusSelected.ToLower().Equals("true");
            }
        }
        /// <summary>
        /// Like the other flags, this is false unless the element text is a case-insensitive
        /// "true"; the element being absent or set to "false" has the same effect.
        /// </summary>
        public Boolean IsHideWhenPrivatePickupOn
        {
            get
            {
                return HideWhenPrivatePickupOn != null && HideWhenPrivatePickupOn.ToLower().Equals("true");
            }
        }

        public Boolean IsShowWhenOnlyPlusInCarousel
        {
            get
            {
                return ShowWhenOnlyPlusInCarousel != null && ShowWhenOnlyPlusInCarousel.ToLower().Equals("true");
            }
        }

        public Boolean IsEnableWhenCloudScanEntitlementPresent
        {
            get
            {
                return EnableWhenCloudScanEntitlementPresent != null && EnableWhenCloudScanEntitlementPresent.ToLower().Equals("true");
            }
        }

        public Boolean IsShowWhenSmartTasksEnabled
        {
            get
            {
                return ShowWhenSmartTasksEnabled != null && ShowWhenSmartTasksEnabled.ToLower().Equals("true");
            }
        }

        public Boolean IsShowWhenSoftFaxEnabled
        {
            get
            {
                return ShowWhenSoftFaxEnabled != null && ShowWhenSoftFaxEnabled.ToLower().Equals("true");
            }
        }

        public Boolean IsSmartClickEnabled
        {
            get
            {
                return SmartClickEnabled != null && SmartClickEnabled.ToLower().Equals("true");
            }
        }

        public Boolean IsHideWhenSmartClickPrinter
        {
            get
            {
                return HideWhenSmartClickPrinter != null && HideWhenSmartClickPrinter.ToLower().Equals("true");
            }
        }

        public Boolean IsSupportedRegionsOnly
        {
            get
            {
                return SupportedRegionsOnly != null && SupportedRegionsOnly.ToLower().Equals("true");
            }
        }

        public Boolean IsSupportedRegionsOnHomeOnly
        {
            get
            {
                return SupportedRegionsOnHomeOnly != null && SupportedRegionsOnHomeOnly.ToLower().Equals("true");
            }
        }

        public Boolean IsLoginRequired
        {
            get
            {
                return LoginRequired != null && LoginRequired.ToLower().Equals("true");
            }
        }

        public Boolean IsClaimPrinterRequired
        {
            get
            {
                return ClaimPrinterRequired != null && ClaimPrinterRequired.ToLower().Equals("true");
            }
        }

        public Boolean IsPrivatePickupOnRequired
        {
            get
            {
                return PrivatePickupOnRequired != null && PrivatePickupOnRequired.ToLower().Equals("true");
            }
        }

        public Boolean IsPrivatePickupCapRequired
        {
            get
            {
                return PrivatePickupCapRequired != null && PrivatePickupCapRequired.ToLower().Equals("true");
            }
        }

        /// <summary>
        /// The property name says "Enabled", but it reads the EnableForIInkRegion element. The same
        /// holds for IsEnabledForHpcRegion, which reads EnableForHpcRegion.
        /// </summary>
        public Boolean IsEnabledForIInkRegion
        {
            get
            {
                return EnableForIInkRegion != null && EnableForIInkRegion.ToLower().Equals("true");
            }
        }

        public Boolean IsEnabledForHpcRegion
        {
            get
            {
                return EnableForHpcRegion != null && EnableForHpcRegion.ToLower().Equals("true");
            }
        }

        /// <summary>
        /// The Enable and Disable flags for the same user kind are separate elements and are not
        /// checked against each other. Both can be true, and callers must decide which one wins.
        /// </summary>
        public Boolean IsEnableForUcdeHPPlusUser
        {
            get
            {
                return EnableForUcdeHPPlusUser != null && EnableForUcdeHPPlusUser.ToLower().Equals("true");
            }
        }

        public Boolean IsDisableForUcdeHPPlusUser
        {
            get
            {
                return DisableForUcdeHPPlusUser != null && DisableForUcdeHPPlusUser.ToLower().Equals("true");
            }
        }

        public Boolean IsEnableForDeviceWithShortcutSync
        {
            get
            {
                return EnableForDeviceWithShortcutSync != null && EnableForDeviceWithShortcutSync.ToLower().Equals("true");
            }
        }

        public Boolean IsUsingEntitlements
        {
            get
            {
                return UsingEntitlements != null && UsingEntitlements.ToLower().Equals("true");
            }
        }

        /// <summary>
        /// The name differs from its source: IsEntitled reads the EntitlementRequired element, not
        /// a separate entitlement value. It reports only whether the XML says "true".
        /// </summary>
        public Boolean IsEntitled
        {
            get
            {
                return EntitlementRequired != null && EntitlementRequired.ToLower().Equals("true");
            }
        }

        public Boolean IsOwnerRequired
        {
            get
            {
                return OwnerRequired != null && OwnerRequired.ToLower().Equals("true");
            }
        }

        public Boolean IsSmartSecuritySupported
        {
            get
            {
                return SmartSecuritySupported != null && SmartSecuritySupported.ToLower().Equals("true");
            }
        }

        /// <summary>
        /// IsDisableForYetiPrinter and IsEnableForYetiPrinter are evaluated independently, just
        /// like the remote printer and user pairs.
        /// </summary>
        public Boolean IsDisableForYetiPrinter
        {
            get
            {
                return DisableForYetiPrinter != null && DisableForYetiPrinter.ToLower().Equals("true");
            }
        }

        public Boolean IsDisableForAPv1
        {
            get
            {
                return DisableForAPv1 != null && DisableForAPv1.ToLower().Equals("true");
            }
        }

        public Boolean IsDisableforConnectAnywhereOnly
        {
            get
            {
                return DisableforConnectAnywhereOnly != null && DisableforConnectAnywhereOnly.ToLower().Equals("true");
            }
        }

        public Boolean IsDisableforPOTGUnAvailable
        {
            get
            {
                return DisableforPOTGUnAvailable != null && DisableforPOTGUnAvailable.ToLower().Equals("true");
            }
        }

        public Boolean IsDisableForSMBUsers
        {
            get
            {
                return DisableForSMBUsers != null && DisableForSMBUsers.ToLower().Equals("true");
            }
        }

        public Boolean IsDisableForAPv2OrHigher
        {
            get
            {
                return DisableForAPv2OrHigher != null && DisableForAPv2OrHigher.ToLower().Equals("true");
            }
        }

        public Boolean IsEnableForYetiPrinter
        {
            get
            {
                return EnableForYetiPrinter != null && EnableForYetiPrinter.ToLower().Equals("true");
            }
        }

        /// <summary>
        /// IsLockable, IsLockedWhenNoLogin and IsLocked are separate values. Nothing in this class
        /// derives IsLocked from the other two.
        /// </summary>
        public Boolean IsLockable
        {
            get
            {
                return Lockable != null && Lockable.ToLower().Equals("true");
            }
        }

        public Boolean IsPrinterPrivacyUpdateUrlExists
        {
            get
            {
                return PrinterPrivacyUpdateUrlExists != null && PrinterPrivacyUpdateUrlExists.ToLower().Equals("true");
            }
        }

        public Boolean IsLockedWhenNoLogin
        {
            get
            {
                return LockedWhenNoLogin != null && LockedWhenNoLogin.ToLower().Equals("true");
            }
        }

        /// <summary>
        /// This is the only writable Boolean. It has no attribute, so XmlSerializer would map it to
        /// an element named IsLocked if one exists; otherwise it stays false until a caller sets
        /// it.
        /// </summary>
        public Boolean IsLocked { get; set; }

        public Boolean IsDisableForIIRegionIfNoDeviceOrIiCapableDevice
        {
            get
            {
                return DisableForIIRegionIfNoDeviceOrIiCapableDevice != null && DisableForIIRegionIfNoDeviceOrIiCapableDevice.ToLower().Equals("true");
            }
        }

        /// <summary>
        /// Unlike the "true" flags, this tests only for presence. An empty TileColor element counts
        /// as not specified, and any non-empty text counts as specified whether or not it is a
        /// valid color.
        /// </summary>
        public Boolean IsTileColorSpecified
        {
            get
            {
                return !string.IsNullOrEmpty(TileColorString);
            }
        }

        public Boolean IsTextColorSpecified
        {
            get
            {
                return !string.IsNullOrEmpty(TextColorString);
            }
        }

        public Boolean IsTileImageSpecified
        {
            get
            {
                return !string.IsNullOrEmpty(TileImageString);
            }
        }

        /// <summary>
        /// This parses the TileImage text with Boolean.Parse, which accepts "True" or "False" in
        /// any case and with surrounding whitespace. Any other non-empty text, such as "yes",
        /// throws FormatException instead of returning false. An absent or empty element returns
        /// false without parsing.
        /// </summary>
        public Boolean TileImageValue
        {
            get
            {
                return !string.IsNullOrEmpty(TileImageString) && Boolean.Parse(TileImageString);
            }
        }

        /// <summary>
        /// Reads the WizardSupportRequired element, even though the property name says "Any".
        /// </summary>
        public Boolean IsAnyWizardSupportRequired
        {
            get
            {
                return WizardSupportRequired != null && WizardSupportRequired.ToLower().Equals("true");
            }
        }

        // Behaviors
        private enum BehaviorEnum
        {
            /// <summary>
            /// The numeric values must match the integers written in the XML Behaviors list.
            /// Renumbering a member would change which XML value switches on the matching property.
            /// Numbers in the XML with no member here are never tested, so they have no effect.
            /// </summary>
            GreyTitleIfNotAssociated = 0,
            LaunchOnlyIfAssociated = 1,
            LaunchEvenWithNoDevice = 2,
            LaunchIfUpdOrEprintDriver = 3,
            GreyTileIfNoDevice = 4,
            GreyTileIfNotSupported = 5,
            OverrideTileBehavior = 6,
            EnableSeparator = 7,
            GreyTitleIfOfflineDevice = 8
        }

        /// <summary>
        /// Each Behavior property returns true when its number appears anywhere in the list. For
        /// example, a list of 4 and 7 makes GreyTileIfNoDevice and ShowSeparatorLine true and all
        /// the others false. Repeating a number changes nothing, and a null or empty list gives
        /// false.
        /// </summary>
        public Boolean GreyTitleIfNotAssociated
        {
            get
            {
                return Behaviors != null && Behaviors.Contains((int)BehaviorEnum.GreyTitleIfNotAssociated);
            }
        }

        public Boolean LaunchOnlyIfAssociated
        {
            get
            {
                return Behaviors != null && Behaviors.Contains((int)BehaviorEnum.LaunchOnlyIfAssociated);
            }
        }

        public Boolean LaunchEvenWithNoDevice
        {
            get
            {
                return Behaviors != null && Behaviors.Contains((int)BehaviorEnum.LaunchEvenWithNoDevice);
            }
        }

        public Boolean LaunchIfUpdOrEprintDriverFound
        {
            get
            {
                return Behaviors != null && Behaviors.Contains((int)BehaviorEnum.LaunchIfUpdOrEprintDriver);
            }
        }

        public Boolean GreyTileIfNoDevice
        {
            get
            {
                return Behaviors != null && Behaviors.Contains((int)BehaviorEnum.GreyTileIfNoDevice);
            }
        }

        public Boolean GreyTileIfNotSupported
        {
            get
            {
                return Behaviors != null && Behaviors.Contains((int)BehaviorEnum.GreyTileIfNotSupported);
            }
        }

        public Boolean OverrideTileBehavior
        {
            get
            {
                return Behaviors != null && Behaviors.Contains((int)BehaviorEnum.OverrideTileBehavior);
            }
        }

        /// <summary>
        /// The property is called ShowSeparatorLine but tests the EnableSeparator value, 7. Group
        /// uses the same number for its own separator flag.
        /// </summary>
        public Boolean ShowSeparatorLine
        {
            get
            {
                return Behaviors != null && Behaviors.Contains((int)BehaviorEnum.EnableSeparator);
            }
        }

        public Boolean GreyTitleIfOfflineDevice
        {
            get
            {
                return Behaviors != null && Behaviors.Contains((int)BehaviorEnum.GreyTitleIfOfflineDevice);
            }
        }
        /// <summary>
        /// Uses List.Contains, so the comparison is exact and case-sensitive. With Regions holding
        /// "US" and "CA", "US" matches but "us" does not. A null Regions list returns false for any
        /// input.
        /// </summary>
        public Boolean IsCurrentRegionSupported(String currentRegion)
        {
            return Regions != null && Regions.Contains(currentRegion);
        }

        /// <summary>
        /// Same rule as IsCurrentRegionSupported, applied to the HomeRegions list filled from
        /// HomeRegion elements.
        /// </summary>
        public Boolean IsCurrentRegionSupportedOnHome(String currentRegion)
        {
            return HomeRegions != null && HomeRegions.Contains(currentRegion);
        }

        /// <summary>
        /// Returns presence, not value. A TileImage element containing "false" still makes this
        /// true, while TileImageValue returns false for that same text.
        /// </summary>
        public Boolean TileImage
        {
            get { return IsTileImageSpecified; }
        }
    }

    /// <summary>
    /// One group inside the Groups list. It carries its own display identifiers, raw string flags
    /// and a nested list of AppItem tiles. Only some flags have Boolean wrappers: IsMasterGroup,
    /// DisableForOem, DisableForWFH and DisableForOfficeMode are exposed only as text.
    /// </summary>
    public class Group
    {

        [XmlElement("ResourceId")]
        public string ResourceId { get; set; }
        [XmlElement("TooltipId")]
        public string TooltipId { get; set; }
        [XmlElement("Glyph")]
        public string Glyph { get; set; }

        /// <summary>
        /// AreCommands converts this text with the same case-insensitive "true" test used
        /// elsewhere.
        /// </summary>
        [XmlElement("Commands")]
        public string Commands { get; set; }

        [XmlElement("Grouped")]
        public string Grouped { get; set; }

        [XmlElement("IsMasterGroup")]
        public string IsMasterGroup { get; set; }

        [XmlElement("MasterDetail")]
        public string MasterDetail { get; set; }

        [XmlElement("DeviceRequired")]
        public string DeviceRequired { get; set; }

        [XmlElement("DisableOnPhone")]
        public string DisableOnPhone { get; set; }
        [XmlElement("DisableForOem")]
        public string DisableForOem { get; set; }
        [XmlElement("DisableForWFH")]
        public string DisableForWFH { get; set; }
        [XmlElement("DisableForOfficeMode")]
        public string DisableForOfficeMode { get; set; }
        [XmlElement("DisableOnDesktop")]
        public string DisableOnDesktop { get; set; }

        /// <summary>
        /// The XML element is GroupItems with Item children, but the property is named
        /// GroupedItems. Each Item is deserialized as a full AppItem, with all of that class's
        /// flags.
        /// </summary>
        [XmlArray("GroupItems")]
        [XmlArrayItem("Item")]
        public List<AppItem> GroupedItems { get; set; }
        /// <summary>
        /// This is a separate list from each AppItem's Behaviors. Group-level numbers do not affect
        /// item properties, and item-level numbers do not affect the group.
        /// </summary>
        [XmlArray("Behaviors")]
        [XmlArrayItem("Behavior")]
        public List<Int32> Behaviors { get; set; }

        /// <summary>
        /// The flag properties in Group follow the AppItem rule: a null element gives false, and
        /// only text equal to "true" after lowercasing gives true.
        /// </summary>
        public Boolean AreCommands
        {
            get
            {
                return Commands != null && Commands.ToLower().Equals("true");
            }
        }

        public Boolean IsGrouped
        {
            get
            {
                return Grouped != null && Grouped.ToLower().Equals("true");
            }
        }

        public Boolean IsInMasterDetail
        {
            get
            {
                return MasterDetail != null && MasterDetail.ToLower().Equals("true");
            }
        }

        public Boolean IsDeviceRequired
        {
            get
            {
                return DeviceRequired != null && DeviceRequired.ToLower().Equals("true");
            }
        }

        public Boolean IsDisableOnPhone
        {
            get
            {
                return DisableOnPhone != null && DisableOnPhone.ToLower().Equals("true");
            }
        }
        public Boolean IsDisableOnDesktop
        {
            get
            {
                return DisableOnDesktop != null && DisableOnDesktop.ToLower().Equals("true");
            }
        }

        // Behaviors
        private enum BehaviorEnum
        {
            /// <summary>
            /// Only the separator value is defined for groups, and it uses 7, the same number as
            /// EnableSeparator for items. Other numbers in a group's Behaviors list are never
            /// tested.
            /// </summary>
            ShowSeparatorLine = 7
        }

        public Boolean ShowSeparatorLine
        {
            get
            {
                return Behaviors != null && Behaviors.Contains((int)BehaviorEnum.ShowSeparatorLine);
            }
        }

    }

    /// <summary>
    /// XmlRoot requires the document element to be named Root, and XmlSerializer fails with an
    /// InvalidOperationException when it is not.
    /// </summary>
    [XmlRoot("Root")]
    public class ApplicationItems
    {
        /// <summary>
        /// Filled from a Groups element containing Group children, in document order. If the
        /// element is absent, Groups stays null, so callers must check for null before enumerating
        /// it.
        /// </summary>
        [XmlArray("Groups")]
        [XmlArrayItem("Group")]
        public List<Group> Groups { get; set; }
    }
}
