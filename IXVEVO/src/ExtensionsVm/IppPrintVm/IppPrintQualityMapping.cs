/*
 * Pairs the PrintQualitySupported values Draft, Normal and High with localized names and fills a
 * UI collection with them. IppPrintQuality only holds one value and its name, and exposes the
 * value as PrintQualityEnum rather than IppIdentifier. PrintQualityMapping creates the three
 * entries once, and CreateCollection copies all of them.
 */
using IXVEVO.ExtensionsVm.IppPrintVm.Abstractions;
using HPResourceInstance.Abstractions;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace IXVEVO.ExtensionsVm.IppPrintVm
{
    public class IppPrintQuality : IIppPrintQuality
    {
        private PrintQualitySupported _printQuality;
        private string _localizedName;

        public IppPrintQuality() { }

        public IppPrintQuality(PrintQualitySupported printQuality, string name)

        {
            _localizedName = name;
            _printQuality = printQuality;
        }

        #region IIppPrintQuality implementation

        public PrintQualitySupported PrintQualityEnum
        {
            get
            {
                return _printQuality;
            }

            set
            {
                _printQuality = value;
            }
        }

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

        #endregion




    }


    public class PrintQualityMapping
    {
        private IResourceInstance _resourceInstance;

        public readonly IppPrintQuality Draft;
        public readonly IppPrintQuality Normal;
        public readonly IppPrintQuality High;


        public readonly List<IIppPrintQuality> PrintQualityMappingList;

        public PrintQualityMapping(IResourceInstance resourceInstance)
        {
            _resourceInstance = resourceInstance;


            Draft = new IppPrintQuality(PrintQualitySupported.Draft, _resourceInstance.GetString("IppPrint_Pq_Draft"));
            Normal = new IppPrintQuality(PrintQualitySupported.Normal, _resourceInstance.GetString("IppPrint_Pq_Normal"));
            // The High value is displayed with the string stored under the "IppPrint_Pq_Best" key.
            High = new IppPrintQuality(PrintQualitySupported.High, _resourceInstance.GetString("IppPrint_Pq_Best"));

            // The order is Normal, High, Draft, so Normal is the first option added to the
            // collection.
            PrintQualityMappingList = new List<IIppPrintQuality> { Normal, High, Draft };
        }

        /// <summary>
        /// Provides requested DataCollection
        /// </summary>
        /// <param name="ippPrintQualityCollection"></param>
        public void CreateCollection(ObservableCollection<IIppPrintQuality> ippPrintQualityCollection)
        {

            // A null collection is ignored. Entries are appended, so calling this twice on the
            // same collection repeats them.
            if (ippPrintQualityCollection != null)
            {
                if (PrintQualityMappingList != null)
                {
                    foreach (var item in PrintQualityMappingList)
                    {
                        ippPrintQualityCollection.Add(item);
                    }
                }
            }

        }



    }
}
