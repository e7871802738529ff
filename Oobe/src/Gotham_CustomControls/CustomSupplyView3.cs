/*
 * Draws a supply-level bar out of Core Animation shape layers: a track layer that becomes the
 * view's backing layer, fill layers sized to the level, thin fade strips at the fill edge, and an
 * outline on top. The frame constructor records the size, orientation, supply kind and RTL layout,
 * then calls BuildControl. BuildControl picks the outline, installs the track, calls UpdateLevel
 * and adds the border last. UpdateLevel draws one colored fill, or three bands for Tricolor. For
 * levels strictly between 0 and 100 it then calls AddGradient or AddTriColorGradient. In
 * right-to-left layout, horizontal fills grow from the right edge.
 */
using System;
using System.IO;
using AppKit;
using CoreAnimation;
using CoreGraphics;
using Foundation;
using IXVEVO.CoreVm;

namespace Gotham_CustomControls
{
	[Register("CustomSupplyView3")]
	public class CustomSupplyView3 : NSView
	{
		#region Private Members 
		/// <summary>
		/// Guards the frame constructor's setup; it is set once and never cleared.
		/// </summary>
		private bool _initialized;
		/// <summary>
		/// Origin-zero copy of the frame size; every layer path is laid out in it, and
		/// IntrinsicContentSize reports its size.
		/// </summary>
		private CGRect _rect;
		private Supply _color;
		private Orientation _orientation;
		private NSColor _supplyColor;
		private NSColor _barColor = NSColor.FromRgb(238, 238, 238);
		private NSColor _strokeColor;
		/// <summary>
		/// Outline thickness; it starts at 0 and becomes 2 once BuildControl picks a visible
		/// outline. Fill and column layers also take it as their line width.
		/// </summary>
		private nfloat _strokeWidth = 0.0f;
		/// <summary>
		/// Thickness of each fade strip at the fill edge; three strips cover 9 points.
		/// </summary>
		private int _gradientWidth = 3;
		/// <summary>
		/// The frame constructor replaces this with half the bar's thickness plus 1. The gradient
		/// methods add half of it to move the strips toward the fill edge.
		/// </summary>
		private int _controlPointDistance = 6;
		/// <summary>
		/// Radius of the border path and, when tri-color is enabled, of the backing layer.
		/// </summary>
		private float _cornerRadius = 7f;
		private uint _supplyLevel;
		private bool _isRTL;
		private bool _triColorEnabled;
		NSColor _cyan = SuppliesHelper.GetColorFromString("#0098CE");
		NSColor _magenta = SuppliesHelper.GetColorFromString("#EA1D76");
		NSColor _yellow = SuppliesHelper.GetColorFromString("#FFD100");
		NSColor _gray = SuppliesHelper.GetColorFromString("#7E8083");
		NSColor _matteBlack = SuppliesHelper.GetColorFromString("#44555F");

		/// <summary>
		/// Three shades per color; the gradient methods put index 0 on the strip nearest the fill
		/// edge and index 2 farthest in.
		/// </summary>
		NSColor[] _cyanFades = {
			NSColor.FromRgb(219, 235, 243),
			NSColor.FromRgb(171, 219, 242),
			NSColor.FromRgb(100, 196, 241)
		};
		NSColor[] _magentaFades = {
			NSColor.FromRgb(244, 225, 232), 
			NSColor.FromRgb(245, 190, 212), 
			NSColor.FromRgb(246, 138, 181)
		};
		NSColor[] _yellowFades = {
			NSColor.FromRgb(244, 240, 219), 
			NSColor.FromRgb(247, 235, 172), 
			NSColor.FromRgb(250, 227, 101)
		};
		NSColor[] _blackFades = {
			NSColor.FromRgb(223, 223, 223), 
			NSColor.FromRgb(184, 184, 184), 
			NSColor.FromRgb(125, 125, 125)
		};
		#endregion Private Members

		/// <summary>
		/// Only the frame constructor sets _rect, orientation and supply kind and builds the
		/// layers; views made through this or the coder constructor keep the field defaults.
		/// </summary>
		public CustomSupplyView3(IntPtr handle) : base(handle)
		{
			Initialize();
		}

		[Export("initWithCoder:")]
		public CustomSupplyView3(NSCoder coder) : base(coder)
		{
			Initialize();
		}
		private void Initialize()
		{

		}

