/*
 * Turns AppKit text-field delegate callbacks into three actions given by the owner: starting an
 * edit calls the focus action, ending one calls the blur action, and each text change calls the
 * change action. Both editing hooks return true, so no edit is ever refused.
 */
using AppKit;
using Foundation;
using System;

namespace Gotham_Mac.DeviceAuthentication
{
    internal class PasswordFieldDelegate : NSTextFieldDelegate
    {
        private readonly Action _onFocus;
        private readonly Action _onBlur;
        private readonly Action _onChange;

        public PasswordFieldDelegate(Action onFocus, Action onBlur, Action onChange)
        {
            _onFocus = onFocus;
            _onBlur = onBlur;
            _onChange = onChange;
        }

        public override bool TextShouldBeginEditing(NSControl control, NSText fieldEditor)
        {
            _onFocus?.Invoke();
            return true;
        }

        public override bool TextShouldEndEditing(NSControl control, NSText fieldEditor)
        {
            _onBlur?.Invoke();
            return true;
        }

        public override void Changed(NSNotification notification)
        {
            _onChange?.Invoke();
        }
    }
}
