namespace Chimera.Common.Serialization.LEDM {
    using System.Xml.Serialization;
    
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.hp.com/schemas/imaging/con/dictionaries/1.0/")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="http://www.hp.com/schemas/imaging/con/dictionaries/1.0/", IsNullable=false)]
    public enum Category {
        
        /// <remarks/>
        [System.Xml.Serialization.XmlEnumAttribute("Application:Entitlement")]
        ApplicationEntitlement,
        
        /// <remarks/>
        [System.Xml.Serialization.XmlEnumAttribute("Application:Installation")]
        ApplicationInstallation,
        
        /// <remarks/>
        [System.Xml.Serialization.XmlEnumAttribute("Application:Supply")]
        ApplicationSupply,
        
        /// <remarks/>
        [System.Xml.Serialization.XmlEnumAttribute("Application:Supply:HighUsage")]
        ApplicationSupplyHighUsage,
        
        /// <remarks/>
        [System.Xml.Serialization.XmlEnumAttribute("Application:Support")]
        ApplicationSupport,
        
        /// <remarks/>
        [System.Xml.Serialization.XmlEnumAttribute("Application:Timed")]
        ApplicationTimed,
        
        /// <remarks/>
        Device,
        
        /// <remarks/>
        [System.Xml.Serialization.XmlEnumAttribute("Device:AlertTableChanged")]
        DeviceAlertTableChanged,
        
        /// <remarks/>
        [System.Xml.Serialization.XmlEnumAttribute("Device:Consumable")]
        DeviceConsumable,
        
        /// <remarks/>
        [System.Xml.Serialization.XmlEnumAttribute("Device:Consumable:Cartridge")]
        DeviceConsumableCartridge,
        
        /// <remarks/>
        [System.Xml.Serialization.XmlEnumAttribute("Device:Maintenance")]
        DeviceMaintenance,
        
        /// <remarks/>
        [System.Xml.Serialization.XmlEnumAttribute("Device:Consumable:MaintenanceCartridge")]
        DeviceConsumableMaintenanceCartridge,
        
        /// <remarks/>
        [System.Xml.Serialization.XmlEnumAttribute("Device:Consumable:PrintHead")]
        DeviceConsumablePrintHead,
        
        /// <remarks/>
        [System.Xml.Serialization.XmlEnumAttribute("Device:Consumable:Wiper")]
        DeviceConsumableWiper,
        
        /// <remarks/>
        [System.Xml.Serialization.XmlEnumAttribute("Device:DeviceCapabilitiesChanged")]
        DeviceDeviceCapabilitiesChanged,
        
        /// <remarks/>
        [System.Xml.Serialization.XmlEnumAttribute("Device:EmailButtonEvent")]
        DeviceEmailButtonEvent,
        
        /// <remarks/>
        [System.Xml.Serialization.XmlEnumAttribute("Device:MediaPath")]
        DeviceMediaPath,
        
        /// <remarks/>
        [System.Xml.Serialization.XmlEnumAttribute("Device:PowerUpEvent")]
        DevicePowerUpEvent,
        
        /// <remarks/>
        [System.Xml.Serialization.XmlEnumAttribute("Device:ScanButtonEvent")]
        DeviceScanButtonEvent,
        
        /// <remarks/>
        DigitalSend,
        
        /// <remarks/>
        Job,
        
        /// <remarks/>
        [System.Xml.Serialization.XmlEnumAttribute("Job:JobEvent")]
        JobJobEvent,
        
        /// <remarks/>
        Service,
        
        /// <remarks/>
        SOE,
    }
}
