/*
 * Pairs the borderless setting, stored as a bool identifier, with localized On and Off names, and
 * fills a UI collection with both. IppBorderLessMode only holds one bool and its name.
 * BorderLessModeMapping creates the two entries in its constructor, and CreateCollection copies
 * them out.
 */
using IXVEVO.ExtensionsVm.IppPrintVm.Abstractions;
using HPResourceInstance.Abstractions;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace IXVEVO.ExtensionsVm.IppPrintVm
{
    public class IppBorderLessMode : IIppBorderLessMode
    {
        private bool _ippIdentifier;


        private String _localizedName;

        public IppBorderLessMode() { }

        public IppBorderLessMode(
          Boolean id,
          String name)

        {
            _localizedName = name;
            _ippIdentifier = id;
        }



        #region IIppBorderLessMode implementation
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



        public bool IppIdentifier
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


    public class BorderLessModeMapping
    {
        private IResourceInstance _resourceInstance;

        public readonly IppBorderLessMode BorderLessOn;
        public readonly IppBorderLessMode BorderLessOff;

        public readonly List<IIppBorderLessMode> BorderLessModeMappingList;

        public BorderLessModeMapping(IResourceInstance resourceInstance)
        {
            _resourceInstance = resourceInstance;

            BorderLessOn = new IppBorderLessMode(true, _resourceInstance.GetString("IppPrint_BorderLess_On"));
            BorderLessOff = new IppBorderLessMode(false, _resourceInstance.GetString("IppPrint_BorderLess_Off"));

            // Off comes first, so the collection lists Off before On.
            BorderLessModeMappingList = new List<IIppBorderLessMode>() { BorderLessOff, BorderLessOn };

        }

        /// <summary>
        /// Appends both entries without filtering or clearing. A null collection is ignored, and a
        /// second call with the same collection adds the entries again.
        /// </summary>
        public void CreateCollection(ObservableCollection<IIppBorderLessMode> ippBorderLessModeCollection)
        {

            if (ippBorderLessModeCollection != null)
            {
                if (BorderLessModeMappingList != null)
                {
                    foreach (var item in BorderLessModeMappingList)
                    {
                        ippBorderLessModeCollection.Add(item);
                    }
                }
            }
        }
    }
}
