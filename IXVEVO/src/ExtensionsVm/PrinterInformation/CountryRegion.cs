/*
 * Translates between four string forms of a country or region: a two-letter ISO code, a device
 * country name, a resource string ID and an English display text. All of it rests on one static
 * table that is filled once and never written by this class afterwards. Each single-key lookup
 * scans that table in list order with a case-insensitive comparison and returns the first matching
 * row, or null. The combined helpers try the device country first, fall back to the ISO code, and
 * then return one field of the row they found. No call order or setup is needed before any lookup.
 */
using System;
using System.Collections.Generic;

namespace IXVEVO.ExtensionsVm.PrinterInformation
{
    /// <summary>
    /// Holds no per-instance state. Every lookup is static and reads the one shared table, so an
    /// instance is only needed to reach CountryRegionMap.
    /// </summary>
    public class CountryRegion
    {
        /// <summary>
        /// Each row is built as (ISO code, device country, resource string ID, display text),
        /// following the constructor's parameter order rather than the field declaration order.
        /// Rows with ISO code "??" name regions or language variants that have no single code, so
        /// an ISO lookup for "??" returns the first of them, the Africa row. A row without a device
        /// country stores an empty string, never null. Lookups stop at the first match, so where
        /// rows share a key their position decides the result: ISO "KR" resolves to the Korea row,
        /// not the later SouthKorea row.
        /// </summary>
        private static readonly List<CountryRegionEntry> _countryRegionMap = new List<CountryRegionEntry>
        {
            new CountryRegionEntry("??","","Africa","Africa"),
            new CountryRegionEntry("??","","Caribbean","Caribbean"),
            new CountryRegionEntry("??","","Europe","Europe"),

            new CountryRegionEntry("??","","CIS","CIS Commonwealth Of Independent States"),
            new CountryRegionEntry("??","","LatinAmerica","Latin America"),

            new CountryRegionEntry("??","","MiddleEast","Middle East"),
            new CountryRegionEntry("??","","Nordic","Nordic"),
            new CountryRegionEntry("??","","NorthAfrica","North Africa"),

            new CountryRegionEntry("??","","NorthAmerica","North America"),
            new CountryRegionEntry("??","","NorthWestAfrica","North West Africa"),
            new CountryRegionEntry("??","","SouthernAfrica","Southern Africa"),

            new CountryRegionEntry("??","swissFrench","SwitzerlandFrench","Switzerland, French"),
            new CountryRegionEntry("??","swissItalian","SwitzerlandItalian","Switzerland, Italian"),
            new CountryRegionEntry("??","","Other","Other"),

            new CountryRegionEntry("AD","","Andorra","Andorra"),
            new CountryRegionEntry("AE","unitedArabEmirates","UAE","UAE"),
            new CountryRegionEntry("AF","","Afghanistan","Afghanistan"),

            new CountryRegionEntry("AG","","AntiguaAndBarbuda","Antigua and Barbuda"),
            new CountryRegionEntry("AI","","Anguilla","Anguilla"),
            new CountryRegionEntry("AL","","Albania","Albania"),

            new CountryRegionEntry("AM","","Armenia","Armenia"),
            new CountryRegionEntry("AO","angola","Angola","Angola"),
            new CountryRegionEntry("AQ","","Antarctica","Antarctica"),

            new CountryRegionEntry("AR","argentina","Argentina","Argentina"),
            new CountryRegionEntry("AS","","American Samoa","American Samoa"),
            new CountryRegionEntry("AT","austria","Austria","Austria"),

            new CountryRegionEntry("AU","australia","Australia","Australia"),
            new CountryRegionEntry("AW","","Aruba","Aruba"),
            new CountryRegionEntry("AZ","","Azerbaijan","Azerbaijan"),

            new CountryRegionEntry("BA","","BosniaAndHerzegovina","Bosnia and Herzegovina"),
            new CountryRegionEntry("BB","","Barbados","Barbados"),
            new CountryRegionEntry("BD","bangladesh","Bangladesh","Bangladesh"),

            new CountryRegionEntry("BE","belgium","Belgium","Belgium"),
            new CountryRegionEntry("BF","","BurkinaFaso","Burkina Faso"),
            new CountryRegionEntry("BG","bulgaria","Bulgaria","Bulgaria"),

            new CountryRegionEntry("BH","bahrain","Bahrain","Bahrain"),
            new CountryRegionEntry("BI","","Burundi","Burundi"),
            new CountryRegionEntry("BJ","","Benin","Benin"),

            new CountryRegionEntry("BM","","Bermuda","Bermuda"),
            new CountryRegionEntry("BN","brunei","Brunei","Brunei"),
            new CountryRegionEntry("BO","","Bolivia","Plurinational State of Bolivia "),

            new CountryRegionEntry("BQ","","BonaireSintEustatiusAndSaba","Bonaire, Sint Eustatius and Saba"),
            new CountryRegionEntry("BR","brazil","Brazil","Brazil"),
            new CountryRegionEntry("BS","","Bahamas","Bahamas"),

            new CountryRegionEntry("BT","","Bhutan","Bhutan"),
            new CountryRegionEntry("BW","","Botswana","Botswana"),
            new CountryRegionEntry("BY","belarus","Belarus","Belarus"),

            new CountryRegionEntry("BZ","","Belize","Belize"),
            new CountryRegionEntry("CA","canada","Canada","Canada"),
            new CountryRegionEntry("CD","","DemocraticRepublicCongo ","Democratic Republic of the Congo "),

            new CountryRegionEntry("CF","","CentralAfricanRepublic","Central African Republic"),
            new CountryRegionEntry("CG","","Congo","Congo "),
            new CountryRegionEntry("CH","switzerland","Switzerland","Switzerland"),

            new CountryRegionEntry("CI","","Côted'Ivoire","Côte d'Ivoire"),
            new CountryRegionEntry("CL","chile","Chile","Chile"),
            new CountryRegionEntry("CM","","Cameroon","Cameroon"),

            new CountryRegionEntry("CN","china","China","China"),
            new CountryRegionEntry("CO","colombia","Colombia","Colombia"),
            new CountryRegionEntry("CR","costaRica","CostaRica","Costa Rica"),

            new CountryRegionEntry("CV","","CaboVerde","Cabo Verde"),
            new CountryRegionEntry("CW","","Curaçao","Curaçao"),
            new CountryRegionEntry("CY","cyprus","Cyprus","Cyprus"),

            new CountryRegionEntry("CZ","czechRepublic","CzechRepublic","Czech Republic"),
            new CountryRegionEntry("DE","germany","Germany","Germany"),
            new CountryRegionEntry("DJ","","Djibouti","Djibouti"),

            new CountryRegionEntry("DK","denmark","Denmark","Denmark"),
            new CountryRegionEntry("DM","","Dominica","Dominica"),
            new CountryRegionEntry("DO","","DominicanRepublic","Dominican Republic"),

            new CountryRegionEntry("DZ","","Algeria","Algeria"),
            new CountryRegionEntry("EC","ecuador","Ecuador","Ecuador"),
            new CountryRegionEntry("EE","estonia","Estonia","Estonia"),

            new CountryRegionEntry("EG","egypt","Egypt","Egypt"),
            new CountryRegionEntry("EH","","WesternSahara","Western Sahara"),
            new CountryRegionEntry("ER","","Eritrea","Eritrea"),

            new CountryRegionEntry("ES","spain","Spain","Spain"),
            new CountryRegionEntry("ET","","Ethiopia","Ethiopia"),
            new CountryRegionEntry("FI","finland","Finland","Finland"),

            new CountryRegionEntry("FJ","","Fiji","Fiji"),
            new CountryRegionEntry("FK","","FalklandIslands","Falkland Islands"),
            new CountryRegionEntry("FM","","Micronesia","Federated States of Micronesia"),

            new CountryRegionEntry("FO","","FaroeIslands","Faroe Islands"),
            new CountryRegionEntry("FR","france","France","France"),
            new CountryRegionEntry("GA","","Gabon","Gabon"),

            new CountryRegionEntry("GB","greatbritain","GreatBritain","United Kingdom of Great Britain and Northern Ireland"),
            new CountryRegionEntry("GD","","Grenada","Grenada"),
            new CountryRegionEntry("GE","","Georgia","Georgia"),

            new CountryRegionEntry("GF","","FrenchGuiana","French Guiana"),
            new CountryRegionEntry("GH","","Ghana","Ghana"),
            new CountryRegionEntry("GI","","Gibraltar","Gibraltar"),

            new CountryRegionEntry("GL","","Greenland","Greenland"),
            new CountryRegionEntry("GM","","Gambia","Gambia"),
            new CountryRegionEntry("GN","","Guinea","Guinea"),

            new CountryRegionEntry("GP","","Guadeloupe","Guadeloupe"),
            new CountryRegionEntry("GQ","","EquatorialGuinea","Equatorial Guinea"),
            new CountryRegionEntry("GR","greece","Greece","Greece"),

            new CountryRegionEntry("GT","guatemala","Guatamala","Guatamala"),
            new CountryRegionEntry("GU","","Guam","Guam"),
            new CountryRegionEntry("GW","","Guinea-Bissau","Guinea-Bissau"),

            new CountryRegionEntry("GY","","Guyana","Guyana"),
            new CountryRegionEntry("HK","hongKongSAR","HongKong","HongKong"),
            new CountryRegionEntry("HN","","Honduras","Honduras"),

            new CountryRegionEntry("HR","croatia","Croatia","Croatia"),
            new CountryRegionEntry("HT","","Haiti","Haiti"),
            new CountryRegionEntry("HU","hungary","Hungary","Hungary"),

            new CountryRegionEntry("ID","indonesia","Indonesia","Indonesia"),
            new CountryRegionEntry("IE","ireland","Ireland","Ireland"),
            new CountryRegionEntry("IL","israel","Israel","Israel"),

            new CountryRegionEntry("IN","india","India","India"),
            new CountryRegionEntry("IQ","","Iraq","Iraq"),
            new CountryRegionEntry("IR","iran","Iran","Iran"),

            new CountryRegionEntry("IS","iceland","Iceland","Iceland"),
            new CountryRegionEntry("IT","italy","Italy","Italy"),
            new CountryRegionEntry("JM","","Jamaica","Jamaica"),

            new CountryRegionEntry("JO","jordan","Jordan","Jordan"),
            new CountryRegionEntry("JP","japan","Japan","Japan"),
            new CountryRegionEntry("KE","","Kenya","Kenya"),

            new CountryRegionEntry("KG","","Kyrgyzstan","Kyrgyzstan"),
            new CountryRegionEntry("KH","cambodia","Cambodia","Cambodia"),
            new CountryRegionEntry("KI","","Kiribati","Kiribati"),

            new CountryRegionEntry("KM","","Comoros","Comoros"),
            new CountryRegionEntry("KN","","SaintKittsAndNevis","Saint Kitts and Nevis"),
            new CountryRegionEntry("KR","korea","Korea","Republic of Korea"),

            new CountryRegionEntry("KW","kuwait","Kuwait","Kuwait"),
            new CountryRegionEntry("KY","","CaymanIslands","Cayman Islands"),
            new CountryRegionEntry("KZ","kazakhstan","Kazakhstan","Kazakhstan"),

            new CountryRegionEntry("LA","","Lao","Lao People's Democratic Republic"),
            new CountryRegionEntry("LB","lebanon","Lebanon","Lebanon"),
            new CountryRegionEntry("LC","","SaintLucia","Saint Lucia"),

            new CountryRegionEntry("LI","liechtenstein","Liechtenstein","Liechtenstein"),
            new CountryRegionEntry("LK","sriLanka","SriLanka","SriLanka"),
            new CountryRegionEntry("LR","","Liberia","Liberia"),

            new CountryRegionEntry("LS","","Lesotho","Lesotho"),
            new CountryRegionEntry("LT","lithuania","Lithuania","Lithuania"),
            new CountryRegionEntry("LU","luxembourg","Luxembourg","Luxembourg"),

            new CountryRegionEntry("LV","latvia","Latvia","Latvia"),
            new CountryRegionEntry("LY","","Libya","Libya"),
            new CountryRegionEntry("MA","morocco","Morocco","Morocco"),

            new CountryRegionEntry("MC","","Monaco","Monaco"),
            new CountryRegionEntry("MD","","Moldova","Republic of Moldova"),
            new CountryRegionEntry("ME","","Montenegro","Montenegro"),

            new CountryRegionEntry("MF","","SaintMartin","Saint Martin"),
            new CountryRegionEntry("MG","","Madagascar","Madagascar"),
            new CountryRegionEntry("MH","","MarshallIslands","Marshall Islands"),

            new CountryRegionEntry("MK","","NorthMacedonia","Republic of North Macedonia"),
            new CountryRegionEntry("ML","","Mali","Mali"),
            new CountryRegionEntry("MM","","Myanmar","Myanmar"),

            new CountryRegionEntry("MN","","Mongolia","Mongolia"),
            new CountryRegionEntry("MO","","Macao","Macao"),
            new CountryRegionEntry("MP","","NorthernMarianaIslands","Northern Mariana Islands"),

            new CountryRegionEntry("MQ","","Martinique","Martinique"),
            new CountryRegionEntry("MR","","Mauritania","Mauritania"),
            new CountryRegionEntry("MS","","Montserrat","Montserrat"),

            new CountryRegionEntry("MT","malta","Malta","Malta"),
            new CountryRegionEntry("MU","","Mauritius","Mauritius"),
            new CountryRegionEntry("MV","","Maldives","Maldives"),

            new CountryRegionEntry("MW","","Malawi","Malawi"),
            new CountryRegionEntry("MX","mexico","Mexico","Mexico"),
            new CountryRegionEntry("MY","malaysia","Malaysia","Malaysia"),

            new CountryRegionEntry("MZ","mozambique","Mozambique","Mozambique"),
            new CountryRegionEntry("NA","","Namibia","Namibia"),
            new CountryRegionEntry("NC","","NewCaledonia","New Caledonia"),

            new CountryRegionEntry("NE","","Niger","Niger"),
            new CountryRegionEntry("NG","","Nigeria","Nigeria"),
            new CountryRegionEntry("NI","","Nicaragua","Nicaragua"),

            new CountryRegionEntry("NL","netherlandsThe","Netherlands","Netherlands"),
            new CountryRegionEntry("NO","norway","Norway","Norway"),
            new CountryRegionEntry("NP","","Nepal","Nepal"),

            new CountryRegionEntry("NR","","Nauru","Nauru"),
            new CountryRegionEntry("NU","","Niue","Niue"),
            new CountryRegionEntry("NZ","newZealand","NewZealand","NewZealand"),

            new CountryRegionEntry("OM","","Oman","Oman"),
            new CountryRegionEntry("PA","panama","Panama","Panama"),
            new CountryRegionEntry("PE","peru","Peru","Peru"),

            new CountryRegionEntry("PF","","FrenchPolynesia","French Polynesia"),
            new CountryRegionEntry("PG","","PapuaNewGuinea","Papua New Guinea"),
            new CountryRegionEntry("PH","philippines","Philippines","Philippines"),

            new CountryRegionEntry("PK","pakistan","Pakistan","Pakistan"),
            new CountryRegionEntry("PL","poland","Poland","Poland"),
            new CountryRegionEntry("PR","","PuertoRico","Puerto Rico"),

            new CountryRegionEntry("PS","","Palestine","State of Palestine"),
            new CountryRegionEntry("PT","portugal","Portugal","Portugal"),
            new CountryRegionEntry("PW","","Palau","Palau"),

            new CountryRegionEntry("PY","paraguay","Paraguay","Paraguay"),
            new CountryRegionEntry("QA","qatar","Qatar","Qatar"),
            new CountryRegionEntry("RO","romania","Romania","Romania"),

            new CountryRegionEntry("RS",
                "serbiaMontenegro",
                "SerbiaMontenegro",
                "Serbia Montenegro"),
            new CountryRegionEntry("RU","russia","Russia","Russian Federation"),
            new CountryRegionEntry("RW","","Rwanda","Rwanda"),

            new CountryRegionEntry("SA","saudiArabia","SaudiArabia","Saudi Arabia"),
            new CountryRegionEntry("SB","","SolomonIslands","Solomon Islands"),
            new CountryRegionEntry("SC","","Seychelles","Seychelles"),

            new CountryRegionEntry("SE","sweden","Sweden","Sweden"),
            new CountryRegionEntry("SG","singapore","Singapore","Singapore"),
            new CountryRegionEntry("SI","slovenia","Slovenia","Slovenia"),

            new CountryRegionEntry("SK","slovakia","Slovakia","Slovakia"),
            new CountryRegionEntry("SL","","SierraLeone","Sierra Leone"),
            new CountryRegionEntry("SM","","SanMarino","San Marino"),

            new CountryRegionEntry("SN","","Senegal","Senegal"),
            new CountryRegionEntry("SO","","Somalia","Somalia"),
            new CountryRegionEntry("SR","","Suriname","Suriname"),

            new CountryRegionEntry("KR","","SouthKorea","South Korea"),
            new CountryRegionEntry("SS","","SouthSudan","South Sudan"),
            new CountryRegionEntry("ST","","SaoTomeAndPrincipe","Sao Tome and Principe"),

            new CountryRegionEntry("SV","","ElSalvador","El Salvador"),
            new CountryRegionEntry("SX","","SintMaarten","Sint Maarten"),
            new CountryRegionEntry("SZ","","Eswatini","Eswatini"),

            new CountryRegionEntry("TC","","TurksAndCaicosIslands","Turks and Caicos Islands"),
            new CountryRegionEntry("TD","","Chad","Chad"),
            new CountryRegionEntry("TG","","Togo","Togo"),

            new CountryRegionEntry("TH","thailand","Thailand","Thailand"),
            new CountryRegionEntry("TJ","","Tajikistan","Tajikistan"),
            new CountryRegionEntry("TL","","Timor-Leste","Timor-Leste"),

            new CountryRegionEntry("TM","","Turkmenistan","Turkmenistan"),
            new CountryRegionEntry("TN","tunisia","Tunisia","Tunisia"),
            new CountryRegionEntry("TO","","Tonga","Tonga"),

            new CountryRegionEntry("TR","turkey","Turkey","Turkey"),
            new CountryRegionEntry("TT","","TrinidadAndTobago","Trinidad and Tobago"),
            new CountryRegionEntry("TV","","Tuvalu","Tuvalu"),

            new CountryRegionEntry("TW","taiwan","Taiwan","Taiwan"),
            new CountryRegionEntry("TZ","","Tanzania","Tanzania"),
            new CountryRegionEntry("UA","ukraine","Ukraine","Ukraine"),

            new CountryRegionEntry("UG","","Uganda","Uganda"),
            new CountryRegionEntry("UK","unitedKingdom","UK","UK"),
            new CountryRegionEntry("US","unitedStates","USA","USA"),

            new CountryRegionEntry("UY","uruguay","Uruguay","Uruguay"),
            new CountryRegionEntry("UZ","","Uzbekistan","Uzbekistan"),
            new CountryRegionEntry("VA","","HolySee","Holy See"),

            new CountryRegionEntry("VC",
                "",
                "SaintVincentAndTheGrenadines",
                "Saint Vincent and the Grenadines"),
            new CountryRegionEntry("VE","venezuela","Venezuela","Venezuela"),
            new CountryRegionEntry("VG","","BritishVirginIslands","British Virgin Islands"),

            new CountryRegionEntry("VI","","USVirginIslands","US Virgin Islands"),
            new CountryRegionEntry("VN","vietnam","Vietnam","Vietnam"),
            new CountryRegionEntry("VU","","Vanuatu","Vanuatu"),

            new CountryRegionEntry("WS","","Samoa","Samoa"),
            new CountryRegionEntry("XK","","Kosovo","Kosovo"),
            new CountryRegionEntry("YE","yemen","Yemen","Yemen"),

            new CountryRegionEntry("YT","","Mayotte","Mayotte"),
            new CountryRegionEntry("ZA","southAfrica","SouthAfrica","South Africa"),
            new CountryRegionEntry("ZM","","Zambia","Zambia"),

            new CountryRegionEntry("ZW","","Zimbabwe","Zimbabwe"),
        };

