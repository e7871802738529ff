/*
 * Draws the same kind of supply gauge as a capsule shape. The outline and the bars are
 * CAShapeLayers built by CreateArcPathFromEndsOfRect, which rounds a rect's ends with quadratic
 * curves bulging out along the orientation axis. The four-argument constructor stores the size,
 * orientation, supply and level, then calls BuildControl, which installs the outline as the
 * backing layer and draws the bars through UpdateLevel. UpdateLevel removes every sublayer and
 * adds solid bar layers whose far end is rounded only at a full level. Below 100 it then calls
 * AddGradient to lay three translucent fill-colored strips over the bar's end as a soft edge.
 */
using System;
using AppKit;
using CoreAnimation;
using CoreGraphics;
using Foundation;

namespace Gotham_CustomControls
{
    [Register("CustomSupplyView2")]
    public class CustomSupplyView2 : NSView
    {
        #region Members
        private bool _initialized;
        /// <summary>
        /// Size only, with the origin reset to zero, so every path is built in the view's own
        /// coordinates.
        /// </summary>
        private CGRect _rect;
        private Supply _color;
        private Orientation _orientation;
        private uint _supplyLevel;
        public uint SupplyLevel => _supplyLevel;

        private NSColor _supplyColor = NSColor.LightGray;
        private NSColor _backgroundColor = NSColor.Clear;
        private NSColor _fillColor = NSColor.FromRgb(243, 243, 243);
        private NSColor _strokeColor = NSColor.Blue;
        /// <summary>
        /// Line width for the outline and the tricolor stripes; AddGradient also uses it as the
        /// inset that keeps single-color strips off the outline's edges.
        /// </summary>
        private nfloat _strokeWidth = new nfloat(1);
        /// <summary>
        /// Distance of each cap's control point beyond the rect's end; a quadratic curve reaches
        /// half that offset, so caps bulge out 5 points.
        /// </summary>
        private int _controlPointDistance = 10;
        private NSColor _cyan = SuppliesHelper.GetColorFromString("#0098CE"); 
        private NSColor _magenta = SuppliesHelper.GetColorFromString("#EA1D76");
        private NSColor _yellow = SuppliesHelper.GetColorFromString("#FFD100");
        private NSColor _gray = SuppliesHelper.GetColorFromString("#7E8083");
        private NSColor _matteBlack = SuppliesHelper.GetColorFromString("#44555F");
        #endregion

        #region Constructors

        /// <summary>
        /// The handle and coder constructors run only the empty Initialize, leaving _rect empty and
        /// building no layers.
        /// </summary>
        public CustomSupplyView2(IntPtr handle) : base(handle)
        {
            Initialize();
        }

        [Export("initWithCoder:")]
        public CustomSupplyView2(NSCoder coder) : base(coder)
        {
            Initialize();
        }

        private void Initialize()
        {

        }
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

        public CustomSupplyView2(CGRect rect, Orientation orientation, Supply color, uint level) : base(rect)
        {
            if (_initialized) return;

            _initialized = true;
            _rect = new CGRect(CGPoint.Empty, rect.Size);
            _orientation = orientation;
            _color = color;
            _supplyLevel = level;

            var supplyColor = EnumToNSColor(color);
            _supplyColor = supplyColor;
            // The outline is drawn in the supply's color; Tricolor and Document map to white in
            // EnumToNSColor.
            _strokeColor = supplyColor;

            BuildControl(_rect);

        }

        public override CGSize IntrinsicContentSize
        {
            get
            {
            // Adds room for a cap at each end along the orientation axis: 200x30 reports 220x30
            // when horizontal and 200x50 when vertical.
            if(_orientation == Orientation.Horizontal)
            {
                return new CGSize(_rect.Width + (2 * _controlPointDistance), _rect.Height);
            }
                return new CGSize(_rect.Width, _rect.Height + (2 * _controlPointDistance));
            }
        }


        private void BuildControl(CGRect rect)
        {
            WantsLayer = true;

            var pathLayer = new CAShapeLayer();

            // The default both = true rounds the outline at both ends.
            pathLayer.Path = CreateArcPathFromEndsOfRect(rect);
            pathLayer.BackgroundColor = _backgroundColor.CGColor;
            pathLayer.FillColor = _fillColor.CGColor;
            pathLayer.StrokeColor = _strokeColor.CGColor;
            pathLayer.LineWidth = _strokeWidth;

            Layer = pathLayer;

            if (_supplyLevel > 0)
            {
                UpdateLevel(_supplyLevel);
            }
        }