		public CustomSupplyView3(CGRect frameRect, Orientation orientation, Supply color, uint level, SupplyStatusOutlineEnum supplyStatusOutline = SupplyStatusOutlineEnum.Normal, bool tricolorEnabled = false) : base(frameRect)
		{
			if (!_initialized)
			{
				_initialized    = true;

				_isRTL          = Gotham_Mac.UILayoutUtils.UILayoutIsRTL();
				_orientation    = orientation;

				if (_orientation == Orientation.Horizontal)
				{
					// _strokeWidth is still 0 here because BuildControl sets it later, so a
					// 14-point-high bar gives 7 + 0 + 1 = 8.
					_controlPointDistance = ((int)frameRect.Height / 2) + (int)_strokeWidth + 1;
				}
				else
				{
					_controlPointDistance = ((int)frameRect.Width / 2) + (int)_strokeWidth + 1;
				}

				// The origin is moved to 0,0 so paths are in the view's own coordinates rather
				// than the superview's.
				_rect = new CGRect(0, 0, frameRect.Width, frameRect.Height);
				_color = color;
				_supplyLevel = level;
				_triColorEnabled = tricolorEnabled;
				BuildControl(_supplyLevel, supplyStatusOutline);
			}
		}

		/// <summary>
		/// Reports the size given at construction, so Auto Layout keeps the bar at that size.
		/// </summary>
		public override CGSize IntrinsicContentSize
		{
			get
			{
				return _rect.Size;
			}
		}

		/// <summary>
		/// Make a progress bar because this will look better than picking out CoreAnimator in C#
		/// </summary>
		public void BuildControl(uint supplyLevel, SupplyStatusOutlineEnum supplyStatusOutline = SupplyStatusOutlineEnum.Normal)
		{
			// This can be called again after construction to show a new level; it rebuilds the
			// whole layer tree rather than editing the old layers.
			_supplyLevel = supplyLevel;

			NSColor supplyColor = EnumToNSColor(_color);

			_supplyColor = supplyColor;

			// Reorder and Critical outlines override the level-based choice. With Normal, level 0
			// gives a red outline, 1 to 19 orange, and 20 or more a clear one.
			if(supplyStatusOutline == SupplyStatusOutlineEnum.Reorder)
			{
				_strokeColor = NSColor.Orange;
				_strokeWidth = 2; 
			}
			else if(supplyStatusOutline == SupplyStatusOutlineEnum.Critical)
			{
				_strokeColor = NSColor.Red;
				_strokeWidth = 2;
			}
			else
			{
				if(_supplyLevel ==  0)
				{
					_strokeColor = NSColor.Red;
					_strokeWidth = 2;
				}
				else if(_supplyLevel < 20)
				{
					_strokeColor = NSColor.Orange;
					_strokeWidth = 2;
				}
				else
				{
					// The width is left as it was; the clear color hides the outline either way.
					_strokeColor = NSColor.Clear;
				}
			}

			WantsLayer = true;

			// This track layer covers the whole bar and becomes the view's backing layer, so
			// sublayers from an earlier build go away with the old layer.
			CAShapeLayer bottomLayer = new CAShapeLayer();

			bottomLayer.Path = this.CreateCorneredRect(_rect);

			// Vertical tri-color bars get a white track, which shows in the 3-point gaps between
			// the gray columns UpdateLevel draws behind each band.
			if(_color == Supply.Tricolor && _orientation != Orientation.Horizontal)
			{
				bottomLayer.FillColor = NSColor.White.CGColor;
			}
			else
			{
				bottomLayer.FillColor = _barColor.CGColor;
			}
			Layer = bottomLayer;

			// With tri-color enabled the corners are a fixed 7 points. Otherwise the radius is
			// half the thickness, which rounds the ends into a pill: a bar 14 high gets radius 7.
			if(_triColorEnabled)
			{
				Layer.CornerRadius = _cornerRadius;
			}
			else
			{
				if(_orientation == Orientation.Horizontal)
				{
					Layer.CornerRadius = _rect.Height / 2;
				}
				else
				{
					Layer.CornerRadius = _rect.Width / 2;
				}
			}

			// Clipping to the rounded bounds is what rounds the square-cornered fill and strip
			// paths.
			Layer.MasksToBounds = true;

			// Levels above 100 draw only the track and the border.
			if (_supplyLevel <= 100)
			{
				UpdateLevel(_supplyLevel);
			}

			// Added last so the outline sits above the fill and the gradient strips.
			CAShapeLayer borderLayer = new CAShapeLayer();

			NSBezierPath path = new NSBezierPath();

			path.AppendPathWithRoundedRect(Layer.Bounds, _cornerRadius, _cornerRadius);

			borderLayer.Path = this.ToCGPath(path);

			borderLayer.FillColor = NSColor.Clear.CGColor;

			borderLayer.StrokeColor = _strokeColor.CGColor;

			borderLayer.LineWidth = _strokeWidth;

			// Critical outlines are dashed: 8 points drawn, 4 skipped.
			if (supplyStatusOutline == SupplyStatusOutlineEnum.Critical)
			{
				borderLayer.LineDashPattern = new NSNumber[] 
				{
					new NSNumber(8), new NSNumber(4)
				};
			}

			Layer.AddSublayer(borderLayer);
		}

