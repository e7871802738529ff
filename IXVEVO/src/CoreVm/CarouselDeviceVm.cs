/*
 * View model for one card in a device carousel, built on DeviceVm. Instances come only from the
 * static GetNewDeviceVm, which asks the device manager for a status object and passes it with the
 * card flags to the private constructor and the base class. Selecting a card drives its progress
 * ring, and a change to the ring is passed on to CompositeStatusVm. Equality depends on the card
 * kind: big plus cards, PaaS cards, or cards compared by device model. The two async update
 * methods refresh paper levels and auto-replenish enrollment, then switch the card's display
 * flags.
 */
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Linq;
using IXVEVO.Jarvis.DeviceSvcs;
using IXVEVO.Jarvis.Logger;
using IXVEVO.PaaS;

using IXVEVO.SmartAppVm.PaaS;

using IXVEVO.Jarvis.DevSettings;


namespace IXVEVO.CoreVm
{
    public class CarouselDeviceVm : DeviceVm
    {
        #region Declarations

        #region Private Object Declarations

        /// <summary>
        /// Deivice Manager
        /// </summary>
        private IDeviceManager _deviceManager;

        /// <summary>
        /// Property to show Progress ring in carousel card.
        /// </summary>
        bool _showProgressRing;

        /// <summary>
        /// Property to show Instant Ink Button
        /// </summary>
        bool _showInstantInkButton;

        /// <summary>
        /// Current Locale supports Instant ink
        /// </summary>
        bool _isCurrentRegionIInkSupported;

        /// <summary>
        /// Flag to check if this object is the selected device view model.
        /// </summary>
        bool _isSelectedItem;

        /// <summary>
        /// Property to show the tray level info on the card.
        /// </summary>
        bool _showTrayLevels;

        /// <summary>
        /// Show the A/R service settings button for supplies door open
        /// </summary>
        bool _showAutoReplenishServiceSettingsButton;

      /// <summary>
      /// Set once in the constructor; Equals and ToString check it before any device model.
      /// </summary>
      bool _isBigPlus;

      bool _isVirtualRoamCard;

      /// <summary>
      /// When set, and neither card is big plus, Equals compares cards by PaaSDevice instead of
      /// DeviceModel.
      /// </summary>
      bool _isPAASCard;

      bool _showFwUpdateProgressBar;

       /// <summary>
       /// Starts at 100, and ProgressValue is read against this bound until something assigns a new
       /// maximum.
       /// </summary>
       double _progressMaximum = 100;

       double _progressValue;

       PaaSObject _paaSDevice;

      private ILogHelper _logHelper;

      private PaaSUiStatus _paaSUiStatus;

        #endregion 

        #region Public Object Declarations

      public bool IsSelectedItem
      {
        get { return _isSelectedItem; }
        set
        {
          // The log entry is written only on a real change; SetProperty then stores the value and
          // raises the notification.
          if (value != _isSelectedItem)
          {
            _logHelper?.LogInfo(LogLevel.Verbose, () => $"_isSelectedItem value changed to {value}");
          }
          SetProperty(ref _isSelectedItem, value);

          #region Start / stop  the Progress Timer for the selected device. Spinner Logic.

          // A selected card shows the ring while its device is online but has no supplies data
          // yet. For example, an online device with an empty SuppliesData shows the ring, and one
          // with supplies already loaded keeps its current state. SuppliesData must not be null
          // for this check.
          if (_isSelectedItem)
          {
            if ((DeviceModel != null) && !SuppliesData.Any() && DeviceModel.IsOnline)
            {
              ShowProgressRing = true;
            }
            // hide the progress ring while a remote-only device is being deleted
            if (DeviceModel != null && DeviceModel.IsRemoteOnly && DeviceModel.Status?.StateReasons == Jarvis.DeviceSvcs.Definitions.StatusType.Deleting)
            {
              // This check runs after the one above, so it overrides it. An online remote-only
              // device that is being deleted and has no supplies gets true and then false here.
              ShowProgressRing = false;
              return;
            }
          }
          else // check if we can stop the progress timer for the last selected item.
          {
            // Deselecting a card always turns its ring off, whatever state its device is in.
            ShowProgressRing = false;
          }

          #endregion

        }
      }

      /// <summary>
      /// ShowProgress
      /// Shows the progress ring on the carousel card.
      /// </summary>
      public bool ShowProgressRing
      {
        get { return _showProgressRing; }
        set
        {
          if (value != _showProgressRing) //default false
          {
            // CompositeStatusVm is updated only on a real change, before the local field is set,
            // so both hold the same value after any assignment.
            CompositeStatusVm.ShowProgressRing = value;

            _logHelper?.LogInfo(LogLevel.Verbose, () => $"ShowProgressRing value changed to {value}");
          }

          SetProperty(ref _showProgressRing, value);
        }
      }

