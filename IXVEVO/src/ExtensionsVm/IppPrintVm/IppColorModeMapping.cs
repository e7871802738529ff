/*
 * Pairs the IPP color keywords "auto", "color" and "monochrome" with localized names and fills a
 * UI collection with all three. IppColorMode only holds one keyword and its name. ColorModeMapping
 * builds the entries once, and CreateCollection copies them, unfiltered, in the order auto, color,
 * monochrome.
 */
using IXVEVO.ExtensionsVm.IppPrintVm.Abstractions;
using HPResourceInstance.Abstractions;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace IXVEVO.ExtensionsVm.IppPrintVm
{
    public class IppColorMode : IIppColorMode
    {
        private string _ippIdentifier;


        private string _localizedName;

        public IppColorMode() { }

        public IppColorMode(
          String id,
          String name)

        {
            _localizedName = name;
            _ippIdentifier = id;
        }



        #region IIppColorMode implementation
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


    public class ColorModeMapping
    {
        private IResourceInstance _resourceInstance;

        public readonly IppColorMode Auto;
        public readonly IppColorMode Color;
        public readonly IppColorMode Mono;

        public readonly List<IIppColorMode> ColorModeMappingList;

        public ColorModeMapping(IResourceInstance resourceInstance)
        {
            _resourceInstance = resourceInstance;

            Auto = new IppColorMode("auto", _resourceInstance.GetString("IppColor_Auto"));
            Color = new IppColorMode("color", _resourceInstance.GetString("IppColor_Color"));
            Mono = new IppColorMode("monochrome", _resourceInstance.GetString("IppColor_Monochrome"));

            ColorModeMappingList = new List<IIppColorMode>() { Auto, Color, Mono };

        }

        /// <summary>
        /// No supported-value list is taken, so every mode in ColorModeMappingList is offered.
        /// Entries are appended, and a null collection is ignored.
        /// </summary>
        public void CreateCollection(ObservableCollection<IIppColorMode> ippColorModeCollection)
        {

            if (ippColorModeCollection != null)
            {
                if (ColorModeMappingList != null)
                {
                    foreach (var item in ColorModeMappingList)
                    {
                        ippColorModeCollection.Add(item);
                    }
                }
            }

        }
    }
}
