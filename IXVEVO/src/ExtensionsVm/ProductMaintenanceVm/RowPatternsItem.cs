/*
 * Holds one row of pattern choices: the offered PatternIdentifier list, the row's PatternId, the
 * user's selection and a label. The constructor creates the list and both identifiers so they
 * start non-null, while RowLabel starts null.
 */
using IXVEVO.Jarvis.DeviceSvcs.Definitions;
using System.Collections.ObjectModel;

namespace IXVEVO.ExtensionsVm.ProductMaintenanceVm
{
    public class RowPatternsItem
    {
        public RowPatternsItem()
        {
            ChoicesList = new ObservableCollection<PatternIdentifier>();
            PatternId = new PatternIdentifier();
            UserSelection = new PatternIdentifier();
        }

        public ObservableCollection<PatternIdentifier> ChoicesList { get; set; }
        public PatternIdentifier PatternId { get; set; }
        public PatternIdentifier UserSelection { get; set; }
        public string RowLabel { get; set; }
    };
}
