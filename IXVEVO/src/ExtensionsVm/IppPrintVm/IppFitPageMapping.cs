/*
 * Pairs the fit-page keywords "crop" and "scale" with localized names and fills a UI collection
 * with both. IppFitPage only holds one keyword and its name. FitPageMapping builds the two
 * entries, and CreateCollection copies them.
 */
using IXVEVO.ExtensionsVm.IppPrintVm.Abstractions;
using HPResourceInstance.Abstractions;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace IXVEVO.ExtensionsVm.IppPrintVm
{
    public class IppFitPage : IIppFitPage
    {
        private string _ippIdentifier;


        private string _localizedName;

        public IppFitPage() { }

        public IppFitPage(
          String id,
          String name)

        {
            _localizedName = name;
            _ippIdentifier = id;
        }



        #region IIppFitPage implementation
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





    public class FitPageMapping
    {
        private IResourceInstance _resourceInstance;

        public readonly IppFitPage Crop;
        public readonly IppFitPage Scale;



        /// <summary>
        /// The list is typed with the concrete IppFitPage class. Its items can still go into an
        /// IIppFitPage collection because IppFitPage implements that interface.
        /// </summary>
        public readonly List<IppFitPage> FitPageMappingList;

        public FitPageMapping(IResourceInstance resourceInstance)
        {
            _resourceInstance = resourceInstance;

            Crop = new IppFitPage("crop", _resourceInstance.GetString("IppPrint_FitCrop"));
            Scale = new IppFitPage("scale", _resourceInstance.GetString("IppPrint_FitScale"));

            // Scale is listed before Crop, which sets the order in which the options are added to
            // the collection.
            FitPageMappingList = new List<IppFitPage>() { Scale, Crop };
        }

        public void CreateCollection(ObservableCollection<IIppFitPage> ippFitPageCollection)
        {

            // Both checks must pass. Entries are then appended to whatever the collection already
            // holds.
            if ((ippFitPageCollection != null) && (FitPageMappingList != null))
            {
                foreach (var item in FitPageMappingList)
                {
                    ippFitPageCollection.Add(item);
                }
            }
        }
    }

}
