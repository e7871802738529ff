/*
 * Draws a supply-level gauge as a layer-backed view: a rectangular outline in the supply's color
 * with one filled bar, or three striped bars for tricolor. Each bar's length is the level as a
 * percentage of the view's size along the chosen orientation. The four-argument constructor stores
 * the size, orientation, supply and level, maps the supply to a color, and has BuildControl
 * install a CAShapeLayer as the view's backing layer before the first bar is drawn. UpdateLevel
 * can be called again later. It removes every sublayer from that backing layer and redraws the
 * bars as CAGradientLayers that fade into the light fill color near their end.
 */
using System;
using AppKit;
using CoreAnimation;
using CoreGraphics;
using Foundation;

namespace Gotham_CustomControls
{
    [Register("CustomSupplyView")]
    public class CustomSupplyView : NSView
    {
        #region Members
        private bool _initialized;
        /// <summary>
        /// Holds only the size passed to the constructor, with its origin reset to zero, so bars
        /// are laid out in the view's own coordinates; e.g. a frame of (50, 20, 200, 30) gives (0,
        /// 0, 200, 30).
        /// </summary>
        private CGRect _rect;
        private Supply _color;
        private Orientation _orientation;
        /// <summary>
        /// Percentage read by UpdateLevel; nothing clamps it, so a value above 100 draws a bar
        /// longer than the rect.
        /// </summary>
        private uint _supplyLevel;
        public uint SupplyLevel => _supplyLevel;

        private NSColor _supplyColor = NSColor.LightGray;
        private NSColor _backgroundColor = NSColor.Clear;
        /// <summary>
        /// Light gray used both inside the outline and as the color every bar fades into.
        /// </summary>
        private NSColor _fillColor = NSColor.FromRgb(243, 243, 243);
        private NSColor _strokeColor = NSColor.Blue;
        private nfloat _strokeWidth = new nfloat(1.5);
        /// <summary>
        /// Per-supply colors parsed from hex strings by SuppliesHelper; magenta, yellow and cyan
        /// are reused for the tricolor stripes.
        /// </summary>
        private NSColor _cyan = SuppliesHelper.GetColorFromString("#0098CE"); 
        private NSColor _magenta = SuppliesHelper.GetColorFromString("#EA1D76");
        private NSColor _yellow = SuppliesHelper.GetColorFromString("#FFD100");
        private NSColor _gray = SuppliesHelper.GetColorFromString("#7E8083");
        private NSColor _matteBlack = SuppliesHelper.GetColorFromString("#44555F");
        #endregion

        #region Properties

        public enum Orientation
        {
            Vertical,
            Horizontal
        }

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
        #endregion

        #region Constructors

        /// <summary>
        /// The handle and coder constructors run only the empty Initialize, so _rect stays
        /// zero-sized and no layers are built; only the four-argument constructor produces a
        /// drawing.
        /// </summary>
        public CustomSupplyView(IntPtr handle) : base(handle)
        {
            Initialize();
        }

        [Export("initWithCoder:")]
        public CustomSupplyView(NSCoder coder) : base(coder)
        {
            Initialize();
        }

        private void Initialize()
        {
           
        }

        #endregion

        public CustomSupplyView(CGRect rect, Orientation orientation, Supply color, uint level) : base(rect)
        {
            if (_initialized) return;

            _initialized = true;
            _rect = new CGRect(CGPoint.Empty, rect.Size);
            _orientation = orientation;
            _color = color;
            _supplyLevel = level;

            var supplyColor = EnumToNSColor(color);
            _supplyColor = supplyColor;
            // The outline takes the supply's own color; Tricolor and Document have no case in
            // EnumToNSColor and so get a white outline.
            _strokeColor = supplyColor;

            BuildControl(_rect);
        }

        /// <summary>
        /// Reports the stored size so Auto Layout sizes the view to the gauge; it is zero for views
        /// made through the handle or coder constructors.
        /// </summary>
        public override CGSize IntrinsicContentSize => new CGSize(_rect.Width, _rect.Height);

        private void BuildControl(CGRect rect)
        {
            // Set before Layer is replaced so the view hosts the shape layer as its backing layer.
            WantsLayer = true;

            var pathLayer = new CAShapeLayer();

            pathLayer.Path = CGPath.FromRect(rect);
            pathLayer.BackgroundColor = _backgroundColor.CGColor;
            pathLayer.FillColor = _fillColor.CGColor;
            pathLayer.StrokeColor = _strokeColor.CGColor;
            pathLayer.LineWidth = _strokeWidth;

            // Bars from UpdateLevel are added as sublayers of this layer, so the outline stays
            // behind them.
            Layer = pathLayer;

            // A zero level draws no bar here, though a later UpdateLevel(0) still adds zero-length
            // layers.
            if (_supplyLevel > 0)
            {
                UpdateLevel(_supplyLevel);
            }
        }

