/*
 * Pairs IPP media-type keywords with localized display names and builds UI collections from them.
 * SupportedMediaTypes creates its entries in the constructor and keeps them in
 * SupportedMediaTypesList in the order stationery, photographic-glossy, auto. ToStringList maps
 * that list back to its keywords. CreateCollection copies entries into an observable collection:
 * all of them, or only those named in a keyword list. IppMediaType only holds a keyword and its
 * name.
 */
using IXVEVO.ExtensionsVm.IppPrintVm.Abstractions;
using HPResourceInstance.Abstractions;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace IXVEVO.ExtensionsVm.IppPrintVm
{
    public class IppMediaType : IIppMediaType
    {
        private string _ippIdentifier;


        private string _localizedName;

        public IppMediaType() { }

        public IppMediaType(
          String id,
          String name)

        {
            _localizedName = name;
            _ippIdentifier = id;
        }



        #region IIppMediaType implementation
        public string LocalizedName
        {
            get
            {
                return _localizedName;
            }
            set
            {
                _localizedName = value;
            }
        }



        public string IppIdentifier
        {
            get
            {
                return _ippIdentifier;
            }
            set
            {
                _ippIdentifier = value;
            }
        }




        #endregion
    }



    public class SupportedMediaTypes
    {
        private IResourceInstance _resourceInstance;

        public readonly IppMediaType PhotoGlossy;
        public readonly IppMediaType HpPremiumInkjet;
        public readonly IppMediaType HpBrochureGlossy;
        public readonly IppMediaType HpBrochureMatte;
        public readonly IppMediaType HpEverdayGlossy;
        public readonly IppMediaType HpAdvancedPhoto;
        public readonly IppMediaType HpEverydayMatte;
        public readonly IppMediaType HpPremiumPhoto;
        public readonly IppMediaType Transparency;
        public readonly IppMediaType Stationery;
        public readonly IppMediaType Auto;

        public readonly List<IIppMediaType> SupportedMediaTypesList;

        /// <summary>
        /// string List from media type collection
        /// 
        /// Returns "IppIdentifiers" from mediacollection!
        /// 
        /// </summary>
        /// <returns></returns>
        public List<String> ToStringList()
        {
            // The order matches SupportedMediaTypesList, giving "stationery",
            // "photographic-glossy", "auto".
            return (SupportedMediaTypesList.Select((IIppMediaType element) => { return element.IppIdentifier; })).ToList<String>();
        }


        /// <summary>
        /// Provides requested DataCollection
        /// </summary>
        /// <param name="ippTypesList"></param>
        /// <param name="typeList"></param>
        public void CreateCollection(ObservableCollection<IIppMediaType> ippTypesList, List<String> typeList)
        {

            // A null target does nothing. Entries are appended and the target is never cleared, so
            // repeated calls with the same collection add duplicates.
            if (ippTypesList != null)
            {
                // With a keyword list, the output follows that list's order and each keyword must
                // match exactly. Unknown keywords and null entries add nothing, and a repeated
                // keyword adds its entry again. For example, ["auto", "glossy", "stationery"]
                // gives Auto, then Stationery.
                if (typeList != null)
                {
                    foreach (var item in typeList)
                    {
                        if (item != null)
                        {
                            if (SupportedMediaTypesList != null)
                            {
                                foreach (var element in SupportedMediaTypesList.Where(typeItem => typeItem.IppIdentifier == item))
                                {
                                    ippTypesList.Add(element);
                                }
                            }
                        }
                    }
                }
                else
                {
                    // A null keyword list means no filtering: every entry in
                    // SupportedMediaTypesList is added, in list order.
                    if (SupportedMediaTypesList != null)
                    {
                        foreach (var item in SupportedMediaTypesList)
                        {
                            ippTypesList.Add(item);
                        }
                    }
                }
            }

        }



        /// <summary>
        /// Each display name is looked up once here and stored as a string, so the entries keep the
        /// names that were read at construction.
        /// </summary>
        public SupportedMediaTypes(IResourceInstance resourceInstance)

        {
            _resourceInstance = resourceInstance;

            PhotoGlossy = new IppMediaType("photographic-glossy", _resourceInstance.GetString("IppMediaType_PhotographicGlossy"));
            Stationery = new IppMediaType("stationery", _resourceInstance.GetString("IppMediaType_Stationery"));
            Auto = new IppMediaType("auto", _resourceInstance.GetString("IppMediaSize_Auto"));

            SupportedMediaTypesList = new List<IIppMediaType>() { Stationery, PhotoGlossy, Auto };

        }

    }
}