        public void UpdateLevel(uint supplyLevel)
        {
            _supplyLevel = supplyLevel;

            NSColor[] colors = { _magenta, _yellow, _cyan };

            // Removes the previous bars and gradient strips so each call redraws from scratch.
            if(Layer.Sublayers != null)
            {
                foreach (var button in Layer.Sublayers)
                {
                    button.RemoveFromSuperLayer();
                }
            }

            // At zero no layer is added, leaving only the outline.
            if(supplyLevel > 0)
            {
                if (_color == Supply.Tricolor)
                {
                    for (var i = 0; i < colors.Length; i++)
                    {
                        var shapeLayer = new CAShapeLayer();

                        if (_orientation == Orientation.Horizontal)
                        {
                            // Stripes are a third of the height each; e.g. 200x30 at level 40
                            // gives 80x10 capsules at y 0, 10 and 20, in magenta, yellow, cyan
                            // order.
                            var yPos = _rect.Height / 3;
                            var length = (supplyLevel / 100.0) * _rect.Width;
                            // Passing supplyLevel == 100 as both rounds the far end only when
                            // full; a partial bar keeps a flat edge where the level stops.
                            shapeLayer.Path = CreateArcPathFromEndsOfRect(new CGRect(_rect.X, _rect.Y + (yPos * i), length, yPos), supplyLevel == 100);
                            shapeLayer.BackgroundColor = _backgroundColor.CGColor;

                            nfloat r, g, b, a;
                            colors[i].GetRgba(out r, out g, out b, out a);
                            shapeLayer.FillColor = colors[i].CGColor;
                            shapeLayer.StrokeColor = colors[i].CGColor;
                            shapeLayer.LineWidth = _strokeWidth;
                        }
                        else
                        {
                            // Columns are a third of the width each, using the same magenta,
                            // yellow, cyan order by index.
                            var xPos = _rect.Width / 3;
                            var length = (supplyLevel / 100.0) * _rect.Height;
                            shapeLayer.Path = CreateArcPathFromEndsOfRect(new CGRect(_rect.X + (xPos * i), _rect.Y, xPos, length), supplyLevel == 100);
                            shapeLayer.BackgroundColor = _backgroundColor.CGColor;

                            shapeLayer.FillColor = colors[i].CGColor;
                            shapeLayer.StrokeColor = colors[i].CGColor;
                            shapeLayer.LineWidth = _strokeWidth;
                        }

                        Layer.AddSublayer(shapeLayer);
                    }
                }
                else
                {
                    var shapeLayer = new CAShapeLayer();

                    if (_orientation == Orientation.Horizontal)
                    {
                        var length = (supplyLevel / 100.0) * _rect.Width;
                        shapeLayer.Path = CreateArcPathFromEndsOfRect(new CGRect(_rect.X, _rect.Y, length, _rect.Height), supplyLevel == 100);
                        shapeLayer.BackgroundColor = _backgroundColor.CGColor;

                        shapeLayer.FillColor = _supplyColor.CGColor;
                        shapeLayer.StrokeColor = _supplyColor.CGColor;
                        // Zero line width makes the bar pure fill, while the tricolor stripes keep
                        // the 1-point stroke.
                        shapeLayer.LineWidth = 0;
                    }
                    else
                    {
                        var length = (supplyLevel / 100.0) * _rect.Height;
                        shapeLayer.Path = CreateArcPathFromEndsOfRect(new CGRect(_rect.X, _rect.Y, _rect.Width, length), supplyLevel == 100);
                        shapeLayer.BackgroundColor = _backgroundColor.CGColor;

                        shapeLayer.FillColor = _supplyColor.CGColor;
                        shapeLayer.StrokeColor = _supplyColor.CGColor;
                        shapeLayer.LineWidth = 0;
                    }

                    Layer.AddSublayer(shapeLayer);
                }

                // A full bar gets no soft edge, since its end is already the rounded cap.
                if(supplyLevel < 100)
                {
                    AddGradient(supplyLevel);
                }
            }
        }

