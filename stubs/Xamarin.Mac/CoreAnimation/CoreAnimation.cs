// Stands in for Xamarin.Mac (CoreAnimation): layers that keep their geometry, colours and
// sublayers, and animations that keep their values. Nothing is composited or animated.
using System;
using System.Collections.Generic;
using System.Linq;
using CoreGraphics;
using Foundation;
using ObjCRuntime;

namespace CoreAnimation
{
	public class CALayer : NSObject
	{
		readonly List<CALayer> sublayers = new List<CALayer> ();
		readonly Dictionary<string, CAAnimation> animations = new Dictionary<string, CAAnimation> ();
		CGRect bounds;
		CGPoint position;
		CGPoint anchorPoint = new CGPoint (0.5, 0.5);

		public CALayer () { }
		public CALayer (IntPtr handle) : base (handle) { }
		public CALayer (NSCoder coder) { }
		public CALayer (CALayer other)
		{
			bounds = other.bounds;
			position = other.position;
		}

		public static CALayer Create () => new CALayer ();

		public virtual CGRect Bounds { get => bounds; set => bounds = value; }
		public virtual CGPoint Position { get => position; set => position = value; }
		public virtual CGPoint AnchorPoint { get => anchorPoint; set => anchorPoint = value; }

		/// <summary>
		/// Transform is not applied here. In Core Animation, the frame of a transformed layer is
		/// the bounding box of its transformed bounds.
		/// </summary>
		public virtual CGRect Frame {
			get => new CGRect (position.X - bounds.Width * anchorPoint.X, position.Y - bounds.Height * anchorPoint.Y, bounds.Width, bounds.Height);
			set {
				bounds = new CGRect (bounds.Location, value.Size);
				position = new CGPoint (value.X + value.Width * anchorPoint.X, value.Y + value.Height * anchorPoint.Y);
			}
		}

		public virtual nfloat ZPosition { get; set; }
		public virtual CGColor BackgroundColor { get; set; }
		public virtual CGColor BorderColor { get; set; }
		public virtual nfloat BorderWidth { get; set; }
		public virtual nfloat CornerRadius { get; set; }
		public virtual bool MasksToBounds { get; set; }
		public virtual float Opacity { get; set; } = 1;
		public virtual bool Hidden { get; set; }
		public virtual CGColor ShadowColor { get; set; }
		public virtual float ShadowOpacity { get; set; }
		public virtual CGSize ShadowOffset { get; set; } = new CGSize (0, -3);
		public virtual nfloat ShadowRadius { get; set; } = 3;
		public virtual CGPath ShadowPath { get; set; }
		public virtual CGImage Contents { get; set; }
		public virtual nfloat ContentsScale { get; set; } = 1;
		public virtual string ContentsGravity { get; set; }
		public virtual CALayer Mask { get; set; }
		public virtual string Name { get; set; }
		public virtual CATransform3D Transform { get; set; } = CATransform3D.Identity;
		public virtual CGAffineTransform AffineTransform { get; set; } = CGAffineTransform.MakeIdentity ();
		public virtual NSObject WeakDelegate { get; set; }
		public virtual bool NeedsDisplayOnBoundsChange { get; set; }
		public virtual CALayer SuperLayer { get; private set; }

		public virtual CALayer [] Sublayers {
			get => sublayers.Count == 0 ? null : sublayers.ToArray ();
			set {
				foreach (var l in sublayers.ToArray ())
					l.RemoveFromSuperLayer ();
				foreach (var l in value ?? Array.Empty<CALayer> ())
					AddSublayer (l);
			}
		}

		public virtual void AddSublayer (CALayer layer) => InsertSublayer (layer, sublayers.Count);

		public virtual void InsertSublayer (CALayer layer, int index)
		{
			layer.RemoveFromSuperLayer ();
			sublayers.Insert (Math.Min (Math.Max (index, 0), sublayers.Count), layer);
			layer.SuperLayer = this;
		}

		public virtual void InsertSublayerBelow (CALayer layer, CALayer sibling) => InsertSublayer (layer, Math.Max (sublayers.IndexOf (sibling), 0));

		public virtual void InsertSublayerAbove (CALayer layer, CALayer sibling) => InsertSublayer (layer, sublayers.IndexOf (sibling) + 1);

		public virtual void RemoveFromSuperLayer ()
		{
			SuperLayer?.sublayers.Remove (this);
			SuperLayer = null;
		}

		public virtual void ReplaceSublayer (CALayer layer, CALayer with)
		{
			var i = sublayers.IndexOf (layer);
			if (i < 0)
				return;
			layer.RemoveFromSuperLayer ();
			InsertSublayer (with, i);
		}