      public string CardDisplayName
      {
        get
        {
          // The name is computed again on every read, and an empty string is returned when there
          // is no device model.
          var name = string.Empty;
          if (DeviceModel != null)
          {
            if (DeviceModel.IsNetworkConnected)
            {
              // A network-connected device falls back to the view model's Name when ModelName is
              // null or empty.
              name = string.IsNullOrEmpty(DeviceModel.ModelName) ? Name : DeviceModel.ModelName;
            }
            else
            {
              // ModelName may be null here; an empty name is used then, so the Contains call
              // below always has a string.
              name = DeviceModel.ModelName ?? string.Empty;
            }

            // The match is case-insensitive. For example, a ModelName of "microsoft ipp class
            // driver" with a DisplayName of "Office Printer" yields "Office Printer". When
            // DisplayName is empty, the IPP model name is kept.
            if (name.Contains("Microsoft IPP Class", StringComparison.InvariantCultureIgnoreCase)
              && !string.IsNullOrEmpty(DeviceModel.DisplayName))
            {
              name = DeviceModel.DisplayName;
            }
          }

          return name;
        }
      }
      
      public bool IsCurrentRegionIInkSupported
      {
        get { return _isCurrentRegionIInkSupported; }
        set
        {
          if (value != _isCurrentRegionIInkSupported)
          {
            _logHelper?.LogInfo(LogLevel.Verbose, () => $"IsCurrentRegionIInkSupported value changed to {value}");

            _isCurrentRegionIInkSupported = value;
          }

          // Unlike the SetProperty-based properties, this one notifies listeners on every
          // assignment, even when the value is unchanged.
          OnPropertyChanged("IsCurrentRegionIInkSupported");
        }
      }
      /// <summary>
      /// ShowTrayLevels
      /// </summary>
      public bool ShowTrayLevels
      {
        get { return _showTrayLevels; }
        set
        {
          if (value != _showTrayLevels) //default false
          {
            _logHelper?.LogInfo(LogLevel.Verbose, () => $"ShowTrayLevels value changed to {value}");
          }
          SetProperty(ref _showTrayLevels, value);
        }
      }

      /// <summary>
      /// ShowAutoReplenishServiceSettingsButton
      /// </summary>
      public bool ShowAutoReplenishServiceSettingsButton
      {
        get { return _showAutoReplenishServiceSettingsButton; }
        set
        {
          // Store, log and notification all happen only on a change, so assigning the same value
          // again raises nothing.
          if (value != _showAutoReplenishServiceSettingsButton)
          {
            _logHelper?.LogInfo(LogLevel.Verbose, () => $"ShowAutoReplenishServiceSettingsButton value changed to {value}");
            _showAutoReplenishServiceSettingsButton = value;
            OnPropertyChanged("ShowAutoReplenishServiceSettingsButton");
          }
        }
      }

      public bool IsBigPlus
      {
        get { return _isBigPlus; }
        set
        {
          // Only the store and the log depend on a change; the notification below fires on every
          // assignment. IsVirtualRoamCard, IsPAASCard, PaaSDevice and PaaSUiStatus follow the same
          // pattern.
          if (value != _isBigPlus)
          {
            _logHelper?.LogInfo(LogLevel.Verbose, () => $"_isBigPlus value changed to {value}");
            _isBigPlus = value;
          }
          OnPropertyChanged("IsBigPlus");
        }
      }

      public bool IsVirtualRoamCard
      {
        get { return _isVirtualRoamCard; }
        set
        {
          if (value != _isVirtualRoamCard)
          {
            _logHelper?.LogInfo(LogLevel.Verbose, () => $"_isVirtualRoamCard value changed to {value}");
            _isVirtualRoamCard = value;
          }
          OnPropertyChanged("IsVirtualRoamCard");
        }
      }

      public bool IsPAASCard
      {
        get { return _isPAASCard; }
        set
        {
          if (value != _isPAASCard)
          {
            _logHelper?.LogInfo(LogLevel.Verbose, () => $"_isPAASCard value changed to {value}");
            _isPAASCard = value;
          }
          OnPropertyChanged("IsPAASCard");
        }
      }