		/// <summary>
		/// Updates the level.
		/// </summary>
		/// <param name="supplyLevel">Supply level.</param>
		private void UpdateLevel(uint supplyLevel)
		{
			// Band order for Tricolor: index 0 magenta, 1 yellow, 2 cyan; AddTriColorGradient uses
			// the same order for its fade sets.
			NSColor[] colors = { _magenta, _yellow, _cyan };

			//
			// Remove current subLayers
			//
			if (Layer.Sublayers != null)
			{
				// Clears earlier fills and strips so repeated calls do not stack layers.
				foreach (CALayer layer in Layer.Sublayers)
				{
					layer.RemoveFromSuperLayer();
				}
			}

			if (_color == Supply.Tricolor)
			{
				for (int i = 0; i < colors.Length; i++)
				{
					CAShapeLayer levelLayer = new CAShapeLayer();

					if (_orientation == Orientation.Horizontal)
					{
						// Horizontal tri-color: three stacked rows, each a third of the height,
						// all with the same level-proportional width. For example, 200 wide at
						// level 40 gives 80, placed at x 120 in RTL.
						nfloat indivHeight = _rect.Height / 3;

						double indivWidth = ((supplyLevel / 100.0) * _rect.Width);
						levelLayer.Path = CreateCorneredRect(new CGRect(_isRTL ? _rect.Width - indivWidth : _rect.X,
																		_rect.Y + (i * indivHeight),
																		indivWidth,
																		indivHeight),
															 supplyLevel == 100);
					}
					else
					{
						// Vertical tri-color: three columns, each a third of the width minus 2,
						// with 3-point gaps. A 30-wide bar gives 8-wide columns at x 0, 11 and 22,
						// each filled up from y 0 to level percent of the height.
						nfloat indivWidth = (_rect.Width / 3) - 2;

						double indivHeight = ((supplyLevel / 100.0) * _rect.Height);
						levelLayer.Path = CreateCorneredRect(new CGRect(_rect.X + (i * indivWidth) + (i * 3),
																		_rect.Y,
																		indivWidth,
																		indivHeight),
															 supplyLevel == 100);
						// A full-height gray column behind each band; it is added before the band
						// so the fill draws over it.
						CAShapeLayer bkgdLayer = new CAShapeLayer();

						bkgdLayer.FillColor   = _barColor.CGColor;
						bkgdLayer.StrokeColor = _barColor.CGColor;
						bkgdLayer.LineWidth   = _strokeWidth;
						bkgdLayer.Path        = CreateCorneredRect(new CGRect(_rect.X + (i * indivWidth) + (i * 3),
																			  _rect.Y,
																			  indivWidth,
																			  _rect.Height),
																   true);
						Layer.AddSublayer(bkgdLayer);
					}

					if (supplyLevel > 0)
					{
						levelLayer.FillColor = colors[i].CGColor;
						levelLayer.StrokeColor = colors[i].CGColor;
						levelLayer.LineWidth = _strokeWidth;
					}
					else
					{
						// A new layer has no background color, so at level 0 the band gets no fill
						// or stroke.
						levelLayer.FillColor   = levelLayer.BackgroundColor;
						levelLayer.StrokeColor = levelLayer.BackgroundColor;
						levelLayer.LineWidth = 0;
					}



					Layer.AddSublayer(levelLayer);
				}

				// Fade strips are drawn only for partial levels.
				if (supplyLevel > 0 && supplyLevel < 100)
					AddTriColorGradient(supplyLevel);
				

			}
			else
			{
				CAShapeLayer levelLayer = new CAShapeLayer();

				if (_orientation == Orientation.Horizontal)
				{
					// The fill spans level percent of the length: 200 wide at level 40 gives 80,
					// starting at x 120 in RTL. The vertical case grows up from y 0 by level
					// percent of the height.
					var indivalHeight = ((supplyLevel / 100.0) * _rect.Width);
					levelLayer.Path = CreateCorneredRect(new CGRect(_isRTL ? _rect.Width - indivalHeight : _rect.X,
																	_rect.Y,
																	indivalHeight,
																	_rect.Height),
														 supplyLevel == 100);
				}
				else
				{
					var indivalWidth = ((supplyLevel / 100.0) * _rect.Height);
					levelLayer.Path = CreateCorneredRect(new CGRect(_rect.X,
																	_rect.Y,
																	_rect.Width, 
																	indivalWidth),
														 supplyLevel == 100);
				}
				if (supplyLevel > 0)
				{
					levelLayer.FillColor = _supplyColor.CGColor;
					levelLayer.StrokeColor = _supplyColor.CGColor;
					levelLayer.LineWidth = 0;
				}
				else
				{
					levelLayer.FillColor = levelLayer.BackgroundColor;
					levelLayer.StrokeColor = levelLayer.BackgroundColor;
					levelLayer.LineWidth = 0;
				}

				Layer.AddSublayer(levelLayer);
				if (supplyLevel > 0 && supplyLevel < 100)
					AddGradient(supplyLevel);
				

			}
		}