        /// <summary>
        /// Returns the static list itself rather than a copy. Every instance therefore exposes the
        /// same rows, and any change made through it is also seen by the static lookups below.
        /// </summary>
        public List<CountryRegionEntry> CountryRegionMap { get { return _countryRegionMap; } }

        /// <summary>
        /// One row of the table. Its four fields are readonly and set only by the constructor,
        /// which neither checks nor normalises them.
        /// </summary>
        public class CountryRegionEntry
        {
            /// <summary>
            /// Device country name, or an empty string in rows that have none. Because of this, an
            /// empty search term matches such rows.
            /// </summary>
            public readonly string DeviceCountry;
            /// <summary>
            /// English text for display. It is also the key for GetEntryFromDisplayString,
            /// GetIsoCountry and IsRegion, and any trailing space in it is part of that key.
            /// </summary>
            public readonly string DisplayString;
            /// <summary>
            /// Two-letter code, or "??" for rows that stand for a region rather than a single
            /// country. It is not unique across rows.
            /// </summary>
            public readonly string IsoCountryCode;
            /// <summary>
            /// Resource key. GetStringIDFromIsoOrDeviceCountry returns it and
            /// GetEntryFromResourceString searches by it.
            /// </summary>
            public readonly string ResourceStringID;

            /// <summary>
            /// The parameter order is ISO code, device country, resource ID, display text. Since
            /// all four are strings, swapping two arguments in a new row still compiles but stores
            /// each value in the wrong field.
            /// </summary>
            public CountryRegionEntry(string isoCountryCode, string deviceCountry, string resourceStringID, string displayString)
            {
                this.IsoCountryCode = isoCountryCode;
                this.DeviceCountry = deviceCountry;
                this.ResourceStringID = resourceStringID;
                this.DisplayString = displayString;
            }
        }

