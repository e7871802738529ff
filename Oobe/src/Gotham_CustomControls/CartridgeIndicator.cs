/*
 * Draws a round ink-cartridge badge. The constructor sizes the view to a square of twice the
 * radius, then either fills its layer with one solid color and a centered letter, or, for
 * TriColor, swaps in shape layers that draw three colored pie slices or three small dots. The
 * radius sets the frame, the corner mask, the letter's font size and IntrinsicContentSize, so Auto
 * Layout sees the same square the drawing assumes.
 */
using System;
using AppKit;
using CoreAnimation;
using CoreGraphics;

namespace Gotham_CustomControls
{
	public class CartridgeIndicator: NSView
	{
		/// <summary>
		/// Used by the pie slices and IntrinsicContentSize; a radius of 10 gives a 20 by 20 view.
		/// </summary>
		float _radius;
		/// <summary>
		/// Set only by the solid-color cases; it stays null for TriColor and for unlisted values.
		/// </summary>
		NSColor _color;
		bool _triColorCircles;
		IndicatorColor _indicatorColor;

		public CartridgeIndicator (IndicatorColor color, string letter, float radius, bool tricolorCicles = false)
		{
			_radius = radius;
			_triColorCircles = tricolorCicles;
			_indicatorColor = color;
			Frame = new CGRect(0, 0, 2 * radius, 2 * radius);

			WantsLayer = true;

			// The circular mask is skipped only when TriColor is drawn as separate dots; every
			// other combination gets a corner radius equal to the radius, which turns the square
			// into a circle.
			if(!tricolorCicles || color!=IndicatorColor.TriColor)
			{
				Layer.CornerRadius = (nfloat) radius;
				Layer.MasksToBounds = true;
			}

			// The label is 10 points wider than the view, shifted 5 left so it stays centered, and
			// dropped 4.5 points to center the glyph vertically; its font size equals the radius.
			NSTextField indicatorLetter = new NSTextField (new CGRect ((double)(Frame.X - 5), ((double)Frame.Y) - 4.5, (double)(Frame.Width + 10), (double)Frame.Height));
			indicatorLetter.Editable = false;
			indicatorLetter.Selectable = false;
			indicatorLetter.Bordered = false;
			indicatorLetter.DrawsBackground = false;
			indicatorLetter.Alignment = AppKit.NSTextAlignment.Center;
			indicatorLetter.Font = NSFont.FromFontName (indicatorLetter.Font.FontName, radius);

			// Only the solid-color cases add the letter; TriColor draws no letter, and an unlisted
			// value leaves the view blank.
			switch (color) {
			case IndicatorColor.PhotoBlack:
				_color = SuppliesHelper.GetColorFromString ("#000000");
				Layer.BackgroundColor = _color.CGColor;
				indicatorLetter.TextColor = NSColor.White;
				indicatorLetter.StringValue = letter;
				AddSubview (indicatorLetter);
				break;
			case IndicatorColor.Cyan:
				_color = SuppliesHelper.GetColorFromString ("#0098CE");
				Layer.BackgroundColor = _color.CGColor;
				indicatorLetter.TextColor = NSColor.White;
				indicatorLetter.StringValue = letter;
				AddSubview (indicatorLetter);
				break;
			case IndicatorColor.Magenta:
				_color = SuppliesHelper.GetColorFromString ("#EA1D76");
				Layer.BackgroundColor = _color.CGColor;
				indicatorLetter.TextColor = NSColor.White;
				indicatorLetter.StringValue = letter;
				AddSubview (indicatorLetter);
				break;
			case IndicatorColor.Yellow:
				_color = SuppliesHelper.GetColorFromString ("#FFD100");
				Layer.BackgroundColor = _color.CGColor;
				indicatorLetter.TextColor = NSColor.Black;
				indicatorLetter.StringValue = letter;
				AddSubview (indicatorLetter);
				break;
			case IndicatorColor.TriColor:
				if (tricolorCicles) {
					CreateTricolorCircles ();
				} else {
					CreateTricolorPieSlices ();
				}
				break;
			case IndicatorColor.Gray:
				_color = SuppliesHelper.GetColorFromString ("#7E8083");
				Layer.BackgroundColor = _color.CGColor;
				indicatorLetter.TextColor = NSColor.White;
				indicatorLetter.StringValue = letter;
				AddSubview (indicatorLetter);
				break;
			case IndicatorColor.Black:
				_color = SuppliesHelper.GetColorFromString ("#000000");
				Layer.BackgroundColor = _color.CGColor;
				indicatorLetter.TextColor = NSColor.White;
				indicatorLetter.StringValue = letter;
				AddSubview (indicatorLetter);
				break;
			case IndicatorColor.MatteBlack:
				_color = SuppliesHelper.GetColorFromString ("#44555F");
				Layer.BackgroundColor = _color.CGColor;
				indicatorLetter.TextColor = NSColor.White;
				indicatorLetter.StringValue = letter;
				AddSubview (indicatorLetter);
				break;
			default:
				break;
			}
		}