		/// <summary>
		/// The animation object itself is kept, so later changes to it show up here, and nothing
		/// runs it. Core Animation copies the animation when it is added.
		/// </summary>
		public virtual void AddAnimation (CAAnimation animation, string key) => animations [key ?? Guid.NewGuid ().ToString ()] = animation;
		public virtual CAAnimation AnimationForKey (string key) => key != null && animations.TryGetValue (key, out var a) ? a : null;
		public virtual string [] AnimationKeys => animations.Count == 0 ? null : animations.Keys.ToArray ();
		public virtual void RemoveAnimation (string key) => animations.Remove (key);
		public virtual void RemoveAllAnimations () => animations.Clear ();

		/// <summary>
		/// These do nothing, so Display, DrawInContext and LayoutSublayers are never called back,
		/// and RenderInContext draws nothing. Core Animation calls them after SetNeedsDisplay or
		/// SetNeedsLayout.
		/// </summary>
		public virtual void SetNeedsDisplay () { }
		public virtual void SetNeedsLayout () { }
		public virtual void LayoutIfNeeded () { }
		public virtual void LayoutSublayers () { }
		public virtual void DisplayIfNeeded () { }
		public virtual void Display () { }
		public virtual void DrawInContext (CGContext ctx) { }
		public virtual void RenderInContext (CGContext ctx) { }
	}

	public class CAShapeLayer : CALayer
	{
		public static readonly NSString CapButt = new NSString ("butt");
		public static readonly NSString CapRound = new NSString ("round");
		public static readonly NSString CapSquare = new NSString ("square");
		public static readonly NSString JoinMiter = new NSString ("miter");
		public static readonly NSString JoinRound = new NSString ("round");

		public CAShapeLayer () { }
		public CAShapeLayer (IntPtr handle) : base (handle) { }

		public virtual CGPath Path { get; set; }
		public virtual CGColor FillColor { get; set; } = new CGColor (0, 0, 0, 1);
		public virtual CGColor StrokeColor { get; set; }
		public virtual nfloat LineWidth { get; set; } = 1;
		public virtual NSString LineCap { get; set; } = CapButt;
		public virtual NSString LineJoin { get; set; } = JoinMiter;
		public virtual NSNumber [] LineDashPattern { get; set; }
		public virtual nfloat StrokeStart { get; set; }
		public virtual nfloat StrokeEnd { get; set; } = 1;
		public virtual string FillRule { get; set; }
	}

	public class CAGradientLayer : CALayer
	{
		public CAGradientLayer () { }
		public CAGradientLayer (IntPtr handle) : base (handle) { }

		public virtual CGColor [] Colors { get; set; }
		public virtual NSNumber [] Locations { get; set; }
		public virtual CGPoint StartPoint { get; set; } = new CGPoint (0.5, 0);
		public virtual CGPoint EndPoint { get; set; } = new CGPoint (0.5, 1);
		public virtual string Type { get; set; }
	}

	public class CATextLayer : CALayer
	{
		public virtual NSObject String { get; set; }
		public virtual nfloat FontSize { get; set; } = 36;
		public virtual CGColor ForegroundColor { get; set; }
	}

	public class CAMediaTimingFunction : NSObject
	{
		public static readonly NSString Linear = new NSString ("linear");
		public static readonly NSString EaseIn = new NSString ("easeIn");
		public static readonly NSString EaseOut = new NSString ("easeOut");
		public static readonly NSString EaseInEaseOut = new NSString ("easeInEaseOut");
		public static readonly NSString Default = new NSString ("default");

		CAMediaTimingFunction (string name) { Name = name; }
		public string Name { get; }
		public static CAMediaTimingFunction FromName (NSString name) => new CAMediaTimingFunction (name);
	}

	public class CAAnimation : NSObject
	{
		public static readonly NSString AnimationLinear = new NSString ("linear");
		public static readonly NSString AnimationDescrete = new NSString ("discrete");
		public static readonly NSString AnimationPaced = new NSString ("paced");
		public static readonly NSString AnimationCubic = new NSString ("cubic");
		public static readonly NSString TransitionFade = new NSString ("fade");

		public virtual double Duration { get; set; }
		public virtual double BeginTime { get; set; }
		public virtual float RepeatCount { get; set; }
		public virtual double RepeatDuration { get; set; }
		public virtual bool AutoReverses { get; set; }
		public virtual bool RemovedOnCompletion { get; set; } = true;
		public virtual string FillMode { get; set; }
		public virtual CAMediaTimingFunction TimingFunction { get; set; }
		public virtual NSObject WeakDelegate { get; set; }
		/// <summary>
		/// Adding an animation to a layer raises neither event here. In Core Animation they fire
		/// when the animation starts and stops.
		/// </summary>
		public event EventHandler AnimationStarted;
		public event EventHandler<CAAnimationStateEventArgs> AnimationStopped;
		internal void Started () => AnimationStarted?.Invoke (this, EventArgs.Empty);
		internal void Stopped (bool finished) => AnimationStopped?.Invoke (this, new CAAnimationStateEventArgs (finished));
	}