        /// <summary>
        /// Returns the first row whose ISO code equals the argument ignoring case, or null. For
        /// example, "de" and "DE" both give the Germany row and "??" gives the Africa row. A null
        /// or unknown code gives null, because no row stores a null code.
        /// </summary>
        public static CountryRegionEntry GetEntryFromIsoCountry(string isoCountry)
        {
            CountryRegionEntry entry = null;
            foreach (CountryRegionEntry tr in _countryRegionMap)
            {
                // string.Compare with ignoreCase true applies the current culture's casing rules,
                // so whether two strings match can depend on the thread culture. A result of 0
                // means the strings are equal.
                if (string.Compare(tr.IsoCountryCode, isoCountry, true) == 0)
                {
                    entry = tr;
                    // Leaving the loop here makes the earliest row win when several rows share a
                    // code.
                    break;
                }
            }

            return entry;
        }

        /// <summary>
        /// Runs the same scan as GetEntryFromIsoCountry but keys on the device country name, so
        /// "germany" or "GERMANY" gives the Germany row. Most rows store an empty device country,
        /// so an empty argument matches the first of them, the Africa row, instead of returning
        /// null. A null argument matches nothing and gives null.
        /// </summary>
        public static CountryRegionEntry GetEntryFromDeviceCountry(string deviceCountry)
        {
            CountryRegionEntry entry = null;
            foreach (CountryRegionEntry tr in _countryRegionMap)
            {
                // A row with an empty device country can be matched only by an empty argument,
                // never by a real device name.
                if (string.Compare(tr.DeviceCountry, deviceCountry, true) == 0)
                {
                    entry = tr;
                    break;
                }
            }

            return entry;
        }

