/*
 * Builds a CollectionViewDataSource over one section of four strings, with a mutable set of
 * selected index paths, and checks DeleteSelected. Deleting items 1 and 3 leaves "a" and "c",
 * empties the selection, and moves "c" to index 1; a second call with nothing selected returns
 * false. When an earlier item is deleted first, the selection follows its item to the item's new
 * index.
 */
using System.Collections.Generic;
using BelleLix;
using Foundation;
using Xunit;

namespace Tests.XamarinMac
{
    public class BelleLixTests
    {
        public class Section
        {
            /// <summary>
            /// The data source reads the items through the s =&gt; s.Items selector passed to it.
            /// </summary>
            public List<string> Items = new List<string>();
        }

        public class ItemVm
        {
        }

        [Fact]
        public void DeleteSelected_RemovesTheSelectedItemsAndTheirSelections()
        {
            var section = new Section { Items = { "a", "b", "c", "d" } };
            var selections = new NSMutableSet<NSIndexPath>();
            // Section 0, items 1 and 3: "b" and "d".
            selections.Add(NSIndexPath.Create(0, 1));
            selections.Add(NSIndexPath.Create(0, 3));
            var dataSource = new CollectionViewDataSource<Section, string, ItemVm>(
                new List<Section> { section }, selections, "Item", s => s.Items, null);

            Assert.True(dataSource.DeleteSelected());

            Assert.Equal(new[] { "a", "c" }, section.Items);
            Assert.Equal(0, (int)selections.Count);
            Assert.Equal("c", dataSource.GetDataItem(NSIndexPath.Create(0, 1)));
            Assert.False(dataSource.DeleteSelected());
        }

        [Fact]
        public void DeleteSelected_AfterAnEarlierItemWasDeleted_RemovesTheSelectedItem()
        {
            var section = new Section { Items = { "a", "b", "c", "d" } };
            var selections = new NSMutableSet<NSIndexPath>();
            // Index 2 holds "c".
            selections.Add(NSIndexPath.Create(0, 2));
            var dataSource = new CollectionViewDataSource<Section, string, ItemVm>(
                new List<Section> { section }, selections, "Item", s => s.Items, null);

            // Removing "a" moves "c" to index 1; the result shows that DeleteSelected still
            // removes "c", not "d", which now sits at index 2.
            dataSource.DeleteDataItem("a");
            Assert.True(dataSource.DeleteSelected());

            Assert.Equal(new[] { "b", "d" }, section.Items);
        }
    }
}
