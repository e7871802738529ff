using System.Collections.Generic;

namespace IXVEVO.ExtensionViewModels.CommonUi
{
    /// <summary>
    /// A titled group of master list items.
    /// </summary>
    public class MasterItemHeader
    {
        public MasterItemHeader(string title, List<MasterItemRec> childItems)
        {
            Title = title;
            ChildItems = childItems;
        }

        public string Title { get; }

        public List<MasterItemRec> ChildItems { get; }
    }
}