        /// <summary>
        /// Maps a supply to its color; Tricolor, Document and any other unlisted value yield white.
        /// </summary>
        private NSColor EnumToNSColor(Supply enumColor)
        {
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

        private void AddGradient(uint supplyLevel)
        {
            // iterations is both the strip count and each strip's thickness in points.
            var iterations = 3;
            float[] alpha = new float[] { .75f, .5f, .25f };


            // Offset of the first strip back from the bar's end; it grows by 3 per strip, giving
            // offsets 2, 5 and 8.
            var gradientRange = iterations - 1;

            if (_orientation == Orientation.Horizontal)
            {
                // Bar end on the x axis; e.g. width 200 and level 40 give 80, so the strips cover
                // 78–81, 75–78 and 72–75 at opacity 0.75, 0.5 and 0.25, strongest at the edge.
                var yPos = (supplyLevel / 100.0) * _rect.Width;
                for (var i = 0; i < 3; i++)
                {
                    var position = yPos - gradientRange;

                    CGRect gradientFrame;
                    if(_color == Supply.Tricolor)
                    {
                         // Tricolor strips span the full height; single-color strips are inset by
                         // the stroke width top and bottom so the outline stays visible.
                         gradientFrame = new CGRect(position, 0, iterations, _rect.Height);
                    }
                    else
                    {
                        gradientFrame = new CGRect(position, _strokeWidth, iterations, _rect.Height - (2 * _strokeWidth));
                    }

                    var gradientLayer = new CAShapeLayer();

                    // A strip starting before the bar's start edge is drawn as a rounded strip at
                    // the start if it overshoots by at most 3 points; further out the layer gets
                    // no path and draws nothing.
                    if (position >= _rect.GetMinX())
                    {
                         gradientLayer.Path =  CGPath.FromRect(gradientFrame);
                    }
                    else if (Math.Abs(position) <= iterations)
                    {
                        // supplyLevel == 100 is always false here because UpdateLevel calls
                        // AddGradient only below 100, so this strip's far end is flat. E.g. width
                        // 200 and level 1 end at 2, giving positions 0, -3 and -6: a plain rect,
                        // this rounded strip, then no path.
                        gradientLayer.Path = CreateArcPathFromEndsOfRect(new CGRect(_rect.X, 0, iterations, _rect.Height), supplyLevel == 100);
                    }
                   

                    // Fill color at partial opacity lightens the bar's end toward the empty part
                    // of the gauge.
                    gradientLayer.FillColor = _fillColor.CGColor;
                    gradientLayer.Opacity = alpha[i];
                    
                    gradientLayer.LineWidth = 0;

                    // Moves the next strip one thickness further back from the bar's end.
                    gradientRange += iterations;

                    Layer.AddSublayer(gradientLayer);
                 }
            }
            else
            {
                // Same scheme along y: height 30 at level 50 ends at 15, with strips starting at
                // 13, 10 and 7.
                var xPos = (supplyLevel / 100.0) * _rect.Height;
                for (var i = 0; i < 3; i++)
                {
                    var position = xPos - gradientRange;

                    CGRect gradientFrame;
                    if (_color == Supply.Tricolor)
                    {
                        gradientFrame = new CGRect(0, position, _rect.Width, iterations);
                    }
                    else
                    {
                        // Single-color strips are inset by the stroke width on the left and right.
                        gradientFrame = new CGRect(_strokeWidth, position, _rect.Width - (2 * _strokeWidth), iterations);
                    }

                    var gradientLayer = new CAShapeLayer();

                    // Same overshoot rule, checked against the minY edge.
                    if (position >= _rect.GetMinY())
                    {
                        gradientLayer.Path = CGPath.FromRect(gradientFrame);
                    }
                    else if (Math.Abs(position) <= iterations)
                    {
                        gradientLayer.Path = CreateArcPathFromEndsOfRect(new CGRect(0, _rect.Y, _rect.Width, iterations), supplyLevel == 100);
                    }

                    gradientLayer.FillColor = _fillColor.CGColor;
                    gradientLayer.Opacity = alpha[i];
                   
                    gradientLayer.LineWidth = 0;

                    gradientRange += iterations;

                    Layer.AddSublayer(gradientLayer);
                } 

            }
        }

        /// <summary>
        /// Builds a closed path around rect, replacing its two ends along the orientation axis with
        /// quadratic curves pushed out by _controlPointDistance. The minX (or minY) end is always
        /// curved; both decides whether the maxX (or maxY) end is curved or a straight edge.
        /// </summary>
        private CGPath CreateArcPathFromEndsOfRect(CGRect rect, bool both = true)
        {
            var arcPath = new CGPath();

            if (_orientation == Orientation.Horizontal)
            {
                // Starts at the minX, minY corner, curves around the minX end to the maxY edge,
                // then runs along that edge.
                arcPath.MoveToPoint(rect.GetMinX(), rect.GetMinY());
                // The midpoint is the rect's own centre, so the curve stays symmetric wherever
                // the rect starts.
                arcPath.AddQuadCurveToPoint(rect.GetMinX() - _controlPointDistance, rect.GetMidY(), rect.GetMinX(), rect.GetMaxY());
                arcPath.AddLineToPoint(rect.GetMaxX(), rect.GetMaxY());
                if (both)
                {
                    // Far-end cap, mirroring the first one with its control point 10 points past
                    // maxX.
                    arcPath.AddQuadCurveToPoint(rect.GetMaxX() + _controlPointDistance, rect.GetMidY(), rect.GetMaxX(), rect.GetMinY());
                }
                else
                {
                    arcPath.AddLineToPoint(rect.GetMaxX(), rect.GetMinY());
                }
                    // Closes along the minY edge back to the start.
                    arcPath.AddLineToPoint(rect.GetMinX(), rect.GetMinY());
            }
            else
            {
                // Vertical runs up the minX side, across the maxY end, down the maxX side, then
                // around the minY end.
                arcPath.MoveToPoint(rect.GetMinX(), rect.GetMinY());
                arcPath.AddLineToPoint(rect.GetMinX(), rect.GetMaxY());
                if (both)
                {
                    // Same for X here: the control point sits at the rect's own horizontal centre.
                    arcPath.AddQuadCurveToPoint(rect.GetMidX(), rect.GetMaxY() + _controlPointDistance, rect.GetMaxX(), rect.GetMaxY());
                }
                else
                {
                    arcPath.AddLineToPoint(rect.GetMaxX(), rect.GetMaxY());
                }
                arcPath.AddLineToPoint(rect.GetMaxX(), rect.GetMinY());
                // The minY cap is always curved, whatever both says.
                arcPath.AddQuadCurveToPoint(rect.GetMidX(), rect.GetMinY() - _controlPointDistance, rect.GetMinX(), rect.GetMinY());

            }
            return arcPath;
        }
    }
}