        public void UpdateLevel(uint supplyLevel)
        {
            _supplyLevel = supplyLevel;

            NSColor[] colors = { _magenta, _yellow, _cyan };

            // Drops the bars from any earlier call so repeated updates replace layers instead of
            // stacking them.
            if (Layer.Sublayers != null)
            {
                foreach (var button in Layer.Sublayers)
                {
                    button.RemoveFromSuperLayer();
                }
            }

            if (_color == Supply.Tricolor)
            {
                if (_orientation == Orientation.Horizontal)
                {
                    for (var i = 0; i < colors.Length; i++)
                    {
                        var gradientLayer = new CAGradientLayer();

                        // Each stripe takes a third of the height and all three share one length;
                        // e.g. 200x30 at level 40 gives three 80x10 bars at y 0, 10 and 20, in
                        // magenta, yellow, cyan order.
                        var yPos = _rect.Height / 3;
                        var length = (supplyLevel / 100.0) * _rect.Width;
                        gradientLayer.Frame = new CGRect(_rect.X, _rect.Y + (yPos * i), length, yPos);

                        gradientLayer.StartPoint = new CGPoint(0, 0.5);
                        // Runs the gradient along x so the fade sits at the bar's far end.
                        gradientLayer.EndPoint = new CGPoint(1, 0.5);

                        // The color stays solid over the first 90% of the bar and blends into the
                        // fill color over the last 10%; at exactly 100 both stops are 1, so there
                        // is no fade.
                        gradientLayer.Locations = new[] { new NSNumber(supplyLevel == 100 ? 1 : 0.9), new NSNumber(1.0) };
                        gradientLayer.Colors = new[] { colors[i].CGColor, _fillColor.CGColor };

                        Layer.AddSublayer(gradientLayer);
                    }
                }
                else
                {
                    for (var i = 0; i < colors.Length; i++)
                    {
                        var gradientLayer = new CAGradientLayer();

                        // Columns are a third of the width each and take the colors in reverse, so
                        // i = 0 is cyan and i = 2 is magenta.
                        var xPos = _rect.Width / 3;
                        var length = (supplyLevel / 100.0) * _rect.Height;
                        gradientLayer.Frame = new CGRect(_rect.X + (xPos * i), _rect.Y, xPos, length);

                        // No start or end point is set here, so CAGradientLayer's default vertical
                        // axis carries the fade along the bar's length.
                        gradientLayer.Locations = new[] { new NSNumber(supplyLevel == 100 ? 1 : 0.9), new NSNumber(1.0) };
                        gradientLayer.Colors = new[] { colors[colors.Length - i - 1].CGColor, _fillColor.CGColor };

                        Layer.AddSublayer(gradientLayer);
                    }
                }
            }
            else
            {
                var gradientLayer = new CAGradientLayer();

                if (_orientation == Orientation.Horizontal)
                {
                    // e.g. width 200 and level 25 give a 50-point bar spanning the full height.
                    var length = (supplyLevel / 100.0) * _rect.Width;
                    gradientLayer.Frame = new CGRect(_rect.X, _rect.Y, length, _rect.Height);

                    gradientLayer.StartPoint = new CGPoint(0, 0.5);
                    gradientLayer.EndPoint = new CGPoint(1, 0.5);

                    gradientLayer.Locations = new[] { new NSNumber(supplyLevel == 100 ? 1 : 0.9), new NSNumber(1.0) };
                }
                else
                {
                    var length = (supplyLevel / 100.0) * _rect.Height;
                    gradientLayer.Frame = new CGRect(_rect.X, _rect.Y, _rect.Width, length);

                    gradientLayer.Locations = new[] { new NSNumber(supplyLevel == 100 ? 1 : 0.9), new NSNumber(1.0) };
                }
                
                gradientLayer.Colors = new[] { _supplyColor.CGColor, _fillColor.CGColor };

                Layer.AddSublayer(gradientLayer);
            }
        }

        private NSColor EnumToNSColor(Supply enumColor)
        {
            // Supplies without a case, Tricolor and Document, fall through to white.
            var result = NSColor.White;
            switch (enumColor)
            {
                case Supply.Black:
                    result = NSColor.Black;
                    break;
                case Supply.Cyan:
                    result = _cyan;
                    break;
                case Supply.Magenta:
                    result = _magenta;
                    break;
                case Supply.Yellow:
                    result = _yellow;
                    break;
                case Supply.Gray:
                    result = _gray;
                    break;
                case Supply.MatteBlack:
                    result = _matteBlack;
                    break;
            }

            return result;
        }
    }
}