      public PaaSObject PaaSDevice
      {
        get { return _paaSDevice; }
        set
        {
          if (value != _paaSDevice)
          {
            _logHelper?.LogInfo(LogLevel.Verbose, () => $"_paaSDevice value changed to {value}");
            _paaSDevice = value;
          }
          OnPropertyChanged("PaaSDevice");
        }
      }

      public PaaSUiStatus PaaSUiStatus
      {
        get { return _paaSUiStatus; }
        set
        {
          if (value != _paaSUiStatus)
          {
            _logHelper?.LogInfo(LogLevel.Verbose, () => $"_paaSUiStatus value changed to {value}");
            _paaSUiStatus = value;
          }
          OnPropertyChanged("PaaSUiStatus");
        }
      }

      public bool ShowFwUpdateProgressBar
      {
        get { return _showFwUpdateProgressBar; }
        set
        {
          if (value != _showFwUpdateProgressBar)
          {
            _logHelper?.LogInfo(LogLevel.Verbose, () => $"_showFwUpdateProgressBar value changed to {value}");
          }

          // ShowFwUpdateProgressBar, ProgressMaximum and ProgressValue log on change and leave the
          // store and notification to SetProperty.
          SetProperty(ref _showFwUpdateProgressBar, value);
        }
      }
     
      public double ProgressMaximum
      {
        get { return _progressMaximum; }
        set
        {
          if (value != _progressMaximum)
          {
            _logHelper?.LogInfo(LogLevel.Verbose, () => $"_progressMaximum value changed to {value}");
          }

          SetProperty(ref _progressMaximum, value);
        }
      }

      public double ProgressValue
      {
        get { return _progressValue; }
        set
        {
          if (value != _progressValue)
          {
            _logHelper?.LogInfo(LogLevel.Verbose, () => $"_progressValue value changed to {value}");
          }

          SetProperty(ref _progressValue, value);
        }
      }

      #endregion
        #endregion

        #region c-tors

      /// <summary>
      /// This is a factory method, use this to create a CarouselDeviceVm.
      /// Not using the .net Factory Pattern, just a static method on the class.
      /// </summary>
      /// <param name="device"></param>
      /// <param name="deviceManager"></param>
      /// <param name="connectionHelper"></param>
      /// <param name="showWarningIfUnassociated"></param>
      /// <returns></returns>
      public static CarouselDeviceVm GetNewDeviceVm(
        SmartAppDeviceDataContract device,
        IDeviceManager deviceManager = null,
        IXVEVO.Jarvis.Discovery.IConnectionHelper connectionHelper = null,
        bool showWarningIfUnassociated = true,
        bool isBigPlus = false,
        bool isVirtualRoamCard = false,
        bool isPAASCard = false,
        ILogHelper logHelper = null)
   {
        logHelper?.LogInfo(LogLevel.ApiCalls, "Enter GetNewDeviceVm");
        // CreateDeviceStatus is called only when a device manager is given; otherwise the base
        // receives a null printer status.
        var deviceVm = new CarouselDeviceVm(device, deviceManager, deviceManager?.CreateDeviceStatus(), connectionHelper, showWarningIfUnassociated, isBigPlus, isVirtualRoamCard, isPAASCard, logHelper);
        return deviceVm;
      }

    #region Private constructor

    /// <summary>
    /// Private constructor, use GetNewDeviceVm to create an instance.
    /// </summary>
    /// <param name="device"></param>
    /// <param name="deviceManager"></param>
    /// <param name="printerStatus"></param>
    /// <param name="connectionHelper"></param>
    /// <param name="showWarningIfUnassociated"></param>
    CarouselDeviceVm(
      SmartAppDeviceDataContract device,
      IDeviceManager deviceManager = null,
      IDeviceStatus printerStatus = null,
      IXVEVO.Jarvis.Discovery.IConnectionHelper connectionHelper = null,
      bool showWarningIfUnassociated = true,
      bool isBigPlus = false,
      bool isVirtualRoamCard = false,
      bool isPAASCard = false,
      ILogHelper logHelper = null)
      : base(device, deviceManager, printerStatus, connectionHelper, showWarningIfUnassociated, isBigPlus, isVirtualRoamCard, isPAASCard, logHelper)
    {
      // These fields are assigned after the base constructor has run. They must be set before the
      // flag setters below, so that those setters can log.
      _deviceManager = deviceManager;
      _logHelper = logHelper;

      _logHelper?.LogInfo(LogLevel.Verbose, () => $"constr deviceGuid:{device?.DeviceGuid} ");

      // The flags are assigned through their setters, so each one raises PropertyChanged, and a
      // true value is also logged.
      IsBigPlus = isBigPlus;

      IsVirtualRoamCard = isVirtualRoamCard;

      IsPAASCard = isPAASCard;
    }
    #endregion
        #endregion