		/// <summary>
		/// Converts the enum color to NSColor.
		/// </summary>
		/// <returns>The NSColor.</returns>
		/// <param name="enumColor">Enum color.</param>
		private NSColor EnumToNSColor(Supply enumColor)
		{
			// Tricolor and any unlisted value get white; Black and Document share plain black.
			NSColor color = NSColor.White;
			switch (enumColor)
			{
				case Supply.Cyan:
					color = _cyan;
					break;
				case Supply.Magenta:
					color = _magenta;
					break;
				case Supply.Yellow:
					color = _yellow;
					break;
				case Supply.Black:
				case Supply.Document:
					color = NSColor.Black;
					break;
				case Supply.Gray:
					color = _gray;
					break;
				case Supply.MatteBlack:
					color = _matteBlack;
					break;
			}

			return color;
		}

		/// <summary>
		/// Adds the gradient to the supply level as specified by design.
		/// </summary>
		private void AddGradient(uint supplyLevel)
		{
			// Cyan, Magenta and Yellow use their own fades; every other supply kind uses the gray
			// set.
			NSColor[] gradientColors;
			if (_color == Supply.Cyan)
			{
				gradientColors = _cyanFades;
			}
			else if (_color == Supply.Magenta)
			{
				gradientColors = _magentaFades;
			}
			else if (_color == Supply.Yellow)
			{
				gradientColors = _yellowFades;
			}
			else
			{
				gradientColors = _blackFades;
			}

			// Offset back from the fill edge for the first strip. Horizontal bars use 5 in LTR and
			// 3 in RTL; vertical bars use 5 with tri-color enabled, otherwise 3.
			var initialEdge = 0;
			//If RTL increase 2 pixels to leave some space between the supply bar and gradient
			if (_orientation == Orientation.Horizontal)
			{
				if (_isRTL)
					initialEdge = (_gradientWidth * 3) - 6 ;
				else
					initialEdge = (_gradientWidth + 2);
			}
			else // for vertical cartridges, adding 2 pixels to leave some space between the supply bar and gradient
			{
				if (_triColorEnabled == true)
					initialEdge = (_gradientWidth + 2);
				else
					initialEdge = _gradientWidth;
			}
			

			if (_orientation == Orientation.Horizontal)
			{
				// LTR trace for a 200×14 bar at level 50: the fill edge is 100 and half the
				// control distance is 4. With offsets 5, 8 and 11 the strips land at x 99, 96 and
				// 93. In RTL the fill starts at 100 and the offsets 3, 0 and -3 give x 101, 104
				// and 107.
				var indivalWidth = ((supplyLevel / 100.0) * _rect.Width);
				for (var i = 0; i < 3; i++)
				{
					var xCoord = (_isRTL) ? _rect.Width - indivalWidth : indivalWidth;
					xCoord -= initialEdge;
					xCoord += _controlPointDistance / 2;

					var gradientRect = new CGRect(xCoord, 0, _gradientWidth, _rect.Height);
					var gradientLayer = new CAShapeLayer();

					// A strip starting left of the bar moves to the fill's start edge if it
					// overhangs by at most one strip width. Beyond that its path stays unset and
					// it draws nothing.
					if (xCoord >= _rect.GetMinX())
					{
						gradientLayer.Path = CGPath.FromRect(gradientRect);
					}
					else if (Math.Abs(xCoord) <= _gradientWidth)
					{
						gradientLayer.Path = CreateCorneredRect(new CGRect( _isRTL ? _rect.Width - indivalWidth : _rect.X, 
																			0, 
																			_gradientWidth, 
																			_rect.Height),
																supplyLevel == 100);
					}
					
					// In RTL, a strip whose start plus the control distance passes the right edge
					// moves to the fill's start.
					if(_isRTL && ((xCoord + _controlPointDistance) > _rect.GetMaxX()))
					{
						gradientLayer.Path = CreateCorneredRect(new CGRect(_rect.Width - indivalWidth, 
																		   0,
																		   _gradientWidth,
																		   _rect.Height),
																supplyLevel == 100);
					}

					gradientLayer.FillColor = gradientColors[i].CGColor;
					gradientLayer.LineWidth = 0;

					//this conditional sequence is added to leave a little bit more space between the colored bars and the gradient bars
					if (_isRTL)
						initialEdge -= _gradientWidth;
					else
						initialEdge += _gradientWidth;

					Layer.AddSublayer(gradientLayer);
				}
			}
			else
			{
				var indivalHeight = ((supplyLevel / 100.00) * _rect.Height);
				for (var i = 0; i < 3; i++)
				{
					// Strips span the full width and step down from the fill top. For a 14-wide
					// bar of height 100 at level 50, offsets 3, 6 and 9 plus 4 put them at y 51,
					// 48 and 45.
					var yCoord = indivalHeight - initialEdge;
					yCoord += _controlPointDistance / 2;

					var gradientRect = new CGRect(_rect.X,yCoord,_rect.Width, _gradientWidth);
					var gradientLayer = new CAShapeLayer();

					if (yCoord >= _rect.GetMinY())
					{
						gradientLayer.Path = CGPath.FromRect(gradientRect);
					}
					else if (Math.Abs(yCoord) <= _gradientWidth)
					{
						gradientLayer.Path = CreateCorneredRect(new CGRect(_rect.X,_rect.Y,_rect.Width, _gradientWidth),supplyLevel == 100);
					}

					gradientLayer.FillColor = gradientColors[i].CGColor;
					gradientLayer.LineWidth = 0;
					initialEdge += _gradientWidth;

					Layer.AddSublayer(gradientLayer);
				}
			}
		}

