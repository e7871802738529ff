namespace Chimera.Common.Serialization.LEDM {
    using System.Xml.Serialization;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.17379")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.hp.com/schemas/imaging/con/cnx/scan/2008/08/19")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="http://www.hp.com/schemas/imaging/con/cnx/scan/2008/08/19", IsNullable=false)]
    public enum ScannerState {
        
        Idle,
        
        BusyWithScanJob,
        
        Calibrating,
        
        CalibrationFailure,
        
        MotorFailure,
        
        AdfError,
        
        BusyWithPrintJob,
        
        BusyWithCopyJob,
        
        BusyWithFaxJob,
        
        BusyWithNonScanJob,
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.17379")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.hp.com/schemas/imaging/con/cnx/scan/2008/08/19")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="http://www.hp.com/schemas/imaging/con/cnx/scan/2008/08/19", IsNullable=false)]
    public enum ScanManufacturingFeature {
        
        LabOn,
        
        LhcOn,
        
        CalDsnuOff,
        
        CalPrnuOff,
        
        CalAnalogGainOff,
        
        CalPwmOff,
        
        CalFbMapForTmaOn,
        
        IpOff,
        
        DuplexSkip1stSide,
        
        SensorPosOff,
        
        PreGammaOff,
        
        ContinuousLineOn,
        
        ScalingCorrectionOff,
        
        SharpeningOff,
        
        ScanEmulateCopy,
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.17379")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.hp.com/schemas/imaging/con/cnx/scan/2008/08/19")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="http://www.hp.com/schemas/imaging/con/cnx/scan/2008/08/19", IsNullable=false)]
    public enum ScanSettingsOption {
        
        Preview,
        
        BwDiffusion,
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.33440")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://schemas.hp.com/imaging/escl/2011/05/03")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="http://schemas.hp.com/imaging/escl/2011/05/03", IsNullable=false)]
    public enum ScanResourceTypeEscl {
        
        eSCLConfig,
        
        ScanBufferInfo,
        
        ScannerCapabilities,
        
        ScanData,
        
        ScanImageInfo,
        
        ScanJob,
        
        ScanJobs,
        
        ScannerStatus,
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.pwg.org/schemas/2010/12/sm")]
    public enum RotationType {
        
        [System.Xml.Serialization.XmlEnumAttribute("0")]
        Item0,
        
        [System.Xml.Serialization.XmlEnumAttribute("90")]
        Item90,
        
        [System.Xml.Serialization.XmlEnumAttribute("180")]
        Item180,
        
        [System.Xml.Serialization.XmlEnumAttribute("270")]
        Item270,
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.33440")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://www.hp.com/imaging/con/destinations/2011/07/20")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="http://www.hp.com/imaging/con/destinations/2011/07/20", IsNullable=true)]
    public enum ResourceType {
        
        DestinationsCaps,
        
        Destinations,
        
        DestinationRef,
        
        DestinationsACL,
        
        Destination,
        
        DeliveryAgent,
        
        DeliveryAgentRef,
        
        RegisteredAgents,
        
        SelectedDestination,
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.hp.com/schemas/imaging/con/fax/2008/06/13")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="http://www.hp.com/schemas/imaging/con/fax/2008/06/13", IsNullable=false)]
    public enum ResultCode {
        
        archiveError,
        
        blacklist,
        
        busy,
        
        colorUnsupported,
        
        commError,
        
        discarded,
        
        documentJam,
        
        doorOpen,
        
        error,
        
        noAnswer,
        
        noDialTone,
        
        noDocument,
        
        noFaxDetected,
        
        ok,
        
        outOfMemory,
        
        overcurrentOCP,
        
        overcurrentFOH,
        
        pcDisconnected,
        
        pending,
        
        phoneLineUnavailable,
        
        powerFail,
        
        remoteNotColor,
        
        stop,
        
        storageFull,
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
    [System.Xml.Serialization.XmlTypeAttribute(TypeName="ProductFeatures", Namespace="http://www.hp.com/schemas/imaging/con/fax/2008/06/13")]
    [System.Xml.Serialization.XmlRootAttribute("ProductFeatures", Namespace="http://www.hp.com/schemas/imaging/con/fax/2008/06/13", IsNullable=false)]
    public enum ProductFeatures1 {
        
        receiveAllowReprint,
        
        receiveBlockJunkFaxes,
        
        receiveDetectDialTone,
        
        receiveFitToPage,
        
        receiveForward,
        
        receivePrintDuplex,
        
        receivePrivateReceive,
        
        receiveStampReceivedFax,
        
        receiveUploadToPC,
        
        sendBillingCodesEnabled,
        
        sendConfirmNumber,
        
        sendNumberPrefixUsed,
        
        sendPrintToFax,
        
        sendRedialIfBusy,
        
        sendRedialIfCommError,
        
        sendRedialIfNoAnswer,
        
        systemAutoPrintActivityLog,
        
        systemDedicatedFaxLineUsed,
        
        systemErrorCorrectionMode,
        
        systemExtensionPhone,
        
        systemIncludeFirstPage,
        
        systemSetupComplete,
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.hp.com/schemas/imaging/con/dictionaries/1.0/")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="http://www.hp.com/schemas/imaging/con/dictionaries/1.0/", IsNullable=false)]
    public enum ProductFeatures {
        
        aerosalMessaging,
        
        backgroundToner,
        
        backgroundTonerMoreOptimize,
        
        backsideBarcodeMedia,
        
        batteryMode,
        
        blackExtraction,
        
        blackInkOnPhotoMedia,
        
        blackOnlyPrinting,
        
        blackSeparation,
        
        borderlessPrinting,
        
        CaCO3PaperOptimization,
        
        CDPrinting,
        
        colorPrintingSupported,
        
        colorRegistrationOptimization,
        
        consumableSelectibilityNumber,
        
        consumableOutOverride,
        
        diaperFullMessaging,
        
        drumBanding,
        
        duplex,
        
        duplexCondensationReduction,
        
        envelopeWrinkleReduction,
        
        extraDrumCleaning,
        
        fax,
        
        FullsailImageEnhancement,
        
        genericCountryPrompt,
        
        genericLanguagePrompt,
        
        ghostImageReduction,
        
        glossPaperOrTransparencyWrapJamReduction,
        
        glossStabilityOptimization,
        
        greyscaleScanDither,
        
        heavyMediaOptimize,
        
        highCoverageContinuousPrintingOptimization,
        
        humidGlossFilmOptimization,
        
        humidTransparencyOptimization,
        
        IDSStartupMessaging,
        
        introCartridge,
        
        jamRecovery,
        
        jamReductionOptimize,
        
        lightPaperWrapJamReduction,
        
        lowCoverageDrumCleaningOptimization,
        
        lowLineVoltageOptimization,
        
        lowTemperatureEnvironmentOptimization,
        
        manualFeed,
        
        mediaTypeSense,
        
        mediaWidthSense,
        
        metallicInk,
        
        monochromeBandingReduction,
        
        MPACCO,
        
        passwordSetMode,
        
        powerSaveMode,
        
        printPostscriptErrors,
        
        printOptionAutoContinue,
        
        printOptionClone,
        
        printOptionCollation,
        
        printOptionEconomode,
        
        printOptionFastFirstPageOut,
        
        printOptionFitToPage,
        
        printOptionPclLineTermination,
        
        printOptionWideA4,
        
        quietPrintMode,
        
        regionalization,
        
        registrationOptimize,
        
        restrictColor,
        
        reTransferOptimize,
        
        retTechnology,
        
        simplifiedManualPenAlignment,
        
        showIPOnCP,
        
        speedMech,
        
        subRegionalization,
        
        swActivatedRibSmearCleaner,
        
        swActivatedPickTireCleaner,
        
        thinTransparencyOptimization,
        
        transferMottleReduction,
        
        tray1Optimize,
    }
}
