/*
 * Pairs the page-range keywords "all", "current" and "range" with localized names and fills a UI
 * collection with them. IppRangePrinting only holds one keyword and its name. RangePrintingMapping
 * builds the three entries once, and CreateCollection copies them, unfiltered, in the order all,
 * current, range.
 */
using IXVEVO.ExtensionsVm.IppPrintVm.Abstractions;
using HPResourceInstance.Abstractions;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace IXVEVO.ExtensionsVm.IppPrintVm
{
    public class IppRangePrinting : IIppRangePrinting
    {
        private string _ippIdentifier;


        private string _localizedName;

        public IppRangePrinting() { }

        public IppRangePrinting(
          String id,
          String name)

        {
            _localizedName = name;
            _ippIdentifier = id;
        }



        #region IIppRangePrinting implementation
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




    public class RangePrintingMapping
    {
        private IResourceInstance _resourceInstance;

        public readonly IppRangePrinting All;
        public readonly IppRangePrinting Current;
        public readonly IppRangePrinting Range;

        /// <summary>
        /// Holds concrete IppRangePrinting objects, which go into the IIppRangePrinting collection
        /// through the interface they implement.
        /// </summary>
        public readonly List<IppRangePrinting> RangePrintingMappingList;

        public RangePrintingMapping(IResourceInstance resourceInstance)
        {
            _resourceInstance = resourceInstance;

            All = new IppRangePrinting("all", _resourceInstance.GetString("IppPrint_PrintRangeAll"));
            Current = new IppRangePrinting("current", _resourceInstance.GetString("IppPrint_PrintRangeCurrent"));
            Range = new IppRangePrinting("range", _resourceInstance.GetString("IppPrint_PrintRangeRange"));

            RangePrintingMappingList = new List<IppRangePrinting>() { All, Current, Range };

        }

        /// <summary>
        /// Appends to the given collection without clearing it, so a second call repeats every
        /// entry. Nothing is added if the collection is null.
        /// </summary>
        public void CreateCollection(ObservableCollection<IIppRangePrinting> ippRangePrintingCollection)
        {

            if ((ippRangePrintingCollection != null) && (RangePrintingMappingList != null))
            {
                foreach (var item in RangePrintingMappingList)
                {
                    ippRangePrintingCollection.Add(item);
                }
            }
        }
    }
}
