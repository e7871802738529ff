/*
 * Telemetry vocabulary: event categories, click targets and simple UI actions.
 */
namespace IXVEVO.DataCollection
{
  public enum CDMTelemetryEventCategory
  {
    simpleUi,
    scanAcquireTask,
    classicLedm,
    printBasicTask,
    imageAcquireTask,
    printerDiscoveryList,
    hpcLoginSummary,
    printQueueInfo,
    smartTaskSummary,
    simpleTask,
    deviceSetupSummary
  }

  public enum ClickEvent
  {
    Unknown,
    AddPrinter,
    InstantInkTile,
    SuppliesTile,
    PrintablesTile,
    ShortcutsTile,
    SoftFaxTile,
    PrintPhotosTile,
    PrintDocumentsTile,
    ScanTile,
    HelpTile,
    SettingsTile,
    SmartClickTile,
    PrintButton,
    ScanPrintButton,
    PaasCard,
    OrderDetails,
    CompleteSetup,
    FeatureUnavailable,
    FeatureUnavailableOk,
    DynamicSupplyTile,
    DynamicSupplyTileDisplayed,
    GetSupportButton,
    GetSupportMorehelp,
    GetSupportDiagnoseAndFix,
    ODErrorScreen,
    ODErrorExitSetupButton,
    CloudScansTile
  }

  public enum SimpleUiAction
  {
    ScreenDisplayed,
    ControlButtonClicked,
    ControlTileClicked,
    ControlHyperLinkClicked,
    ModalWindowDisplayed,
    ControlAccordianExpanded,
    ControlAccordianCollapsed,
    ControlDisplayed,
    ControlToggleEnabled,
    ControlToggleDisabled,
    ModuleInitialized,
    ModuleDisplayed,
    /// <summary>
    /// Dialog and Display are aliases with no values of their own: Dialog equals
    /// ControlButtonClicked (1) and Display equals ModalWindowDisplayed (4). A switch therefore
    /// cannot have an alias and its target as separate cases, and turning 1 or 4 into text may give
    /// either name.
    /// </summary>
    Dialog = ControlButtonClicked,
    Display = ModalWindowDisplayed
  }
}
