/*
 * Shows a welcome screen whose title, description and button text come from the Welcome resource
 * module, then plays a one-time animation of square image tiles on a 4×4 grid. ViewDidLoad hides
 * the tiles; on the first appearance PrepViews computes the grid from the current view sizes and
 * stacks the tiles on their start cells. AnimStep1 then starts a chain in which each step's
 * completion handler starts the next, ending with the welcome text and the Get Started button
 * fading in. Every placement goes through PositionFromXIndex/PositionFromYIndex, which read the
 * fields set by CalcTilePositioningInView, so that method must run before any SetView or MoveView.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AppKit;
using CoreGraphics;
using Foundation;
using Gotham_Common;
using Gotham_CustomControls;
using HPResourceInstance.Abstractions;

namespace Gotham_Mac
{
	[Register ("SplashViewController")]
	public class SplashViewController : BaseViewController
    {

        #region Tile animation positioning definitions

        /// <summary>
        /// Grid cell indices for both axes: callers pass iXA–iXD (0–3) for x and y alike, and only
        /// the integer value is used. iXStart and iYStart share the value 2 with iXC.
        /// </summary>
        enum TileIndex
        {
            iXA = 0, iXB = 1, iXC = 2, iXD = 3,
            iXStart = 2,
            iYStart = 2, iY1 = 0, iY2 = 1, iY3 = 2, iY4 = 3
        }

        /// <summary>
        /// Width of TileA3 in points, also used as the tile height because SetView makes every tile
        /// square.
        /// </summary>
        double _tileWidth;
        /// <summary>
        /// Gap between neighbouring cells, set to 10 in CalcTilePositioningInView.
        /// </summary>
        double _interTileWidth;
        /// <summary>
        /// X origin of grid column 0, chosen so that column C is centred horizontally in
        /// EnclosingAnimationView.
        /// </summary>
        double _animXOffset;
        /// <summary>
        /// Y origin of the grid slot nearest the origin, chosen so that row C is centred vertically
        /// and then shifted by kAnimTilesVertOffset.
        /// </summary>
        double _animYOffset;
        const double kAnimTilesVertOffset = 40.0;     // vertical offset of tile animation area from welcome text

#endregion

        #region Constructors

        // Called when created from unmanaged code
        public SplashViewController (nint handle) : base (handle)
        {
            Initialize ();
        }

        // Called when created directly from a XIB file
        [Export ("initWithCoder:")]
        public SplashViewController (NSCoder coder) : base (coder)
        {
            Initialize ();
        }

        // Shared initialization code
        void Initialize ()
        {
            // Places the title between two flexible spaces, which centres it in the toolbar.
            ToolbarItems = new List<ToolbarItem> { ToolbarItem.NSToolbarFlexibleSpaceItem, ToolbarItem.Title, ToolbarItem.NSToolbarFlexibleSpaceItem };
        }

        public override void ViewDidLoad ()
        {
            base.ViewDidLoad();

            // The same Welcome resource instance supplies all three strings below.
            var cResource = ResourceModule.GetRegisteredInstance(ResourceModuleId.Welcome);
            WelcomeMainTitle.StringValue = cResource.GetString("WelcomeMainTitleNew.Text");
            WelcomeMainDescription.StringValue = cResource.GetString("WelcomeMainDescriptionNew.Text");
            GetStartedButton.Title = cResource.GetString("GetStarted.Content");


            // Do any additional setup after loading the view.
            ViewIsShown(TileA3, false);
            // Hiding works by setting alpha to 0 through ViewIsShown, so the later FadeView and
            // ViewIsShown(true) calls can bring each tile back. TileC3a is not hidden here;
            // SetupLayerStuffForView hides it in PrepViews.
            ViewIsShown(TileB2, false);
            ViewIsShown(TileB3, false);
            ViewIsShown(TileB4, false);
            ViewIsShown(TileC1, false);
            ViewIsShown(TileC2, false);
            ViewIsShown(TileC3, false);
            ViewIsShown(TileC4, false);
            ViewIsShown(TileD1, false);
            ViewIsShown(TileD2, false);
            ViewIsShown(TileD3, false);
        }

        public override void ViewWillAppear ()
		{
			base.ViewWillAppear ();
		}

		public override void ViewDidAppear ()
		{
			base.ViewDidAppear ();

            // The flag is static, so the animation runs only on the first appearance of any
            // instance. On any later appearance, even of a new controller, PrepViews and AnimStep1
            // are skipped and the tiles hidden in ViewDidLoad stay hidden. The layout runs here
            // rather than in ViewDidLoad, and it reads the current bounds of TileA3 and
            // EnclosingAnimationView.
            if (!_viewIsShown)
            {
                _viewIsShown = true;
                PrepViews();
                AnimStep1();
            }
		}

        void PrepViews()
        {
            // Must come first: SetView below reads the tile width and offsets that this call sets.
            CalcTilePositioningInView();

            // Also sets alpha to 0 on the welcome text and the button; AnimStep8 and AnimStep9
            // fade them back in.
            SetupLayerStuffForView(WelcomeText_View);
            SetupLayerStuffForView(GetStartedButton);
            SetupLayerStuffForView(TileA3);
            SetupLayerStuffForView(TileB2);
            SetupLayerStuffForView(TileB4);
            SetupLayerStuffForView(TileC1);
            SetupLayerStuffForView(TileD1);
            SetupLayerStuffForView(TileD2);

            SetupLayerStuffForView(TileB3);
            SetupLayerStuffForView(TileC2);
            SetupLayerStuffForView(TileC4);
            SetupLayerStuffForView(TileD3);
            SetupLayerStuffForView(TileC3);
            SetupLayerStuffForView(TileC3a);

            // The four inner tiles and both centre tiles start stacked on cell (C,C).
            SetView(TileB3, TileIndex.iXC, TileIndex.iXC);
            SetView(TileC2, TileIndex.iXC, TileIndex.iXC);
            SetView(TileC3, TileIndex.iXC, TileIndex.iXC);
            SetView(TileC3a, TileIndex.iXC, TileIndex.iXC);
            SetView(TileC4, TileIndex.iXC, TileIndex.iXC);
            SetView(TileD3, TileIndex.iXC, TileIndex.iXC);
            
            // The six outer tiles start on (B,C) or (C,B), the cells that TileB3 and TileC2 reach
            // in step 2, so they appear to emerge from those tiles in step 3.
            SetView(TileB2, TileIndex.iXB, TileIndex.iXC);
            SetView(TileA3, TileIndex.iXB, TileIndex.iXC);
            SetView(TileB4, TileIndex.iXB, TileIndex.iXC);
            SetView(TileC1, TileIndex.iXC, TileIndex.iXB);
            SetView(TileD1, TileIndex.iXC, TileIndex.iXB);
            SetView(TileD2, TileIndex.iXC, TileIndex.iXB);
        }

        /// <summary>
        /// Example: tiles 60 wide in a 400×300 view. _animXOffset = 200 − (150 + 20) = 30, and
        /// column C (index 2) starts at 30 + 2·70 = 170, so its centre at 200 is the view centre.
        /// _animYOffset = 150 − (90 + 10) + 40 = 90, and row C starts at 90 + 1·70 = 160, so its
        /// centre at 190 is 40 above the middle.
        /// </summary>
        void CalcTilePositioningInView()
        {
            CGSize tileSize = TileA3.Bounds.Size;
            _tileWidth = tileSize.Width;
            _interTileWidth = 10;
            CGSize encViewSize = EnclosingAnimationView.Bounds.Size;
            double animDestXOffset = encViewSize.Width / 2.0;
            double animDestYOffset = encViewSize.Height / 2.0;

            _animXOffset = animDestXOffset - (2.5 * _tileWidth + 2.0 * _interTileWidth);
            _animYOffset = animDestYOffset - (1.5 * _tileWidth + 1.0 * _interTileWidth) + kAnimTilesVertOffset;
        }

        /// <summary>
        /// Makes the view layer-backed so that the Animator changes to frame and alpha animate, and
        /// redraws its content only when display is requested, not on every frame change. Then
        /// hides the view.
        /// </summary>
        void SetupLayerStuffForView(NSView aView)
        {
            aView.WantsLayer = true;
            aView.LayerContentsRedrawPolicy = NSViewLayerContentsRedrawPolicy.OnSetNeedsDisplay;
            ViewIsShown(aView, false);
        }

        void ViewIsShown(NSView aView, bool shown)
        {
            aView.AlphaValue = shown ? 1.0f : 0.0f;
        }

        /// <summary>
        /// Each step is one tile plus one gap. With the example numbers, column D (3) is at 30 +
        /// 3·70 = 240.
        /// </summary>
        double PositionFromXIndex(TileIndex ix)
        {
            return _animXOffset + (int)ix * (_interTileWidth + _tileWidth);
        }

        double PositionFromYIndex(TileIndex iy)
        {
            // Rows are counted from the far end: index 0 gets the largest offset (3 steps) and
            // index 3 sits at _animYOffset. In an unflipped superview this puts row A at the top
            // and row D at the bottom.
            return _animYOffset + (3 - (int)iy) * (_interTileWidth + _tileWidth);
        }

        /// <summary>
        /// Snaps a tile, without animation, to a square of the tile width whose origin is the given
        /// cell. It is used both to lay out the start positions and to reset tiles before a step
        /// reveals them.
        /// </summary>
        void SetView(NSView aView, TileIndex ix, TileIndex iy)
        {
            CGRect nuFrame = new CGRect(0.0, 0.0, _tileWidth, _tileWidth);
            aView.Bounds = nuFrame;
            CGPoint oldPoint = aView.Frame.Location;

            double xPos = PositionFromXIndex(ix);
            double yPos = PositionFromYIndex(iy);
            CGPoint nuPoint = new CGPoint(xPos, yPos);
            aView.SetFrameOrigin(nuPoint);
            oldPoint = aView.Frame.Location;
        }

        /// <summary>
        /// Animates only the frame origin to the given cell and keeps the current size. Callers in
        /// one step pass the same duration and give a completion only on the last call, so that
        /// single handler marks the end of the whole group.
        /// </summary>
        void MoveView(NSView aView, TileIndex ix, TileIndex iy, double secs, Action completionHandler)
        {
            double xPos = PositionFromXIndex(ix);
            double yPos = PositionFromYIndex(iy);
            CGPoint nuPoint = new CGPoint(xPos, yPos);
            var nuFrame = aView.Frame;
            nuFrame.Location = nuPoint;
            NSAnimationContext.RunAnimation(
                (context) =>
                {
                    context.Duration = secs;
                    aView.Animator.Frame = nuFrame;
                },
                () =>
                {
                    // A null handler ends the chain at that call; the other moves in the group
                    // simply finish on their own.
                    if (completionHandler != null) {
                        completionHandler();
                    }
                }
            );
        }

        /// <summary>
        /// Animates alpha to iAlpha over secs. Several steps use a fade of TileC3a only for its
        /// completion, to make a timed pause before the next step.
        /// </summary>
        void FadeView(NSView aView, float iAlpha, double secs, Action completionHandler)
        {
            NSAnimationContext.RunAnimation(
                (context) =>
                {
                    context.Duration = secs;
                    aView.Animator.AlphaValue = iAlpha;
                },
                () =>
                {
                    if (completionHandler != null) {
                        completionHandler();
                    }
                }
            );
        }

        /// <summary>
        /// Inflate grows the frame by iNuZoomFactor·width on each side while keeping its centre.
        /// For a 60-wide tile and a factor of 2.0 it grows by 120 per side to 300 wide, and alpha
        /// is animated at the same time.
        /// </summary>
        void ZoomFadeView(NSView aView, double iNuZoomFactor, float iAlpha, double secs, Action completionHandler)
        {
            double width = aView.Bounds.Size.Width;
            CGRect nuFrame = aView.Frame;
            nuFrame.Inflate(iNuZoomFactor * width, iNuZoomFactor * width);
            NSAnimationContext.RunAnimation(
                (context) =>
                {
                    context.Duration = secs;
                    aView.Animator.Frame = nuFrame;
                    aView.Animator.AlphaValue = iAlpha;
                },
                () =>
                {
                    if (completionHandler != null) {
                        completionHandler();
                    }
                }
            );
        }

        /// <summary>
        /// Shared by all instances and never reset here; ViewDidAppear reads it to run the
        /// animation once.
        /// </summary>
        static bool _viewIsShown;

        /// <summary>
        /// Step 1 fades the centre tile in over 0.2 s.
        /// </summary>
        void AnimStep1()
        {
            SetView(TileC3, TileIndex.iXC, TileIndex.iXC);
            double animSpeed = 0.2;
            FadeView(TileC3, 1.0f, animSpeed, () => {
                AnimStep2();
            });
        }

        /// <summary>
        /// Step 2 reveals four tiles stacked on the centre and slides them to the four neighbouring
        /// cells, forming a plus. TileD3's completion starts the next step.
        /// </summary>
        void AnimStep2()
        {
            SetView(TileC2, TileIndex.iXC, TileIndex.iXC);
            SetView(TileB3, TileIndex.iXC, TileIndex.iXC);
            SetView(TileC4, TileIndex.iXC, TileIndex.iXC);
            SetView(TileD3, TileIndex.iXC, TileIndex.iXC);

            ViewIsShown(TileC2, true);
            ViewIsShown(TileB3, true);
            ViewIsShown(TileC4, true);
            ViewIsShown(TileD3, true);

            double animSpeed = 0.3;
            MoveView(TileC2, TileIndex.iXC, TileIndex.iXB, animSpeed, null);
            MoveView(TileB3, TileIndex.iXB, TileIndex.iXC, animSpeed, null);
            MoveView(TileC4, TileIndex.iXC, TileIndex.iXD, animSpeed, null);
            MoveView(TileD3, TileIndex.iXD, TileIndex.iXC, animSpeed, () => {
                AnimStep2Pause();
            });
        }

        /// <summary>
        /// Brings the centre overlay to a faint 0.1 alpha; the 0.1 s fade works as a short pause.
        /// </summary>
        void AnimStep2Pause()
        {
            double animSpeed = 0.1;
            FadeView(TileC3a, 0.1f, animSpeed, () => {
                AnimStep3();
            });
        }

        /// <summary>
        /// Step 3 resets the six outer tiles to their start cells, reveals them, and slides them
        /// out to (B,B), (A,C), (B,D), (C,A), (D,A) and (D,B).
        /// </summary>
        void AnimStep3()
        {
            SetView(TileB2, TileIndex.iXB, TileIndex.iXC);
            SetView(TileA3, TileIndex.iXB, TileIndex.iXC);
            SetView(TileB4, TileIndex.iXB, TileIndex.iXC);
            SetView(TileC1, TileIndex.iXC, TileIndex.iXB);
            SetView(TileD1, TileIndex.iXC, TileIndex.iXB);
            SetView(TileD2, TileIndex.iXC, TileIndex.iXB);

            ViewIsShown(TileB2, true);
            ViewIsShown(TileA3, true);
            ViewIsShown(TileB4, true);
            ViewIsShown(TileC1, true);
            ViewIsShown(TileD1, true);
            ViewIsShown(TileD2, true);

            double animSpeed = 0.3;
            MoveView(TileB2, TileIndex.iXB, TileIndex.iXB, animSpeed, null);
            MoveView(TileA3, TileIndex.iXA, TileIndex.iXC, animSpeed, null);
            MoveView(TileB4, TileIndex.iXB, TileIndex.iXD, animSpeed, null);
            MoveView(TileC1, TileIndex.iXC, TileIndex.iXA, animSpeed, null);
            MoveView(TileD1, TileIndex.iXD, TileIndex.iXA, animSpeed, null);
            MoveView(TileD2, TileIndex.iXD, TileIndex.iXB, animSpeed, () => {
                AnimStep3Pause();
            });
        }

        /// <summary>
        /// A one-second fade of the overlay to 0 holds the full pattern on screen before it
        /// collapses.
        /// </summary>
        void AnimStep3Pause()
        {
            double animSpeed = 1.0;
            FadeView(TileC3a, 0.0f, animSpeed, () => {
                AnimStep4();
            });
        }

        /// <summary>
        /// Step 4 slides the six outer tiles back to their start cells, under TileB3 and TileC2.
        /// </summary>
        void AnimStep4()
        {
            double animSpeed = 0.3;
            MoveView(TileB2, TileIndex.iXB, TileIndex.iXC, animSpeed, null);
            MoveView(TileA3, TileIndex.iXB, TileIndex.iXC, animSpeed, null);
            MoveView(TileB4, TileIndex.iXB, TileIndex.iXC, animSpeed, null);
            MoveView(TileC1, TileIndex.iXC, TileIndex.iXB, animSpeed, null);
            MoveView(TileD1, TileIndex.iXC, TileIndex.iXB, animSpeed, null);
            MoveView(TileD2, TileIndex.iXC, TileIndex.iXB, animSpeed, () => {
                AnimStep4Pause();
            });
        }

        /// <summary>
        /// A short 0.1 s fade of the overlay, as in step 2's pause, before the inner ring
        /// collapses.
        /// </summary>
        void AnimStep4Pause()
        {
            double animSpeed = 0.1;
            FadeView(TileC3a, 0.1f, animSpeed, () => {
                AnimStep5();
            });
        }

        /// <summary>
        /// The outer tiles are hidden instantly, because they now sit on TileB3 and TileC2. Then
        /// the four inner tiles return to the centre.
        /// </summary>
        void AnimStep5()
        {
            ViewIsShown(TileB2, false);
            ViewIsShown(TileA3, false);
            ViewIsShown(TileB4, false);
            ViewIsShown(TileC1, false);
            ViewIsShown(TileD1, false);
            ViewIsShown(TileD2, false);

            double animSpeed = 0.3;
            MoveView(TileC2, TileIndex.iXC, TileIndex.iXC, animSpeed, null);
            MoveView(TileB3, TileIndex.iXC, TileIndex.iXC, animSpeed, null);
            MoveView(TileC4, TileIndex.iXC, TileIndex.iXC, animSpeed, null);
            MoveView(TileD3, TileIndex.iXC, TileIndex.iXC, animSpeed, () => {
                AnimStep5Pause();
            });
        }

        /// <summary>
        /// TileC3 is already at alpha 1 from step 1, so its fade only times a 1.1 s wait while the
        /// overlay rises to 0.5.
        /// </summary>
        void AnimStep5Pause()
        {
            ViewIsShown(TileC2, false);
            ViewIsShown(TileB3, false);
            ViewIsShown(TileC4, false);
            ViewIsShown(TileD3, false);

            double animSpeed = 1.1;
            FadeView(TileC3a, 0.5f, animSpeed, null);
            FadeView(TileC3, 1.0f, animSpeed, () => {
                AnimStep6();
            });
        }

        /// <summary>
        /// TileC3 grows and fades out over 1.6 s, but the chain moves on after the overlay's 0.8 s
        /// fade. The zoom therefore keeps running through the 0.5 s pause and into step 7.
        /// </summary>
        void AnimStep6()
        {
            double animSpeed = 0.8;
            ZoomFadeView(TileC3, 2.0, 0.0f, animSpeed * 2.0, null);
            FadeView(TileC3a, 0.9f, animSpeed, () => {
                AnimStep6Pause();
            });
        }

        void AnimStep6Pause()
        {
            double animSpeed = 0.5;
            FadeView(TileC3a, 1.0f, animSpeed, () => {
                AnimStep7();
            });
        }

        /// <summary>
        /// Slides the overlay tile from (C,C) to row B.
        /// </summary>
        void AnimStep7()
        {
            double animSpeed = 0.7;
            MoveView(TileC3a, TileIndex.iXC, TileIndex.iXB, animSpeed, () => {
                AnimStep8();
            });
        }

        /// <summary>
        /// Fades in the welcome text, which PrepViews hid.
        /// </summary>
        void AnimStep8()
        {
            double animSpeed = 0.93;
            FadeView(WelcomeText_View, 1.0f, animSpeed, () => {
                AnimStep9();
            });
        }

        /// <summary>
        /// Final step: the button fades in and nothing follows.
        /// </summary>
        void AnimStep9()
        {
            double animSpeed = 0.3;
            FadeView(GetStartedButton, 1.0f, animSpeed, null);
        }

        #endregion

        /// <summary>
        /// Outlets connected from the XIB. The bounds of EnclosingAnimationView set the centre of
        /// the grid, and the bounds of TileA3 set the tile size.
        /// </summary>
        [Outlet] NSView EnclosingAnimationView { get; set; }
        [Outlet] BlueButtonWithText GetStartedButton { get; set; }
        [Outlet] NSImageView TileA3 { get; set; }
        [Outlet] NSImageView TileB2 { get; set; }
        [Outlet] NSImageView TileB3 { get; set; }
        [Outlet] NSImageView TileB4 { get; set; }
        [Outlet] NSImageView TileC1 { get; set; }
        [Outlet] NSImageView TileC2 { get; set; }
        [Outlet] NSImageView TileC3 { get; set; }
        [Outlet] NSImageView TileC3a { get; set; }
        [Outlet] NSImageView TileC4 { get; set; }
        [Outlet] NSImageView TileD1 { get; set; }
        [Outlet] NSImageView TileD2 { get; set; }
        [Outlet] NSImageView TileD3 { get; set; }
        [Outlet] NSTextField WelcomeMainDescription { get; set; }
        [Outlet] NSTextField WelcomeMainTitle { get; set; }
        [Outlet] NSView WelcomeText_View { get; set; }

        [Action ("OnNext_Click:")]
        void OnNext_Click (NSObject sender)
        {
        }

        /// <summary>
        /// Disposes each outlet wrapper and clears its reference. The null checks let a second call
        /// pass over outlets already released.
        /// </summary>
        void ReleaseDesignerOutlets ()
        {
            if (EnclosingAnimationView != null) {
                EnclosingAnimationView.Dispose ();
                EnclosingAnimationView = null;
            }

            if (TileA3 != null) {
                TileA3.Dispose ();
                TileA3 = null;
            }

            if (TileB2 != null) {
                TileB2.Dispose ();
                TileB2 = null;
            }

            if (TileB3 != null) {
                TileB3.Dispose ();
                TileB3 = null;
            }

            if (TileB4 != null) {
                TileB4.Dispose ();
                TileB4 = null;
            }

            if (TileC1 != null) {
                TileC1.Dispose ();
                TileC1 = null;
            }

            if (TileC2 != null) {
                TileC2.Dispose ();
                TileC2 = null;
            }

            if (TileC3 != null) {
                TileC3.Dispose ();
                TileC3 = null;
            }

            if (TileC3a != null) {
                TileC3a.Dispose ();
                TileC3a = null;
            }

            if (TileC4 != null) {
                TileC4.Dispose ();
                TileC4 = null;
            }

            if (TileD1 != null) {
                TileD1.Dispose ();
                TileD1 = null;
            }

            if (TileD2 != null) {
                TileD2.Dispose ();
                TileD2 = null;
            }

            if (TileD3 != null) {
                TileD3.Dispose ();
                TileD3 = null;
            }

            if (WelcomeText_View != null) {
                WelcomeText_View.Dispose ();
                WelcomeText_View = null;
            }

            if (WelcomeMainTitle != null) {
                WelcomeMainTitle.Dispose ();
                WelcomeMainTitle = null;
            }

            if (WelcomeMainDescription != null) {
                WelcomeMainDescription.Dispose ();
                WelcomeMainDescription = null;
            }

            if (GetStartedButton != null) {
                GetStartedButton.Dispose ();
                GetStartedButton = null;
            }
        }
    }
}
