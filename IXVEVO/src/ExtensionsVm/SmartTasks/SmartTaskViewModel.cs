using System.Threading.Tasks;
using IXVEVO.ExtensionViewModels.CommonUi;
using IXVEVO.SmartTasks;

namespace IXVEVO.ExtensionsVm.SmartTasks
{
    /// <summary>
    /// The smart task being run or edited; a save-to repository switched on for it is connected
    /// through the main view model.
    /// </summary>
    public class SmartTaskViewModel : BindableBase
    {
        private readonly SmartTasksMainViewModel _stMainVm;
        private SmartTask _smartTask;

        public SmartTaskViewModel(SmartTasksMainViewModel stMainVm) : base(PageId.SmartTasks, PageId.None)
        {
            _stMainVm = stMainVm;
        }

        public SmartTask SmartTask
        {
            get { return _smartTask; }
            set { SetProperty(ref _smartTask, value); }
        }

        public async void ConnectRepoDestination(string destination, bool connect)
        {
            if (connect)
            {
                await _stMainVm.ConnectRepositoryDestinationAsync(destination);
            }
        }
    }
}