		/// <summary>
		/// Builds a full yellow disc and lays magenta and cyan wedges over it. Each path starts at
		/// the center, so its fill forms a wedge. Magenta sweeps with increasing angle from -90° to
		/// 30°, and cyan with decreasing angle from -90° to -210°. Each covers 120°, so yellow
		/// shows only in the remaining third.
		/// </summary>
		void CreateTricolorPieSlices()
		{
			CAShapeLayer yellowLayer = new CAShapeLayer ();
			yellowLayer.Frame = this.Frame;
			CGPath yellowPath = new CGPath ();
			yellowPath.MoveToPoint (new CGPoint (Frame.Width / 2, Frame.Height / 2));
			yellowPath.AddArc (Frame.Width / 2, Frame.Height / 2, _radius, 0, 2 * (nfloat)Math.PI, false);
			yellowLayer.Path = yellowPath;
			yellowLayer.Position = new CGPoint (Bounds.Width / 2, Bounds.Height / 2);
			yellowLayer.FillColor = SuppliesHelper.GetColorFromString ("#FFD100").CGColor;


			CAShapeLayer magentaLayer = new CAShapeLayer ();
			magentaLayer.Frame = this.Frame;
			CGPath magentaPath = new CGPath ();
			magentaPath.MoveToPoint (new CGPoint (Frame.Width / 2, Frame.Height / 2));
			magentaPath.AddArc (Frame.Width / 2, Frame.Height / 2, _radius, -(nfloat)Math.PI / 2, (nfloat)Math.PI / 6, false);
			magentaLayer.Path = magentaPath;
			magentaLayer.Position = new CGPoint (Bounds.Width / 2, Bounds.Height / 2);
			magentaLayer.FillColor = SuppliesHelper.GetColorFromString ("#EA1D76").CGColor;

			CAShapeLayer cyanLayer = new CAShapeLayer ();
			cyanLayer.Frame = this.Frame;
			CGPath cyanPath = new CGPath ();
			cyanPath.MoveToPoint (new CGPoint (Frame.Width / 2, Frame.Height / 2));
			cyanPath.AddArc (Frame.Width / 2, Frame.Height / 2, _radius, -(nfloat)Math.PI / 2, 5 * (nfloat)Math.PI / 6, true);
			cyanLayer.Path = cyanPath;
			cyanLayer.Position = new CGPoint (Bounds.Width / 2, Bounds.Height / 2);
			cyanLayer.FillColor = SuppliesHelper.GetColorFromString ("#0098CE").CGColor;
			// Assigning Layer replaces the layer set up in the constructor; the wedges become its
			// sublayers, so they draw over the yellow disc.
			Layer = yellowLayer;
			Layer.AddSublayer (magentaLayer);
			Layer.AddSublayer (cyanLayer);
		}

		/// <summary>
		/// Draws three dots of radius 4.5 at fixed coordinates that do not depend on _radius:
		/// yellow at (width/2, 17), and cyan and magenta 6.3 points left and right of center at y
		/// 7. With radius 12 (24 by 24), the yellow dot's top reaches 21.5 and the lower dots span
		/// y 2.5 to 11.5, so they fit a view of about that size.
		/// </summary>
		void CreateTricolorCircles()
		{
			CAShapeLayer yellowLayer = new CAShapeLayer ();
			yellowLayer.Frame = this.Frame;
			CGPath yellowPath = new CGPath ();
			yellowPath.AddArc (Frame.Width / 2, (nfloat)17, (nfloat)4.5, (nfloat)0, 2 * (nfloat)Math.PI, true);
			yellowLayer.Path = yellowPath;
			yellowLayer.FillColor = SuppliesHelper.GetColorFromString ("#FFD100").CGColor;
			Layer = yellowLayer;

			CAShapeLayer cyanLayer = new CAShapeLayer ();
			cyanLayer.Frame = this.Frame;
			CGPath cyanPath = new CGPath ();
			cyanPath.AddArc (Frame.Width / 2 - 6.3f, (nfloat)7, (nfloat)4.5, (nfloat)0, 2 * (nfloat)Math.PI, true);
			cyanLayer.Path = cyanPath;
			cyanLayer.FillColor = SuppliesHelper.GetColorFromString ("#0098CE").CGColor;

			CAShapeLayer magentaLayer = new CAShapeLayer ();
			magentaLayer.Frame = this.Frame;
			CGPath magentaPath = new CGPath ();
			magentaPath.AddArc (Frame.Width / 2 + 6.3f, (nfloat)7, (nfloat)4.5, (nfloat)0, 2 * (nfloat)Math.PI, true);
			magentaLayer.Path = magentaPath;
			magentaLayer.FillColor = SuppliesHelper.GetColorFromString ("#EA1D76").CGColor;

			Layer.AddSublayer (magentaLayer);
			Layer.AddSublayer (cyanLayer);
		}

		/// <summary>
		/// Matches the frame set in the constructor, so Auto Layout keeps the badge a square of
		/// twice the radius.
		/// </summary>
		public override CGSize IntrinsicContentSize {
			get {
				return new CGSize (2 * _radius, 2 * _radius);
			}

		}
	}
}
