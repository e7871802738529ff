
/*
 * Collects the enums the setup-session code shares: host OS and container kinds, stepper states,
 * session results and states, onboarding types, supported action names, connectivity, activities
 * and follow-up flows. Several enums carry a Description attribute whose text is a separate string
 * from the member name, so reading the attribute and calling ToString() give different results
 * wherever the two differ. No enum sets explicit values, so each member's number is its position,
 * and inserting a member shifts the numbers of all members after it.
 */
namespace IXVEVO.OwsCommunication
{
	public enum osTypeEnum
	{
		[System.ComponentModel.DescriptionAttribute("unknown")]
		unknown,

		[System.ComponentModel.DescriptionAttribute("windows")]
		windows,

		[System.ComponentModel.DescriptionAttribute("macos")]
		macos,

		[System.ComponentModel.DescriptionAttribute("android")]
		android,

		[System.ComponentModel.DescriptionAttribute("ios")]
		ios
	}

	public enum containerTypeEnum
	{
		[System.ComponentModel.DescriptionAttribute("unknown")]
		unknown,

		[System.ComponentModel.DescriptionAttribute("browser")]
		browser,

		[System.ComponentModel.DescriptionAttribute("jarvisApp")]
		jarvisApp,

		[System.ComponentModel.DescriptionAttribute("nonJarvisApp")]
		nonJarvisApp
	}

	public enum StatusEnum
	{
		[System.ComponentModel.DescriptionAttribute("unknown")]
		unknown,
		[System.ComponentModel.DescriptionAttribute("complete")]
		complete,

		[System.ComponentModel.DescriptionAttribute("current")]
		current,

		[System.ComponentModel.DescriptionAttribute("incomplete")]
		incomplete,

		[System.ComponentModel.DescriptionAttribute("disabled")]
		disabled
	}

	public enum StepperStateIdEnum
	{
		/// <summary>
		/// Here the Description strings are hyphenated ids such as onbp-step-assign-ownership,
		/// unlike the member names in form, so only the attribute gives them.
		/// </summary>
		[System.ComponentModel.DescriptionAttribute("unknown")]
		unknown,

		[System.ComponentModel.DescriptionAttribute("onbp-step-assign-ownership")]
		assignOwnership,

		[System.ComponentModel.DescriptionAttribute("onbp-step-enter-pairing-code")]
		enterPairingCode,

		[System.ComponentModel.DescriptionAttribute("onbp-step-instant-ink")]
		instantInk,

		[System.ComponentModel.DescriptionAttribute("onbp-step-configure-and-test")]
		configureAndTest
	}

	/// <summary>
	/// Success is the first member, so default(OobeOwsResult) is Success and not a neutral value.
	/// </summary>
	public enum OobeOwsResult
	{
		Success,
		Failed,
		Next,
		Cancel,
		Done
	}

	/// <summary>
	/// The 20 states are numbered by position. NotStarted is 0 and the default, Cancelled is 14,
	/// the Error members follow it, and Finished is 19.
	/// </summary>
	public enum OobeOwsState
	{
		NotStarted,
		CheckHpcLogin,
		ShowValueProp,
		ShowLogin,
		UserLoggedIn,
		UserFailedLogIn,
		StartUserSession,
		StartSession,
		GetSessionUrl,
		GetSetupCommands,
		GetSetupCommandsCancel,
		ExitOobeStage,
		InFwUpdate,
		EndSession,
		Cancelled,
		Error,
		ErrorMinLedm,
		ErrorDataValve,
		ErrorSmbIncomplt,
		Finished
	}

	public enum OwsSetupHostOsTypeEnum
	{
		Windows,
		WindowsMobile,
		OSX,
		Android,
		iOS
	}

	public enum OwsSetupOnboardingType
	{
		[System.ComponentModel.DescriptionAttribute("unknown")]
		unknown,
		/// <summary>
		/// The Description text matches the member names except for the last two members. Their
		/// attribute strings start lower-case (printerOwnershipSelfTransfer, genericClaimQueue),
		/// while the members themselves start upper-case.
		/// </summary>
		[System.ComponentModel.DescriptionAttribute("freshInstall")]
        freshInstall,
        [System.ComponentModel.DescriptionAttribute("appUpgrade")]
        appUpgrade,
        [System.ComponentModel.DescriptionAttribute("lockedTile")]
        lockedTile,
        [System.ComponentModel.DescriptionAttribute("signup")]
        signup,
        [System.ComponentModel.DescriptionAttribute("signin")]
        signin,
        [System.ComponentModel.DescriptionAttribute("tokenRefreshFailure")]
        tokenRefreshFailure,
        [System.ComponentModel.DescriptionAttribute("signout")]
        signout,
        [System.ComponentModel.DescriptionAttribute("printerSetup")]
		printerSetup,
        [System.ComponentModel.DescriptionAttribute("printerOwnershipSelfTransfer")]
        PrinterOwnershipSelfTransfer,
        [System.ComponentModel.DescriptionAttribute("genericClaimQueue")]
        GenericClaimQueue
	}

	/// <summary>
	/// There are 28 action names, from StartWebFrame 0 through RegisterMfp 27; the trailing comma
	/// adds no member. These carry no Description attribute, so the member names are their only
	/// text form.
	/// </summary>
	public enum OwsSupportedActionsEnum
	{
        StartWebFrame,
        ConfigAutoFWUpdate,
		GetOobeStatus,
		GetProductStatus,
		GetInstantInkSuppliesInfo,
		ConfigDeviceAnalytics,
		SetInkSubscriptionDeclare,
		EnableWebServices,
		RetryableEnableWebServices,
		GetClaimPostcard,
		GetProductConfigDyn,
		DiscoverPrinter,
		LaunchWebBrowser,
		SetSetupOOBEStage,
		CalibratePrinter,
		SkipCalibration,
		GetSupportedLocales,
		SetLocale,
		SetOWSSetupCompletedFlag,
		SignInHp,
		ForceSignInHp,
		SetUserOnboardingCompleted,
		TriggerFwUpdate,
		ExitPostFwUpdate,
		PerformPostOwsActivities,
		LaunchAuthBrowser,
        StopWebFrame,
		RegisterMfp,

	}

	/// <summary>
	/// network is the first member, so an unset field reads as network and not as notConnected.
	/// </summary>
	public enum OwsConnectivityToDeviceEnum
	{
		network,
		USB,
		WiFiDirect,
		notConnected
	}

	public enum OwsActivities
	{
		printerInstallSession,
		firstPrint,
		printFromOtherDevices,
		addPrinter,
		postAfuPrinterInstallSession
	}

    public enum OwsPostOobeFlow
    {
        unknown,
        printAnywhere,
        enroll,
        HPPlusConversion,
        HPPlusConversionDSP,
        EnrollAndConnect,
    }
}
