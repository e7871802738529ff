using IXVEVO.ExtensionViewModels.CommonUi;

namespace IXVEVO.ExtensionsVm.SmartTasks
{
    /// <summary>
    /// View model of the Smart Tasks page. The navigation service finds it by its page id.
    /// </summary>
    public class SmartTasksMainViewModel : BindableBase
    {
        public SmartTasksMainViewModel() : base(PageId.SmartTasks, PageId.None)
        {
        }
    }
}
