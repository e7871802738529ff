/*
 * Plays the bundled spinner.gif as a looping animation on an image view: Initialize decodes the
 * GIF's frames and attaches a discrete keyframe animation of the layer contents. Starting and
 * stopping only toggles Hidden, so the animation stays attached throughout. A control-shift right
 * click raises DisplayHiddenFeature.
 */
using System;
using System.Collections.Generic;
using AppKit;
using CoreAnimation;
using CoreGraphics;
using Foundation;
using ImageIO;
using ObjCRuntime;
 

namespace Gotham_CustomControls
{
	[Register ("ProgressIndicator")]
	public class ProgressIndicator : NSImageView
	{
		public event EventHandler<EventArgs> DisplayHiddenFeature = (c, d) => { };

		public ProgressIndicator ()
		{
			Initialize ();
		}

		public ProgressIndicator (CGRect frame) : base (frame)
		{
			Initialize ();
		}

		public ProgressIndicator (IntPtr handle) : base (handle)
		{
			Initialize ();
		}

		[Export ("initWithCoder:")]
		public ProgressIndicator (NSCoder coder) : base (coder)
		{
			Initialize ();
		}

		public virtual void Initialize ()
		{
			// Expects spinner.gif among the main bundle's image resources.
			CGImageSource source = CGImageSource.FromData(NSData.FromFile(NSBundle.MainBundle.PathForImageResource("spinner.gif")));
			CreateGifImageView (source);
		}

		private NSImageView CreateGifImageView (CGImageSource imageSource)
		{
			// Calculate total frames of one loop
			// Create values
			int frameCount = (int)imageSource.ImageCount;
			var frameValues = new List<NSObject>(frameCount);
			var cgImages = new List<CGImage>(frameCount);
			var frameDurations = new List<double>(frameCount);
			double totalLoopTime = 0.0f;
			for (int i = 0; i < frameCount; i++)
			{
				var imageRef = imageSource.CreateImage(i, null);
				cgImages.Add(imageRef);
				frameValues.Add(NSObject.FromObject(imageRef));
				NSObject frameProperties = imageSource.GetProperties(i, null).Dictionary["{GIF}"];
				frameProperties.ValueForKey(new NSString("DelayTime"));
				frameProperties.Dispose();
				// Every frame uses a fixed duration of 70ms
				double frameDurration = 0.07;
				frameDurations.Add(frameDurration);
				// totalLoopTime ends as 0.07 times the frame count, e.g. 0.28 seconds for 4
				// frames.
				totalLoopTime = totalLoopTime + frameDurration;
				imageRef.Dispose();
			}

			// Create frame timing values
			var keyTimes = new List<NSNumber>(frameCount);
			var tmptimes = new List<double>(frameCount);
			NSNumber tmptime = 0.0f;
			double duratime = 0.0;
			for (int i = 0; i < frameCount; i++)
			{

				if (i != 0)
				{
					double frameDurration = frameDurations[i - 1];
					// Each key time is the previous one plus that frame's share of the loop, so
					// with 4 equal frames the times run 0, 0.25, 0.5, 0.75 as fractions of
					// Duration.
					tmptime = new NSNumber(duratime = (tmptimes[i - 1] + frameDurration / totalLoopTime));
				}
				tmptimes.Add(duratime);
				keyTimes.Add(tmptime);
			}

			// Create animation
			NSObject gifProperties = imageSource.GetProperties(null).Dictionary["{GIF}"];
			// Reads the file-level GIF loop count; a GIF with no LoopCount entry gives a null
			// value here and the parse throws. Zero or less, the GIF convention for endless
			// looping, maps to repeating forever below.
			float gifLoopCount = float.Parse(gifProperties.ValueForKey(new NSString("LoopCount")).ToString());
			CAKeyFrameAnimation animation = new CAKeyFrameAnimation();
			animation.KeyPath = "contents";

			if (gifLoopCount <= 0)
				animation.RepeatCount = float.MaxValue;
			else 
				animation.RepeatCount = gifLoopCount;
			gifProperties.Dispose();
			// Discrete mode shows each frame unchanged until the next key time instead of blending
			// between frames.
			animation.CalculationMode = CAAnimation.AnimationDescrete;
			animation.Values = frameValues.ToArray();
			animation.Duration = totalLoopTime;
			animation.KeyTimes = keyTimes.ToArray();
			// Keeping the animation after completion holds the last frame on screen once a finite
			// loop count runs out.
			animation.RemovedOnCompletion = false;

			WantsLayer = true;
			Layer.RemoveAllAnimations();
			Layer.AddAnimation(animation, "contents");
			animation.Dispose();

			return this;
		}

		public void StartAnimation(NSObject sender) 
		{
			Hidden = false;
		}

		public void StopAnimation(NSObject sender)
		{
			Hidden = true;
		}

		public void RemoveSpinner() 
		{
			Hidden = true;
			RemoveFromSuperview ();
		}

		public override void RightMouseUp(NSEvent mouseEvent)
		{
			base.RightMouseUp(mouseEvent);
			var modifiers = mouseEvent.ModifierFlags;
			// Both control and shift must be held; other modifier keys may also be down.
			if (((NSEventModifierMask)modifiers & NSEventModifierMask.ControlKeyMask) == NSEventModifierMask.ControlKeyMask && ((NSEventModifierMask)modifiers & NSEventModifierMask.ShiftKeyMask) == NSEventModifierMask.ShiftKeyMask)
			    	DisplayHiddenFeature(this, EventArgs.Empty);
		}
	}
}
