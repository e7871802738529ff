/*
 * Per-cell state shared with the controller; TriggerState names the cell action, such as
 * "DeleteClicked".
 */
namespace ActivityCenter
{
    public class ActivitiesCollectionViewItemViewModel
    {
        #region Constructors

        /// <summary>
        /// Constructor
        /// </summary>
        public ActivitiesCollectionViewItemViewModel()
        {
        }
        #endregion
        public string TriggerState { get; set; }
    }
}
