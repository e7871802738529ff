namespace Chimera.Common.Serialization.LEDM {
    using System.Xml.Serialization;
    
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.hp.com/schemas/imaging/con/dictionaries/1.0/")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="http://www.hp.com/schemas/imaging/con/dictionaries/1.0/", IsNullable=false)]
    public enum ConsumableState {
        
        /// <remarks/>
        antiTheftEnabledSupply,
        
        /// <remarks/>
        counterfeitBlack,
        
        /// <remarks/>
        counterfeitColor,
        
        /// <remarks/>
        defectiveMemory,
        
        /// <remarks/>
        degrading,
        
        /// <remarks/>
        empty,
        
        /// <remarks/>
        expired,
        
        /// <remarks/>
        failed,
        
        /// <remarks/>
        fair,
        
        /// <remarks/>
        faulty,
        
        /// <remarks/>
        genuineHP,
        
        /// <remarks/>
        geniuneHPUnsupported,
        
        /// <remarks/>
        improperOrientationInTray,
        
        /// <remarks/>
        incompatibleConsumable,
        
        /// <remarks/>
        incorrectConsumable,
        
        /// <remarks/>
        incorrectFillLevel,
        
        /// <remarks/>
        incorrectRegion,
        
        /// <remarks/>
        inkLowToStartUp,
        
        /// <remarks/>
        inserted,
        
        /// <remarks/>
        invalidStatus,
        
        /// <remarks/>
        inWrongSlot,
        
        /// <remarks/>
        leaking,
        
        /// <remarks/>
        low,
        
        /// <remarks/>
        mediaPrompt,
        
        /// <remarks/>
        misinstalled,
        
        /// <remarks/>
        missing,
        
        /// <remarks/>
        missingMemory,
        
        /// <remarks/>
        nearExpired,
        
        /// <remarks/>
        newGenuineHP,
        
        /// <remarks/>
        nonHP,
        
        /// <remarks/>
        ok,
        
        /// <remarks/>
        pendingRemove,
        
        /// <remarks/>
        pendingReplace,
        
        /// <remarks/>
        pendingReseat,
        
        /// <remarks/>
        refilled,
        
        /// <remarks/>
        refilledBlack,
        
        /// <remarks/>
        refilledColor,
        
        /// <remarks/>
        reserveMode,
        
        /// <remarks/>
        shaidFailure,
        
        /// <remarks/>
        supplyUpgradeSuccess,
        
        /// <remarks/>
        supplyUpgradeFailed,
        
        /// <remarks/>
        unknown,
        
        /// <remarks/>
        unsupported,
        
        /// <remarks/>
        upgradableSupply,
        
        /// <remarks/>
        veryLow,
        
        /// <remarks/>
        used,
        
        /// <remarks/>
        wornOut,
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.1")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.hp.com/schemas/imaging/con/dictionaries/1.0/")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="http://www.hp.com/schemas/imaging/con/dictionaries/1.0/", IsNullable=false)]
    public enum CountryName {
        
        /// <remarks/>
        afghanistan,
        
        /// <remarks/>
        albania,
        
        /// <remarks/>
        algeria,
        
        /// <remarks/>
        americanSamoa,
        
        /// <remarks/>
        andorra,
        
        /// <remarks/>
        angola,
        
        /// <remarks/>
        anguilla,
        
        /// <remarks/>
        antiguaAndBarbuda,
        
        /// <remarks/>
        argentina,
        
        /// <remarks/>
        armenia,
        
        /// <remarks/>
        aruba,
        
        /// <remarks/>
        ascensionIsland,
        
        /// <remarks/>
        australia,
        
        /// <remarks/>
        austria,
        
        /// <remarks/>
        azerbaijan,
        
        /// <remarks/>
        bahamasThe,
        
        /// <remarks/>
        bahrain,
        
        /// <remarks/>
        bangladesh,
        
        /// <remarks/>
        barbados,
        
        /// <remarks/>
        belarus,
        
        /// <remarks/>
        belgium,
        
        /// <remarks/>
        belize,
        
        /// <remarks/>
        benin,
        
        /// <remarks/>
        bermuda,
        
        /// <remarks/>
        bhutan,
        
        /// <remarks/>
        bolivia,
        
        /// <remarks/>
        bosniaAndHerzegovina,
        
        /// <remarks/>
        botswana,
        
        /// <remarks/>
        brazil,
        
        /// <remarks/>
        brunei,
        
        /// <remarks/>
        bulgaria,
        
        /// <remarks/>
        burkinaFaso,
        
        /// <remarks/>
        burundi,
        
        /// <remarks/>
        cambodia,
        
        /// <remarks/>
        cameroon,
        
        /// <remarks/>
        canada,
        
        /// <remarks/>
        capeVerde,
        
        /// <remarks/>
        caymanIslands,
        
        /// <remarks/>
        centralAfricanRepublic,
        
        /// <remarks/>
        chad,
        
        /// <remarks/>
        chile,
        
        /// <remarks/>
        china,
        
        /// <remarks/>
        cocosKeelingIslands,
        
        /// <remarks/>
        colombia,
        
        /// <remarks/>
        comoros,
        
        /// <remarks/>
        congo,
        
        /// <remarks/>
        congoDRC,
        
        /// <remarks/>
        cookIslands,
        
        /// <remarks/>
        costaRica,
        
        /// <remarks/>
        croatia,
        
        /// <remarks/>
        cuba,
        
        /// <remarks/>
        cyprus,
        
        /// <remarks/>
        czechRepublic,
        
        /// <remarks/>
        denmark,
        
        /// <remarks/>
        diegoGarcia,
        
        /// <remarks/>
        djibouti,
        
        /// <remarks/>
        dominica,
        
        /// <remarks/>
        dominicanRepublic,
        
        /// <remarks/>
        ecuador,
        
        /// <remarks/>
        egypt,
        
        /// <remarks/>
        elSalvador,
        
        /// <remarks/>
        equatorialGuinea,
        
        /// <remarks/>
        eritrea,
        
        /// <remarks/>
        estonia,
        
        /// <remarks/>
        ethiopia,
        
        /// <remarks/>
        falklandIslandsIslasMalvinas,
        
        /// <remarks/>
        faroeIslands,
        
        /// <remarks/>
        fijiIslands,
        
        /// <remarks/>
        finland,
        
        /// <remarks/>
        france,
        
        /// <remarks/>
        frenchAntilles,
        
        /// <remarks/>
        frenchGuiana,
        
        /// <remarks/>
        frenchPolynesia,
        
        /// <remarks/>
        gabon,
        
        /// <remarks/>
        gambiaThe,
        
        /// <remarks/>
        georgia,
        
        /// <remarks/>
        germany,
        
        /// <remarks/>
        ghana,
        
        /// <remarks/>
        gibraltar,
        
        /// <remarks/>
        greece,
        
        /// <remarks/>
        greenland,
        
        /// <remarks/>
        grenada,
        
        /// <remarks/>
        guadeloupe,
        
        /// <remarks/>
        guam,
        
        /// <remarks/>
        guantanamoBay,
        
        /// <remarks/>
        guatemala,
        
        /// <remarks/>
        guinea,
        
        /// <remarks/>
        guineaBissau,
        
        /// <remarks/>
        guyana,
        
        /// <remarks/>
        haiti,
        
        /// <remarks/>
        honduras,
        
        /// <remarks/>
        hongKongSAR,
        
        /// <remarks/>
        hungary,
        
        /// <remarks/>
        iceland,
        
        /// <remarks/>
        india,
        
        /// <remarks/>
        indonesia,
        
        /// <remarks/>
        iran,
        
        /// <remarks/>
        iraq,
        
        /// <remarks/>
        ireland,
        
        /// <remarks/>
        israel,
        
        /// <remarks/>
        italy,
        
        /// <remarks/>
        jamaica,
        
        /// <remarks/>
        japan,
        
        /// <remarks/>
        jordan,
        
        /// <remarks/>
        kazakhstan,
        
        /// <remarks/>
        kenya,
        
        /// <remarks/>
        kiribati,
        
        /// <remarks/>
        korea,
        
        /// <remarks/>
        kuwait,
        
        /// <remarks/>
        kyrgyzstan,
        
        /// <remarks/>
        laos,
        
        /// <remarks/>
        latvia,
        
        /// <remarks/>
        lebanon,
        
        /// <remarks/>
        lesotho,
        
        /// <remarks/>
        liberia,
        
        /// <remarks/>
        libya,
        
        /// <remarks/>
        liechtenstein,
        
        /// <remarks/>
        lithuania,
        
        /// <remarks/>
        luxembourg,
        
        /// <remarks/>
        lacaoSAR,
        
        /// <remarks/>
        macedonia,
        
        /// <remarks/>
        madagascar,
        
        /// <remarks/>
        malawi,
        
        /// <remarks/>
        malaysia,
        
        /// <remarks/>
        maldives,
        
        /// <remarks/>
        mali,
        
        /// <remarks/>
        malta,
        
        /// <remarks/>
        marshallIslands,
        
        /// <remarks/>
        martinique,
        
        /// <remarks/>
        mauritania,
        
        /// <remarks/>
        mauritius,
        
        /// <remarks/>
        mayotte,
        
        /// <remarks/>
        mexico,
        
        /// <remarks/>
        micronesia,
        
        /// <remarks/>
        moldova,
        
        /// <remarks/>
        monaco,
        
        /// <remarks/>
        mongolia,
        
        /// <remarks/>
        montserrat,
        
        /// <remarks/>
        morocco,
        
        /// <remarks/>
        mozambique,
        
        /// <remarks/>
        myanmar,
        
        /// <remarks/>
        namibia,
        
        /// <remarks/>
        nauru,
        
        /// <remarks/>
        nepal,
        
        /// <remarks/>
        netherlandsAntilles,
        
        /// <remarks/>
        netherlandsThe,
        
        /// <remarks/>
        newCaledonia,
        
        /// <remarks/>
        newZealand,
        
        /// <remarks/>
        nicaragua,
        
        /// <remarks/>
        niger,
        
        /// <remarks/>
        nigeria,
        
        /// <remarks/>
        niue,
        
        /// <remarks/>
        norfolkIsland,
        
        /// <remarks/>
        northKorea,
        
        /// <remarks/>
        norway,
        
        /// <remarks/>
        oman,
        
        /// <remarks/>
        pakistan,
        
        /// <remarks/>
        palau,
        
        /// <remarks/>
        panama,
        
        /// <remarks/>
        papuaNewGuinea,
        
        /// <remarks/>
        paraguay,
        
        /// <remarks/>
        peru,
        
        /// <remarks/>
        philippines,
        
        /// <remarks/>
        poland,
        
        /// <remarks/>
        portugal,
        
        /// <remarks/>
        puertoRico,
        
        /// <remarks/>
        qatar,
        
        /// <remarks/>
        reunion,
        
        /// <remarks/>
        romania,
        
        /// <remarks/>
        russia,
        
        /// <remarks/>
        rwanda,
        
        /// <remarks/>
        samoa,
        
        /// <remarks/>
        sanMarino,
        
        /// <remarks/>
        saudiArabia,
        
        /// <remarks/>
        senegal,
        
        /// <remarks/>
        serbiaAndMontenegro,
        
        /// <remarks/>
        seychelles,
        
        /// <remarks/>
        sierraLeone,
        
        /// <remarks/>
        singapore,
        
        /// <remarks/>
        slovakia,
        
        /// <remarks/>
        slovenia,
        
        /// <remarks/>
        solomonIslands,
        
        /// <remarks/>
        somalia,
        
        /// <remarks/>
        southAfrica,
        
        /// <remarks/>
        spain,
        
        /// <remarks/>
        sriLanka,
        
        /// <remarks/>
        stHelena,
        
        /// <remarks/>
        stKittsAndNevis,
        
        /// <remarks/>
        stLucia,
        
        /// <remarks/>
        stPierreAndMiquelon,
        
        /// <remarks/>
        stVincentAndTheGrenadines,
        
        /// <remarks/>
        sudan,
        
        /// <remarks/>
        suriname,
        
        /// <remarks/>
        swaziland,
        
        /// <remarks/>
        sweden,
        
        /// <remarks/>
        switzerland,
        
        /// <remarks/>
        syria,
        
        /// <remarks/>
        taiwan,
        
        /// <remarks/>
        tajikistan,
        
        /// <remarks/>
        tanzania,
        
        /// <remarks/>
        thailand,
        
        /// <remarks/>
        timorLeste,
        
        /// <remarks/>
        togo,
        
        /// <remarks/>
        tokelau,
        
        /// <remarks/>
        tonga,
        
        /// <remarks/>
        trinidadAndTobago,
        
        /// <remarks/>
        tunisia,
        
        /// <remarks/>
        turkey,
        
        /// <remarks/>
        turkmenistan,
        
        /// <remarks/>
        turksAndCaicosIslands,
        
        /// <remarks/>
        tuvalu,
        
        /// <remarks/>
        uganda,
        
        /// <remarks/>
        ukraine,
        
        /// <remarks/>
        unitedArabEmirates,
        
        /// <remarks/>
        unitedKingdom,
        
        /// <remarks/>
        unitedStates,
        
        /// <remarks/>
        uruguay,
        
        /// <remarks/>
        uzbekistan,
        
        /// <remarks/>
        vanuatu,
        
        /// <remarks/>
        vaticanCity,
        
        /// <remarks/>
        venezuela,
        
        /// <remarks/>
        vietnam,
        
        /// <remarks/>
        virginIslands,
        
        /// <remarks/>
        virginIslandsBritish,
        
        /// <remarks/>
        wallisAndFutuna,
        
        /// <remarks/>
        yemen,
        
        /// <remarks/>
        zambia,
        
        /// <remarks/>
        zimbabwe,
    }
}