		/// <summary>
		/// Adds the tri color gradient.
		/// </summary>
		/// <param name="supplyLevel">Supply level.</param>
		private void AddTriColorGradient(uint supplyLevel)
		{
			// Indexed as [band][step]: the band order matches UpdateLevel's colors, and the step
			// picks the shade within that band's fade set.
			NSColor[][] gradientColors = 
			{
				_magentaFades,
				_yellowFades,
				_cyanFades
			};

			var initialEdge = 0;

			if (_orientation == Orientation.Horizontal)
			{
				if (_isRTL)
					initialEdge = (_gradientWidth * 3) - 6;
				else
					initialEdge = (_gradientWidth + 2);

				var indivalWidth = ((supplyLevel / 100.0) * _rect.Width);
				var indivalHeight = _rect.Height / 3;

				// The outer loop walks the three shades and the inner loop the three bands. Each
				// shade is drawn across all bands before the edge offset moves.
				for (var j = 0; j < 3; j++)
				{
					for (var i = 0; i < 3; i++)
					{
						var xCoord = (_isRTL) ? _rect.Width - indivalWidth : indivalWidth;

						xCoord -= initialEdge;
						xCoord += _controlPointDistance / 2;

						var gradientRect = new CGRect(xCoord, i * indivalHeight, _gradientWidth, indivalHeight);
						var gradientLayer = new CAShapeLayer();

						if (xCoord >= _rect.GetMinX())
						{
							gradientLayer.Path = CGPath.FromRect(gradientRect);
						}
						else if (Math.Abs(xCoord) <= _gradientWidth)
						{
							gradientLayer.Path = CreateCorneredRect(new CGRect(_isRTL ? _rect.Width - indivalWidth : _rect.X,
																			   gradientRect.Y,
																			   _gradientWidth,
																			   indivalHeight),
																	supplyLevel == 100);
						}

						if (_isRTL && ((xCoord + _controlPointDistance) > _rect.GetMaxX()))
						{
							gradientLayer.Path = CreateCorneredRect(new CGRect(_rect.Width - indivalWidth,
																			   gradientRect.Y,
																			   _gradientWidth,
																			   indivalHeight),
																	supplyLevel == 100);
						}

						gradientLayer.FillColor = gradientColors[i][j].CGColor;
						gradientLayer.LineWidth = 0;


						Layer.AddSublayer(gradientLayer);
					}

					//this conditional sequence is added to leave a little bit more space between the colored bars and the gradient bars
					if (_isRTL)
						initialEdge -= _gradientWidth;
					else
						initialEdge += _gradientWidth;
				}
			}
			else
			{
				// Vertical tri-color strips always start with an offset of 5.
				initialEdge = _gradientWidth + 2;

				var indivalHeight = ((supplyLevel / 100.0) * _rect.Height);
				var indivalWidth = _rect.Width / 3 - 2;

				for (var j = 0; j < 3; j++)
				{
					for (var i = 0; i < 3; i++)
					{
						var yCoord = indivalHeight - initialEdge;
						yCoord += _controlPointDistance / 2;

						// The strips reuse UpdateLevel's column positions and widths, so each sits
						// on its own band.
						var gradientRect = new CGRect(i * indivalWidth + (i * 3), yCoord , indivalWidth, _gradientWidth);
						var gradientLayer = new CAShapeLayer();

						if (yCoord >= _rect.GetMinY())
						{
							gradientLayer.Path = CGPath.FromRect(gradientRect);
						}
						else if (Math.Abs(yCoord) <= _gradientWidth)
						{
							gradientLayer.Path = CreateCorneredRect(new CGRect(gradientRect.X,
																			   _rect.Y,
																			   indivalWidth,
																			   _gradientWidth),
																	supplyLevel == 100);
						}

						gradientLayer.FillColor = gradientColors[i][j].CGColor;
						gradientLayer.LineWidth = 0;


						Layer.AddSublayer(gradientLayer);
					}

					initialEdge += _gradientWidth;
				}
			}
		}