        /// <summary>
        /// Looks the argument up as a device country first and only then as an ISO code, and
        /// returns that row's display text or null. For example, "unitedStates" matches by device
        /// country and gives "USA", while "US" finds no device row, falls back to ISO and also
        /// gives "USA". "GB" gives the full United Kingdom text but "UK" gives "UK", because they
        /// are separate rows. An empty argument stops at the device step and gives "Africa".
        /// </summary>
        public static string GetDisplayStrFromIsoOrDeviceCountry(string country)
        {
            string retStr = null;
            CountryRegionEntry entry = null;
            // No non-empty device name in the table is two characters long, so trying device names
            // first never shadows an ISO code.
            entry = GetEntryFromDeviceCountry(country);
            if (entry == null)
            {
                // This runs only when no device country matched, which covers every two-letter
                // code and "??".
                entry = GetEntryFromIsoCountry(country);
            }

            if (entry != null)
            {
                // The display text is returned as stored, including the trailing space in the
                // Bolivia and Congo rows.
                retStr = entry.DisplayString;
            }

            return retStr;
        }

        /// <summary>
        /// Uses the same device-then-ISO order as GetDisplayStrFromIsoOrDeviceCountry but returns
        /// the resource string ID. For example, "CH" or "switzerland" gives "Switzerland", and "AE"
        /// or "unitedArabEmirates" gives "UAE". It returns null when neither lookup matches.
        /// </summary>
        public static string GetStringIDFromIsoOrDeviceCountry(string country)
        {
            string retStr = null;
            CountryRegionEntry entry = null;
            entry = GetEntryFromDeviceCountry(country);
            if (entry == null)
            {
                entry = GetEntryFromIsoCountry(country);
            }

            if (entry != null)
            {
                // The ID is returned as stored, so the DemocraticRepublicCongo ID keeps its
                // trailing space.
                retStr = entry.ResourceStringID;
            }

            return retStr;
        }