	public class CAAnimationStateEventArgs : EventArgs
	{
		public CAAnimationStateEventArgs (bool finished) { Finished = finished; }
		public bool Finished { get; set; }
	}

	public class CAPropertyAnimation : CAAnimation
	{
		public virtual string KeyPath { get; set; }
		public virtual bool Additive { get; set; }
		public virtual bool Cumulative { get; set; }
	}

	public class CABasicAnimation : CAPropertyAnimation
	{
		public static CABasicAnimation FromKeyPath (string path) => new CABasicAnimation { KeyPath = path };
		public virtual NSObject From { get; set; }
		public virtual NSObject To { get; set; }
		public virtual NSObject By { get; set; }
	}

	public class CAKeyFrameAnimation : CAPropertyAnimation
	{
		public static CAKeyFrameAnimation FromKeyPath (string path) => new CAKeyFrameAnimation { KeyPath = path };
		public virtual NSObject [] Values { get; set; }
		public virtual NSNumber [] KeyTimes { get; set; }
		public virtual CGPath Path { get; set; }
		public virtual string CalculationMode { get; set; }
		public virtual CAMediaTimingFunction [] TimingFunctions { get; set; }
		public virtual void SetValues (NSObject [] values) => Values = values;
		/// <summary>
		/// The images are ignored and Values stays as it was. Xamarin.Mac stores them as the
		/// values.
		/// </summary>
		public virtual void SetValues (CGImage [] values) { }
	}

	public static class CATransaction
	{
		public static double AnimationDuration { get; set; }
		public static bool DisableActions { get; set; }
		/// <summary>
		/// Begin and Commit do nothing, and CompletionBlock is never called. Core Animation calls
		/// it once the transaction's animations finish.
		/// </summary>
		public static void Begin () { }
		public static void Commit () { }
		public static void Flush () { }
		public static Action CompletionBlock { get; set; }
	}

	public struct CATransform3D
	{
		public nfloat m11, m12, m13, m14, m21, m22, m23, m24, m31, m32, m33, m34, m41, m42, m43, m44;
		public static readonly CATransform3D Identity = new CATransform3D { m11 = 1, m22 = 1, m33 = 1, m44 = 1 };
		public bool IsIdentity => Equals (Identity);
		/// <summary>
		/// Only z is read. Any non-zero z rotates about the z axis, and any other axis gives
		/// Identity. Core Animation rotates about the normalised (x, y, z) axis.
		/// </summary>
		public static CATransform3D MakeRotation (nfloat angle, nfloat x, nfloat y, nfloat z)
		{
			var c = (nfloat) Math.Cos (angle);
			var s = (nfloat) Math.Sin (angle);
			var t = Identity;
			if (z != 0) { t.m11 = c; t.m12 = s; t.m21 = -s; t.m22 = c; }
			return t;
		}
		public static CATransform3D MakeScale (nfloat sx, nfloat sy, nfloat sz) => new CATransform3D { m11 = sx, m22 = sy, m33 = sz, m44 = 1 };
		public static CATransform3D MakeTranslation (nfloat tx, nfloat ty, nfloat tz) { var t = Identity; t.m41 = tx; t.m42 = ty; t.m43 = tz; return t; }
	}
}

namespace CoreGraphics
{
	public struct CGAffineTransform
	{
		public nfloat xx, yx, xy, yy, x0, y0;

		public CGAffineTransform (nfloat xx, nfloat yx, nfloat xy, nfloat yy, nfloat x0, nfloat y0)
		{
			this.xx = xx; this.yx = yx; this.xy = xy; this.yy = yy; this.x0 = x0; this.y0 = y0;
		}

		public static CGAffineTransform MakeIdentity () => new CGAffineTransform (1, 0, 0, 1, 0, 0);
		public static CGAffineTransform MakeRotation (nfloat angle) => new CGAffineTransform ((nfloat) Math.Cos (angle), (nfloat) Math.Sin (angle), (nfloat) (-Math.Sin (angle)), (nfloat) Math.Cos (angle), 0, 0);
		public static CGAffineTransform MakeScale (nfloat sx, nfloat sy) => new CGAffineTransform (sx, 0, 0, sy, 0, 0);
		public static CGAffineTransform MakeTranslation (nfloat tx, nfloat ty) => new CGAffineTransform (1, 0, 0, 1, tx, ty);
		public bool IsIdentity => xx == 1 && yx == 0 && xy == 0 && yy == 1 && x0 == 0 && y0 == 0;
		public CGPoint TransformPoint (CGPoint point) => new CGPoint (xx * point.X + xy * point.Y + x0, yx * point.X + yy * point.Y + y0);
	}
}
