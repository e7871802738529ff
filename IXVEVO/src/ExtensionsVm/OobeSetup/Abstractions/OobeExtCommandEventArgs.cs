using IXVEVO.Jarvis.Storage;
using System;
using System.Collections.Generic;
using IXVEVO.Jarvis.DevSettings;
using IXVEVO.OwsCommunication;
using IXVEVO.ExtensionViewModels.CommonUi;
using IXVEVO.ExtensionsVm.ExtensionBase;
using IXVEVO.CoreVm;


namespace IXVEVO.ExtensionsVm.OobeSetup.Abstractions
{
    /// <summary>
    /// Bag of state passed between setup pages; pages read and write the same instance, so changes
    /// persist across navigation.
    /// </summary>
    public class OobeExtCommandEventArgs : IExtensionCommandEventArgs
    {
        #region attributes
        public OobeExtCommandEventArgs()
        {
            // No helper until the caller sets one; FirstTimeInit on the setup pages throws if it
            // is still null.
            OobeSetupHelper = null;
        }

        public bool IsAppSmb { get; set; }

        public IAppSettings AppSettings { get; set; }

        public IDeveloperSettings DeveloperSettings { get; set; }

        /// <summary>
        /// Copied onto the helper in FirstTimeInit of the enterprise page.
        /// </summary>
        public bool CanCreateOwsSession { get; set; }

        public string OobeSetupModel { get; set; }  // Tells helper how to prepare for getting into Oobe


        public string LaunchFrom { get; set; }     // Name of Ext calling for service

        public string ContinueFrom { get; set; }   // Name of Page to continue to after Oobe is finished

        public SmartAppDeviceDataContract DevicePicked { get; set; }  // Tells helper which device to work with in Oobe, after device selection

        public SmartAppDeviceDataContract BeaconingDevicePicked { get; set; }

        public List<IExtensionCommand> Commands { get; set; }

        public IOobeSetupHelper OobeSetupHelper { get; set; }

        public bool InviteLaunchFromOobe { get; set; }     //TX/Invite extension has been launched from OOBE
        public SmartAppDeviceDataContract UseThisDevice { get; set; }
        public OobePrintArgs PrintArgs { get; set; }
        public string Action { get; set; }
        public string AlpacaId { get; set; }
        /// <summary>
        /// Holds the onboarding type for the setup flow.
        /// </summary>
        public OwsSetupOnboardingType onBoardingType { get; set; }
        public IDeviceFunctionVm lockedTile { get; set; }
        public object additionalArgs { get; set; }

        public PageId MacOobeLastPageID { get; set; }

        public IXVEVO.DataCollection.CardType CarouselCardType { get; set; }


        #endregion attributes
    }

    /// <summary>
    /// Carries print files and the command into print-related extensions; WorkingObject is untyped,
    /// so receivers must cast it themselves.
    /// </summary>
    public class OobePrintArgs
    {
        public List<IHPFile> PrintFileList { get; set; }
        public IExtensionCommand Command;
        public object WorkingObject;   // quick and nasty method of carrying extension data into the print related extensions.
    }
}
