namespace IXVEVO.ValueProp
{
    /// <summary>
    /// Model that stores information about whether the value prop is to be shown or not.
    /// </summary>
    public class InstantInkValuePropResponse
    {
        public bool ShowModal;

        public string URL;

        /// <summary>
        /// URL is stored as given, with no check.
        /// </summary>
        public InstantInkValuePropResponse(bool showModal, string url)
        {
            ShowModal = showModal;
            URL = url;
        }
    }
}
