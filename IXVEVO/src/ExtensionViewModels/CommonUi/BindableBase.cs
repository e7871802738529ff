using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace IXVEVO.ExtensionViewModels.CommonUi
{
    /// <summary>
    /// Base of the view models: raises PropertyChanged by name or by a property expression. A page
    /// view model names its page and, in master/detail layouts, the master page it belongs to.
    /// </summary>
    public abstract class BindableBase : INotifyPropertyChanged, IViewModel
    {
        private ObservableCollection<MasterItemHeader> _masterGroupsList;
        private MasterItemRec _selectedDetail;
        private bool _showMasterOnly;
        private bool _showMasterAndDetail;

        public event PropertyChangedEventHandler PropertyChanged;

        protected BindableBase()
        {
        }

        protected BindableBase(PageId thisPageId, PageId masterPageId = PageId.None)
        {
            ThisPageId = thisPageId;
            MasterPageId = masterPageId;
        }

        #region IViewModel
        public PageId ThisPageId { get; }

        public PageId MasterPageId { get; }

        /// <summary>
        /// Set by the navigation service that holds this view model.
        /// </summary>
        public INavigationService Navigation { get; set; }

        public bool HasMasterPage => MasterPageId != PageId.None;

        public IViewModel MasterPageVm => HasMasterPage ? Navigation?.GetViewModel(MasterPageId) : null;

        /// <summary>
        /// A master page is one that holds a master list.
        /// </summary>
        public bool IsMasterPage => MasterGroupsList != null;

        public ObservableCollection<MasterItemHeader> MasterGroupsList
        {
            get { return _masterGroupsList; }
            set { SetProperty(ref _masterGroupsList, value); }
        }

        public MasterItemRec SelectedDetail
        {
            get { return _selectedDetail; }
            set { SetProperty(ref _selectedDetail, value); }
        }

        public bool ShowMasterOnly
        {
            get { return _showMasterOnly; }
            set { SetProperty(ref _showMasterOnly, value); }
        }

        public bool ShowMasterAndDetail
        {
            get { return _showMasterAndDetail; }
            set { SetProperty(ref _showMasterAndDetail, value); }
        }

        public bool IsPageTypeWizard { get; set; }

        /// <summary>
        /// The printer sign-in prompts that the program registered.
        /// </summary>
        public DeviceAuthenticationVm DeviceAuthentication => DeviceAuthenticationRegister.Instance;

        /// <summary>
        /// A master page answers true when its list must be built again.
        /// </summary>
        public virtual bool NeedsUpdateMasterDetail => false;

        public virtual Task InitMasterDetail(object optionalObject = null)
        {
            return Task.CompletedTask;
        }

        /// <summary>
        /// Selects the master list item of the given page; no item is selected when none opens it.
        /// </summary>
        public virtual void UpdateMasterSelection(PageId pageId)
        {
            SelectedDetail = MasterGroupsList?.Where(g => g.ChildItems != null).SelectMany(g => g.ChildItems).FirstOrDefault(item => item.PageId == pageId);
        }
        #endregion

        /// <summary>
        /// Returns false and raises nothing when the value is equal under default equality.
        /// </summary>
        protected bool SetProperty<T>(ref T storage, T value, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(storage, value))
            {
                return false;
            }
            storage = value;
            OnPropertyChanged(propertyName);
            return true;
        }

        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Raises PropertyChanged for the property that the expression names, e.g. () => Title.
        /// </summary>
        public void RaisePropertyChanged<T>(Expression<Func<T>> property)
        {
            var member = property.Body as MemberExpression;
            OnPropertyChanged(member?.Member.Name);
        }
    }
}
