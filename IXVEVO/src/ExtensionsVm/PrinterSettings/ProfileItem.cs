namespace IXVEVO.ExtensionsVm.PrinterSettings
{
    /// <summary>
    /// Plain label/value pair with no change notification, so edits after binding are not shown in
    /// the view.
    /// </summary>
    public class ProfileItem
    {
        /// <summary>
        /// Gets or sets the information label.
        /// </summary>
        /// <value>
        /// The information label.
        /// </value>
        public string InfoLabel { get; set; }

        /// <summary>
        /// Gets or sets the information value.
        /// </summary>
        /// <value>
        /// The information value.
        /// </value>
        public string InfoValue { get; set; }
    }
}
