namespace IXVEVO.ExtensionViewModels.CommonUi
{
    /// <summary>
    /// One entry of the title bar's bell icon list (IShellTitleBar.SetIconDropdownList).
    /// </summary>
    public class BellIconDropdownListItem
    {
    }
}
