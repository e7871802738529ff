/*
 * Supplies image and animation streams for the UI from resources embedded in this assembly.
 * GetSupplyWarningAsset turns a supply status into one of two warning images. It asks
 * ShouldShowMissing first and ShouldShowReplace second, then delegates to GetGraphicAsset, which
 * maps each Asset value to a fixed manifest resource name. A status or asset with no mapping
 * yields null rather than an exception, so callers must check the returned stream.
 */
using IXVEVO.Jarvis.DeviceSvcs.Definitions;
using System;
using System.Reflection;
using System.IO;

namespace IXVEVO.ExtensionViewModels.CommonUi
{
    public class CommonUiHelper : ICommonUiHelper
    {
        private readonly string _assetsPath;
     
        public CommonUiHelper()
        {
            var type = typeof(CommonUiHelper);
            var fullName = type.AssemblyQualifiedName;
            var name = type.Name;
            // AssemblyQualifiedName starts with the full type name, so the text before the first
            // occurrence of the bare name, minus the separating dot, is the namespace. Example:
            // "IXVEVO.ExtensionViewModels.CommonUi.CommonUiHelper, assembly name, ..." gives
            // IndexOf = 36, and 36 - 1 = 35, so path = "IXVEVO.ExtensionViewModels.CommonUi".
            var path = fullName.Substring(0, fullName.IndexOf(name, StringComparison.Ordinal) - 1);

            _assetsPath = $"ms-appx:///{path}/Assets";
        }

        /// <summary>
        /// Returns the missing-supply image for statuses ShouldShowMissing accepts, otherwise the
        /// replace image for statuses ShouldShowReplace accepts, otherwise null. Example:
        /// STATUS_SUPPLY_IS_LOW fails the missing check and passes the replace check, so the
        /// SupplyReplace stream is returned; an unlisted status returns null without loading
        /// anything.
        /// </summary>
        public Stream GetSupplyWarningAsset(StatusType state)
        {
            Stream retVal = null;
            // The missing check runs first, so a status placed in both lists would get the missing
            // image.
            if(ShouldShowMissing(state))
            {
                retVal = GetGraphicAsset(Asset.SupplyMissing);
            }
            else if(ShouldShowReplace(state))
            {
                retVal = GetGraphicAsset(Asset.SupplyReplace);
            }
            return retVal;
        }

