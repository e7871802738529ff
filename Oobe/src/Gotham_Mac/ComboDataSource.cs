/*
 * Serves a list of strings to an NSComboBox. The combo box asks for the item count, the string at
 * an index, and the index of a typed value, and each answer is read straight from the list passed
 * in.
 */
using System.Collections.Generic;
using AppKit;
using Foundation;

namespace Gotham_Mac
{
    public class ComboDataSource : NSComboBoxDataSource
    {
        private List<string> _source;
        public ComboDataSource(List<string> source)
        {
            _source = source;
        }
        public override nint IndexOfItem(NSComboBox comboBox, string value)
        {
            // FindIndex compares with string Equals, so matching is exact and case-sensitive, and
            // it returns -1 when no entry matches.
            return _source.FindIndex(i => i.Equals(value));
        }
        public override nint ItemCount(NSComboBox comboBox)
        {
            return _source.Count;
        }
        public override NSObject ObjectValueForItem(NSComboBox comboBox, nint index)
        {
            var castIndex = (int)index;
            if (castIndex >= 0 && castIndex < _source.Count)
            {
                return NSObject.FromObject(new NSString(_source[castIndex]));
            }
            return null;
        }
    }
}
