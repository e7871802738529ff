using IXVEVO.ExtensionViewModels.CommonUi;

namespace IXVEVO.ExtensionsVm.SoftFax
{
    /// <summary>
    /// View model of the soft fax page. The navigation service finds it by its page id.
    /// </summary>
    public class SoftFaxMainViewModel : BindableBase
    {
        public SoftFaxMainViewModel() : base(PageId.SoftFax, PageId.None)
        {
        }
    }
}