        /// <summary>
        /// Finds the first row whose display text equals the argument when case is ignored, but
        /// spaces are still compared. So "south africa" matches, while "Plurinational State of
        /// Bolivia" without its trailing space does not. Returns null when nothing matches.
        /// </summary>
        public static CountryRegionEntry GetEntryFromDisplayString(string displayString)
        {
            CountryRegionEntry entry = null;
            foreach (CountryRegionEntry tr in _countryRegionMap)
            {
                if (string.Compare(tr.DisplayString, displayString, true) == 0)
                {
                    entry = tr;
                    break;
                }
            }

            return entry;
        }

        /// <summary>
        /// Scans by resource string ID. For example, "SwitzerlandItalian" or "switzerlanditalian"
        /// gives the Italian Switzerland row. It returns null when no ID matches, including for a
        /// null argument.
        /// </summary>
        public static CountryRegionEntry GetEntryFromResourceString(string resourceString)
        {
            CountryRegionEntry entry = null;
            foreach (CountryRegionEntry tr in _countryRegionMap)
            {
                if (string.Compare(tr.ResourceStringID, resourceString, true) == 0)
                {
                    entry = tr;
                    break;
                }
            }

            return entry;
        }

        /// <summary>
        /// Maps display text back to its ISO code, returning String.Empty rather than null for
        /// unknown text, unlike the other string helpers. Region rows give "??", so "Europe" and
        /// "Switzerland, French" both return "??" and cannot be told apart by the code alone.
        /// "South Korea" returns "KR", the same code the Korea row holds.
        /// </summary>
        public static string GetIsoCountry(string displayString)
        {
            CountryRegionEntry entry = GetEntryFromDisplayString(displayString);

            if (entry != null)
            {
                return entry.IsoCountryCode;
            }
            return String.Empty;
        }

        /// <summary>
        /// This is true only when a row is found by display name, its ISO code is "??" and its
        /// device country is null or empty. An unknown display name gives false.
        /// </summary>
        public static bool IsRegion(string displayString)
        {
            CountryRegionEntry entry = GetEntryFromDisplayString(displayString);
            // The code test uses ==, which is case-sensitive, but "??" has no letters, so this
            // still agrees with the lookups. "Europe" gives true. "Switzerland, French" gives
            // false because its device country is set, and "Germany" gives false because its code
            // is "DE".
            return (entry != null) && entry.IsoCountryCode == "??" && string.IsNullOrEmpty(entry.DeviceCountry);
        }
    }
}
