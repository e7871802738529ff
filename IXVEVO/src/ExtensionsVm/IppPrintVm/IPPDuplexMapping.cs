/*
 * Pairs each IPP duplex keyword ("one-sided", "two-sided-long-edge", "two-sided-short-edge") with
 * a display name read from the resource instance, and fills a UI collection with the ones the
 * printer supports. IppDuplexPrinting only holds a keyword and its name. DuplexPrintingMapping
 * builds the three entries once in its constructor and keeps them in DuplexPrintingMappingList.
 * CreateCollection narrows that list to the supported keywords and writes the result back to the
 * field, so it changes shared state. A later call therefore filters only what survived the earlier
 * call.
 */
using IXVEVO.Jarvis.Logger;
using IXVEVO.ExtensionsVm.IppPrintVm.Abstractions;
using HPResourceInstance.Abstractions;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace IXVEVO.ExtensionsVm.IppPrintVm
{
    public class IppDuplexPrinting : IIppDuplexPrinting
    {
        private string _ippIdentifier;


        private string _localizedName;

        public IppDuplexPrinting() { }

        public IppDuplexPrinting(
          String id,
          String name)

        {
            _localizedName = name;
            _ippIdentifier = id;
        }



        #region IIppDuplexPrinting implementation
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




    public class DuplexPrintingMapping
    {
        private IResourceInstance _resourceInstance;

        public readonly IppDuplexPrinting OneSided;
        public readonly IppDuplexPrinting TwoSided_Long;
        public readonly IppDuplexPrinting TwoSided_Short;

        /// <summary>
        /// Not readonly because CreateCollection overwrites it with the filtered result.
        /// </summary>
        public List<IIppDuplexPrinting> DuplexPrintingMappingList;

        public DuplexPrintingMapping(IResourceInstance resourceInstance)
        {
            _resourceInstance = resourceInstance;

            OneSided = new IppDuplexPrinting("one-sided", _resourceInstance.GetString("Ipp_Duplex_None"));
            TwoSided_Long = new IppDuplexPrinting("two-sided-long-edge", _resourceInstance.GetString("Ipp_Duplex_TwoSided_Long"));
            TwoSided_Short = new IppDuplexPrinting("two-sided-short-edge", _resourceInstance.GetString("Ipp_Duplex_TwoSided_Short"));

            DuplexPrintingMappingList = new List<IIppDuplexPrinting>() { OneSided, TwoSided_Long, TwoSided_Short };
        }


        /// <summary>
        /// Matching uses exact, case-sensitive string equality between a plex and IppIdentifier.
        /// The output keeps the mapping order, not the supportedPlexes order: for example,
        /// ["two-sided-short-edge", "one-sided"] yields OneSided, then TwoSided_Short. A plex
        /// listed twice adds its entry twice.
        /// </summary>
        public void CreateCollection(ObservableCollection<IIppDuplexPrinting> ippDuplexPrintingCollection, List<String> supportedPlexes = null)
        {
            List<IIppDuplexPrinting> TempList = new List<IIppDuplexPrinting>();

            foreach (var item in DuplexPrintingMappingList)
            {
                // With null supportedPlexes nothing matches, so the list ends up holding OneSided
                // alone.
                if (supportedPlexes != null)
                {
                    foreach (var plex in supportedPlexes)
                    {
                        if (plex == item.IppIdentifier)
                        {
                            TempList.Add(item);
                        }
                    }
                }
            }

            DuplexPrintingMappingList = TempList;

            // if empty fall back to OneSided
            if (DuplexPrintingMappingList.Count == 0)
            {
                DuplexPrintingMappingList.Add(OneSided);
            }

            if (DuplexPrintingMappingList != null)
            {
                foreach (var item in DuplexPrintingMappingList)
                {
                    // Items are appended, and the target collection is not cleared first.
                    ippDuplexPrintingCollection.Add(item);
                }
            }
        }
    }

}
