/*
 * Pairs the OrientationSupported values Portrait and LandScape with localized names and fills UI
 * collections with them. IppOrientation only holds one value and its name. SupportedOrientation
 * filters its two entries against a caller-supplied list of supported values, while
 * OrientationMapping adds both without filtering. Each class constructs its own IppOrientation
 * instances from the same resource keys. Entries from the two classes therefore have the same
 * content but are different objects.
 */
using IXVEVO.ExtensionsVm.IppPrintVm.Abstractions;
using HPResourceInstance.Abstractions;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace IXVEVO.ExtensionsVm.IppPrintVm
{
    public class IppOrientation : IIppOrientation
    {
        private OrientationSupported _ippIdentifier;


        private string _localizedName;

        public IppOrientation() { }

        public IppOrientation(OrientationSupported id, String name)

        {
            _localizedName = name;
            _ippIdentifier = id;
        }



        #region IIppOrientation implementation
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



        public OrientationSupported IppIdentifier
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


    public class SupportedOrientation
    {
        private IResourceInstance _resourceInstance;

        public readonly IppOrientation Portrait;
        public readonly IppOrientation Landscape;

        public readonly List<IIppOrientation> SupportedOrientationList;

        /// <summary>
        /// Adds entries in sourceList order. A value with no matching entry adds nothing, and a
        /// value listed twice adds its entry twice. For example, [LandScape, Portrait] puts
        /// Landscape first. If either argument is null, nothing is added.
        /// </summary>
        public void CreateCollection(ObservableCollection<IIppOrientation> ippOrientations, List<OrientationSupported> sourceList)
        {

            if (ippOrientations != null && sourceList != null)
            {
                foreach (OrientationSupported item in sourceList)
                {
                    if (SupportedOrientationList != null)
                    {
                        foreach (var element in SupportedOrientationList.Where(ippOrientation => ippOrientation.IppIdentifier == item))
                        {
                            ippOrientations.Add(element);

                        }
                    }
                }
            }
        }


        public SupportedOrientation(IResourceInstance resourceInstance)

        {
            _resourceInstance = resourceInstance;

            Portrait = new IppOrientation(OrientationSupported.Portrait, _resourceInstance.GetString("IppPrint_Orientation_Portrait"));
            Landscape = new IppOrientation(OrientationSupported.LandScape, _resourceInstance.GetString("IppPrint_Orientation_Landscape"));

            // Each enum value appears here once, so every item in sourceList matches at most one
            // entry.
            SupportedOrientationList = new List<IIppOrientation>() { Portrait, Landscape };

        }

    }


    public class OrientationMapping
    {
        private IResourceInstance _resourceInstance;

        public readonly IppOrientation Portrait;
        public readonly IppOrientation Landscape;

        public readonly List<IIppOrientation> OrientationMappingList;

        public OrientationMapping(IResourceInstance resourceInstance)
        {
            _resourceInstance = resourceInstance;

            Portrait = new IppOrientation(OrientationSupported.Portrait, _resourceInstance.GetString("IppPrint_Orientation_Portrait"));
            Landscape = new IppOrientation(OrientationSupported.LandScape, _resourceInstance.GetString("IppPrint_Orientation_Landscape"));

            OrientationMappingList = new List<IIppOrientation>() { Portrait, Landscape };
        }

        /// <summary>
        /// Adds Portrait, then Landscape, appending to whatever the collection already holds. A
        /// null collection is ignored.
        /// </summary>
        public void CreateCollection(ObservableCollection<IIppOrientation> ippOrientationCollection)
        {
            if (ippOrientationCollection != null)
            {
                if (OrientationMappingList != null)
                {
                    foreach (var item in OrientationMappingList)
                    {
                        ippOrientationCollection.Add(item);
                    }
                }
            }
        }
    }
}