        #region Abstract Class Methods
        
        public override bool Equals(object obj)
        {
          bool r = false;
          // The exact type check makes an instance of any subclass unequal to this card.
          if (obj?.GetType() == typeof(CarouselDeviceVm))
          {
            CarouselDeviceVm other = obj as CarouselDeviceVm;
            if (other != null)
            {
              // Big plus cards are equal to each other regardless of device, and never equal to a
              // non-big-plus card. For example, two big plus cards give true, and a big plus card
              // against a device card gives false.
              if (IsBigPlus || other.IsBigPlus)
              {
                r = other.IsBigPlus == IsBigPlus;
              }
              else if (IsPAASCard || other.IsPAASCard)
              {
                // A null PaaSDevice on the other card gives false.
                r = other.PaaSDevice?.Equals(PaaSDevice) ?? false;
              }
              else
              {
                // Ordinary cards match by DeviceModel, so two cards that both lack a model are
                // unequal.
                r = other.DeviceModel?.Equals(DeviceModel) ?? false;
              }
              return r;
            }
          }
          return false;
        }

      #region ToString
      public override string ToString()
      {
        string result = string.Empty;
        // A card with no device model that is neither big plus nor PaaS yields an empty string.
        if (DeviceModel == null)
        {
          if (IsBigPlus)
          {
            result += "BigPlus: " + "IsSelectedItem:" + IsSelectedItem.ToString();
          }
          else if (IsPAASCard)
          {
            result += "PaaSCard: " + "IsSelectedItem:" + IsSelectedItem.ToString();
          }
        }
        else
        {
          // DeviceModel.ToString() is appended directly after the RemotePrinter marker, with no
          // separator.
          result = string.Concat("DEVICEVIEWMODEL:[",
                                 DeviceModel.DeviceGuid.ToString(), "] ", Name,
                                 " Model:", ModelName,
                                 " IsSelectedItem:", IsSelectedItem.ToString(),
                                 " IsCl:", DeviceModel.IsClaimedPrinter.ToString(),
                                 " IsROnly:", DeviceModel.IsRemoteOnly.ToString(),
                                 " IsRp:", DeviceModel.IsRemotePrinter.ToString(),
                                 " Rp:", RemotePrinter == null ? "null" : "not null", DeviceModel.ToString());
        }

        return result;
      }
      #endregion

      #endregion

      #region public methods
      /// <summary>
      /// UpdateTrayHeight
      /// </summary>
      /// <returns></returns>      
      public async Task<bool> UpdateTrayHeight()
      {
        // Without a device model nothing is fetched and false is returned.
        if (DeviceModel == null)
        {
          return false;
        }

        var supplyUpdated = false;

        supplyUpdated = await UpdateDevicePaperLevels();

        // ShowTrayLevels is touched only when the paper-level update reports a change; otherwise
        // it keeps its previous value.
        if (supplyUpdated) // refresh Main Card after a supply value change
        {
          // A TrayLevelInfo of 0 or more shows the tray levels; a negative value such as -1 hides
          // them.
          if (DeviceModel.TrayLevelInfo >= 0)
          {
            ShowTrayLevels = true;
          }
          else
          {
            ShowTrayLevels = false;
          }
        }

        return supplyUpdated;
      }

      /// <summary>
      /// UpdateAutoReplenishmentService
      /// </summary>
      /// <returns></returns>
      public async Task<bool> UpdateAutoReplenishmentService(bool virtualAlertPromoOptinSetting)
      {
        // False means that there was no model or no service to update. Once both exist, the method
        // returns true whatever the enrollment result.
        if (DeviceModel == null)
        {
          return false;
        }

        // remote printer can be null for remote control printers
        if (AutoReplenishService == null)
        {
          return false;
        }

        // Without a subscription supply, the enrollment is refreshed first. The button is shown
        // only when that refresh succeeds and a settings URL exists; a failed refresh leaves the
        // button as it was.
        if (HasSubscriptionSupply == false)
          {
            var updateStatus = await UpdateDeviceArsEnrollment(virtualAlertPromoOptinSetting);
            if (updateStatus && string.IsNullOrEmpty(AutoReplenishSettingsButtonUrl) == false)
            {
              ShowAutoReplenishServiceSettingsButton = true;
            }
          }
          else
          {
            // A device with a subscription supply never shows the settings button.
            ShowAutoReplenishServiceSettingsButton = false;
          }

        return true;
      }

      #endregion
    }
}