		/// <summary>
		/// Creates a rectangular path.
		/// </summary>
		/// <returns>CGPath</returns>
		private CGPath CreateCorneredRect(CGRect rect, bool both = true)
		{
			// Traces the four corners and returns to the start, giving a square-cornered outline;
			// any visible rounding comes from the backing layer's corner radius and clipping.
			var path = new CGPath();

			path.MoveToPoint(rect.GetMinX(), rect.GetMinY());
			path.AddLineToPoint(rect.GetMinX(), rect.GetMaxY());
			path.AddLineToPoint(rect.GetMaxX(), rect.GetMaxY());
			path.AddLineToPoint(rect.GetMaxX(), rect.GetMinY());
			path.AddLineToPoint(rect.GetMinX(), rect.GetMinY());

			return path;
		}

		/// <summary>
		/// Converts an NSBezierPath to a CGPath.
		/// </summary>
		/// <returns>CGPath</returns>
		/// <param name="nsPath">NSBezierPath</param>
		private CGPath ToCGPath(NSBezierPath nsPath)
		{
			// Copies the Bezier path element by element. Moves and lines use one point; curves use
			// two control points and then the end point; closes end the subpath.
			var path = new CGPath();
			var points = new CGPoint[3];
			for (int i = 0; i < nsPath.ElementCount; i++)
			{
				switch (nsPath.ElementAt(i, out points))
				{
					case NSBezierPathElement.MoveTo:
						path.MoveToPoint(points[0]);
						break;
					case NSBezierPathElement.LineTo:
						path.AddLineToPoint(points[0]);
						break;
					case NSBezierPathElement.CurveTo:
						path.AddCurveToPoint(points[0], points[1], points[2]);
						break;
					case NSBezierPathElement.ClosePath:
						path.CloseSubpath();
						break;
				}
			}
			return path;
		}

		#region Public Enums And Fields

		public enum Orientation
		{
			Vertical,
			Horizontal
		}

		/// <summary>
		/// Tricolor draws three bands; Black and Document render the same.
		/// </summary>
		public enum Supply
		{
			Cyan,
			Magenta,
			Yellow,
			Black,
			Tricolor,
			Document,
			Gray,
			MatteBlack
		}


		// Variables
		public uint SupplyLevel
		{
			get
			{
				// The last level passed to the constructor or to BuildControl, even one above 100
				// that drew no fill.
				return(_supplyLevel);
			}
		}
		#endregion Public Enums And Fields
	}
}
