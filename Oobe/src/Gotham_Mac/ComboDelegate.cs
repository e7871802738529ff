/*
 * Turns an NSComboBox selection change into a call to the handler given at construction, passing
 * the newly selected index as an int; a null handler is skipped.
 */
using System;
using AppKit;
using Foundation;

namespace Gotham_Mac
{
    public class ComboDelegate : NSComboBoxDelegate
    {
        Action<int> _indexChangedHandler;

        public ComboDelegate(Action<int> indexChangedHandler)
        {
            _indexChangedHandler = indexChangedHandler;
        }

        public override void SelectionChanged(NSNotification notification)
        {
            var c = notification.Object as NSComboBox;
            var idx = c.SelectedIndex;
            _indexChangedHandler?.Invoke((int)idx);
        }
    }
}