        /// <summary>
        /// Opens a new stream on each call, which the caller owns and should dispose. Returns null
        /// for any Asset without a case below. GetManifestResourceStream also returns null when the
        /// named resource is not embedded, so a renamed or moved file shows up only as a null
        /// stream.
        /// </summary>
        public Stream GetGraphicAsset(Asset asset)
        {

            // GetType() gives the runtime type, so a subclass defined in another assembly would
            // look up these resource names in that assembly rather than this one.
            var type = GetType();

            var assembly = type.GetTypeInfo().Assembly;

            // Each name is a dotted folder path with the file name appended, spaces included, and
            // must match the embedded resource name exactly, including case.
            switch (asset)
            {
                case Asset.SupplyMissing:
                    return assembly.GetManifestResourceStream($"CommonUi.Portable.Assets.Supplies.supply missing.png");
                case Asset.SupplyReplace:
                    return assembly.GetManifestResourceStream($"CommonUi.Portable.Assets.Supplies.supply replace.png");
                case Asset.SuppliesUnknown:
                    return assembly.GetManifestResourceStream($"CommonUi.Portable.Assets.Supplies.supply unknown.png");
                case Asset.ShoppingCart:
                    return assembly.GetManifestResourceStream($"CommonUi.Portable.Assets.shopping cart.png");
                case Asset.ShoppingCartWhite:
                    return assembly.GetManifestResourceStream($"CommonUi.Portable.Assets.shopping cart white.png");
                case Asset.InstantInk:
                    return assembly.GetManifestResourceStream($"CommonUi.Portable.Assets.Supplies.instant ink.png");
                case Asset.Browser:
                    return assembly.GetManifestResourceStream($"CommonUi.Portable.Assets.browser_icon.png");
                case Asset.Supplies:
                    return assembly.GetManifestResourceStream($"CommonUi.Portable.Assets.supplies.png");
                case Asset.SuppliesWhite:
                    return assembly.GetManifestResourceStream($"CommonUi.Portable.Assets.supplies white.png");
                case Asset.ProcessingIcon:
                    return assembly.GetManifestResourceStream($"CommonUi.Portable.Assets.processingIcon.png");
                case Asset.GreenCheckIcon:
                    return assembly.GetManifestResourceStream($"CommonUi.Portable.Assets.greenCheckIcon.png");
                case Asset.NotificationError:
                    return assembly.GetManifestResourceStream($"CommonUi.Portable.Assets.Notifications.error.png");
                case Asset.NotificationWarning:
                    return assembly.GetManifestResourceStream($"CommonUi.Portable.Assets.Notifications.warning.png");
                case Asset.NotificationInfo:
                    return assembly.GetManifestResourceStream($"CommonUi.Portable.Assets.Notifications.info.png");
                case Asset.NotificationOffer:
                    return assembly.GetManifestResourceStream($"CommonUi.Portable.Assets.Notifications.offer.png");
                case Asset.FrontPanel:
                    return assembly.GetManifestResourceStream($"CommonUi.Portable.Assets.DeviceAuth.FrontPanel.png");
                case Asset.NoFrontPanel:
                    return assembly.GetManifestResourceStream($"CommonUi.Portable.Assets.DeviceAuth.NoFrontPanel.png");
                case Asset.Laser:
                    return assembly.GetManifestResourceStream($"CommonUi.Portable.Assets.DeviceAuth.Laser.png");
                case Asset.Recoverable:
                    return assembly.GetManifestResourceStream($"CommonUi.Portable.Assets.DeviceAuth.Recoverable.png");
                case Asset.NonRecoverable:
                    return assembly.GetManifestResourceStream($"CommonUi.Portable.Assets.DeviceAuth.NonRecoverable.png");
                case Asset.Sticker:
                    return assembly.GetManifestResourceStream($"CommonUi.Portable.Assets.DeviceAuth.PrinterSticker.jpg");
                case Asset.Lock:
                    return assembly.GetManifestResourceStream($"CommonUi.Portable.Assets.DeviceAuth.lock.png");
                case Asset.EssentialLifestyle:
                    return assembly.GetManifestResourceStream($"CommonUi.Portable.Assets.DeviceAuth.essential_lifestyle.png");
                case Asset.LowEndLaserDocument:
                    return assembly.GetManifestResourceStream($"CommonUi.Portable.Assets.DeviceAuth.lowend_laser_document_downarrow.png");
                case Asset.LowEndLaserDownArrow:
                    return assembly.GetManifestResourceStream($"CommonUi.Portable.Assets.DeviceAuth.lowend_laser_downarrow.png");
                case Asset.ProductiveLanguage:
                    return assembly.GetManifestResourceStream($"CommonUi.Portable.Assets.DeviceAuth.productive_language_set.png");
                case Asset.SuperLowEndLaser:
                    return assembly.GetManifestResourceStream($"CommonUi.Portable.Assets.DeviceAuth.super_low_end_laser.png");
                case Asset.SuperLowEndLaser2:
                    return assembly.GetManifestResourceStream($"CommonUi.Portable.Assets.DeviceAuth.super_low_end_laser_b.png");
                case Asset.SuperLowEndLaserMfp:
                    return assembly.GetManifestResourceStream($"CommonUi.Portable.Assets.DeviceAuth.super_lowend_laser_mfp.png");
                case Asset.TwoLineWithOK:
                    return assembly.GetManifestResourceStream($"CommonUi.Portable.Assets.DeviceAuth.TwoLine_security_ok_button_press_indicator.png");
                // Animation entries reuse the base names of the matching still images above but
                // load .json files instead of .png.
                case Asset.AnimationEssentialLifestyle:
                    return assembly.GetManifestResourceStream($"CommonUi.Portable.Assets.DeviceAuth.essential_lifestyle.json");
                case Asset.AnimationLowEndLaserDocument:
                    return assembly.GetManifestResourceStream($"CommonUi.Portable.Assets.DeviceAuth.lowend_laser_document_downarrow.json");
                case Asset.AnimationLowEndLaserDownArrow:
                    return assembly.GetManifestResourceStream($"CommonUi.Portable.Assets.DeviceAuth.lowend_laser_downarrow.json");
                case Asset.AnimationProductiveLanguage:
                    return assembly.GetManifestResourceStream($"CommonUi.Portable.Assets.DeviceAuth.productive_language_set.json");
                case Asset.AnimationSuperLowEndLaser:
                    return assembly.GetManifestResourceStream($"CommonUi.Portable.Assets.DeviceAuth.super_low_end_laser.json");
                case Asset.AnimationSuperLowEndLaser2:
                    return assembly.GetManifestResourceStream($"CommonUi.Portable.Assets.DeviceAuth.super_low_end_laser_b.json");
                case Asset.AnimationSuperLowEndLaserMfp:
                    return assembly.GetManifestResourceStream($"CommonUi.Portable.Assets.DeviceAuth.super_lowend_laser_mfp.json");
                case Asset.AnimationTwoLineWithOK:
                    return assembly.GetManifestResourceStream($"CommonUi.Portable.Assets.DeviceAuth.TwoLine_security_ok_button_press_indicator.json");
                // Covers any Asset value without a case above, including out-of-range values cast
                // to Asset.
                default:
                    return null;
            }
        }

        /// <summary>
        /// True only for the low and very-low supply statuses; every other status falls through to
        /// false.
        /// </summary>
        private bool ShouldShowReplace(StatusType state)
        {
            bool retVal = false;
            switch (state)
            {
                case StatusType.STATUS_SUPPLY_IS_LOW:
                case StatusType.STATUS_SUPPLY_IS_VERY_LOW:
                    retVal = true;
                    break;
            }
            return retVal;
        }

        /// <summary>
        /// True for the out-of-supply, replace-material, removed, invalid,
        /// missing-optional-material and material-problem statuses and the four SUPPLY_IDENTIFIER
        /// statuses; any status not listed returns false.
        /// </summary>
        private bool ShouldShowMissing(StatusType state)
        {
            bool retVal = false;
            switch (state)
            {
                case StatusType.STATUS_SUPPLY_OUT_OF_SUPPLY:
                case StatusType.STATUS_SUPPLY_REPLACE_MATERIAL:
                case StatusType.STATUS_SUPPLY_REMOVED:
                case StatusType.STATUS_SUPPLY_INVALID:
                case StatusType.STATUS_SUPPLY_SUPPLY_IDENTIFIER_CY:
                case StatusType.STATUS_SUPPLY_SUPPLY_IDENTIFIER_K:
                case StatusType.STATUS_SUPPLY_SUPPLY_IDENTIFIER_M:
                case StatusType.STATUS_SUPPLY_SUPPLY_IDENTIFIER_Y:
                case StatusType.STATUS_OPTIONAL_MATERIAL_IS_MISSING:
                case StatusType.STATUS_MATERIAL_PROBLEM:
                    retVal = true;
                    break;
            }

            return retVal;
        }
    }
}
