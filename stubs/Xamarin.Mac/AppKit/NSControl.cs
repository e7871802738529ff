// Stands in for Xamarin.Mac (AppKit): controls keep their values (a text field its string, a
// button its state) and send their action to the target when performed.
using System;
using System.Collections.Generic;
using System.Linq;
using CoreGraphics;
using Foundation;
using ObjCRuntime;

namespace AppKit
{
	public class NSControl : NSView
	{
		NSCell cell;
		NSObject value;
		public static readonly NSString TextDidBeginEditingNotification = new NSString ("NSControlTextDidBeginEditingNotification");
		public static readonly NSString TextDidEndEditingNotification = new NSString ("NSControlTextDidEndEditingNotification");
		public static readonly NSString TextDidChangeNotification = new NSString ("NSControlTextDidChangeNotification");

		public NSControl () { }
		public NSControl (IntPtr handle) : base (handle) { }
		public NSControl (NSCoder coder) : base (coder) { }
		protected NSControl (NSObjectFlag t) : base (t) { }
		public NSControl (CGRect frameRect) : base (frameRect) { }

		public virtual NSCell Cell {
			get => cell ??= CreateDefaultCell ();
			set => cell = value;
		}

		internal virtual NSCell CreateDefaultCell () => new NSActionCell ();

		public virtual NSObject Target { get; set; }
		public virtual Selector Action { get; set; }
		public event EventHandler Activated;

		/// <summary>Sends the control's action, as a click or Return would: the Activated event,
		/// then the action method exported under Action on Target.</summary>
		public virtual bool SendAction (Selector theAction, NSObject theTarget)
		{
			Activated?.Invoke (this, EventArgs.Empty);
			// Always returns true in this stub. A null target is not looked up the responder chain
			// as AppKit does.
			if (theAction != null && theTarget != null)
				theTarget.PerformSelector (theAction, this);
			return true;
		}

		public virtual void PerformClick (NSObject sender) => SendAction (Action, Target);

		public virtual bool Enabled { get; set; } = true;
		public virtual bool Highlighted { get; set; }
		public virtual bool Editable { get; set; }
		public virtual bool Selectable { get; set; }
		public virtual bool Continuous { get; set; }
		public virtual NSFont Font { get; set; } = NSFont.SystemFontOfSize (NSFont.SystemFontSize);
		public virtual NSTextAlignment Alignment { get; set; }
		public virtual NSLineBreakMode LineBreakMode { get; set; }
		public virtual NSControlSize ControlSize { get; set; }
		public virtual NSFormatter Formatter { get; set; }
		public virtual bool UsesSingleLineMode { get; set; }
		public virtual bool RefusesFirstResponder { get; set; }

		public virtual NSObject ObjectValue {
			get => value;
			set => this.value = value;
		}

		public virtual string StringValue {
			get => value?.ToString () ?? string.Empty;
			set => this.value = value == null ? null : new NSString (value);
		}

		public virtual NSAttributedString AttributedStringValue {
			get => value as NSAttributedString ?? new NSAttributedString (StringValue);
			set => this.value = value;
		}

		public virtual int IntValue {
			get => int.TryParse (StringValue, out var i) ? i : (int) DoubleValue;
			set => this.value = new NSNumber (value);
		}

		public virtual nint IntegerValue {
			get => IntValue;
			set => this.value = new NSNumber (value);
		}

		public virtual double DoubleValue {
			get => value is NSNumber n ? n.DoubleValue : double.TryParse (StringValue, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var d) ? d : 0;
			set => this.value = new NSNumber (value);
		}

		public virtual float FloatValue {
			get => (float) DoubleValue;
			set => this.value = new NSNumber (value);
		}

		public virtual void SizeToFit () { }

		public virtual void CalcSize () { }

		public virtual CGSize SizeThatFits (CGSize size) => Frame.Size;

		public virtual void ValidateEditing () { }

		public virtual bool AbortEditing () => true;

		public virtual NSText CurrentEditor => null;
	}

	public class NSFormatter : NSObject
	{
	}

	public enum NSControlSize : ulong
	{
		Regular,
		Small,
		Mini,
		Large,
	}
}
