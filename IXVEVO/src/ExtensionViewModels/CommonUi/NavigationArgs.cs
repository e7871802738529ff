namespace IXVEVO.ExtensionViewModels.CommonUi
{
    /// <summary>
    /// What a navigation hands to the page it opens (see NavigationServiceBase.CreateNavigationArgs).
    /// </summary>
    public class NavigationArgs
    {
        public PageId PageKey { get; set; }

        public object Parameter { get; set; }

        public INavigationService Navigation { get; set; }

        public IResolver Resolver { get; set; }

        public IViewModel ViewModel { get; set; }
    }
}
