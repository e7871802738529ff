/*
 * Checks macOS custom controls directly: the link web view's message handling and markup
 * conversion, the supply bar's outline, the printable image's page rectangle under auto-rotation,
 * and hover fill across two instances of three icon button types. Each test builds the control and
 * reads the resulting property, layer or rectangle.
 */
using System;
using System.IO;
using System.Linq;
using AppKit;
using CoreAnimation;
using CoreGraphics;
using Foundation;
using Gotham_CustomControls;
using IXVEVO.CoreVm;
using Xunit;

namespace Tests.Ui
{
    public class CustomControlsTests
    {
        [Fact]
        public void EmbeddedLinksWebView_ReportsTheIdOfTheLinkThePagePosts()
        {
            var view = new EmbeddedLinksWKWebView();
            string clicked = null;
            view.LinkIdEvent += (sender, e) => clicked = e.Id;

            // What the onclick that the view injects into every link posts.
            view.Configuration.UserContentController.PostMessage("Id", new NSString("learnMore"), view);

            // The handler for the "Id" message raises LinkIdEvent with the posted body as the id.
            Assert.Equal("learnMore", clicked);
        }

        [Theory]
        [InlineData("HPSimplified-Light", "<font face=\"HPSimplified-Regular\">Go</font> <i>now</i> <a href='https://a'>here</a>")]
        [InlineData("HPSimplified-LightItalic", "<font face=\"HPSimplified-Italic\">Go</font> <i>now</i> <a href='https://a'>here</a>")]
        public void EmbeddedLinksWebView_TurnsResourceMarkupIntoHtml(string font, string html)
        {
            var view = new EmbeddedLinksWKWebView();

            // Bold becomes a font tag whose face swaps the light weight of the given font,
            // "-Light" to "-Regular" and "-LightItalic" to "-Italic"; Italic becomes i, and
            // Hyperlink becomes a with its NavigateUri as href.
            var converted = view.ConvertWinStringToHTMLString("<Bold>Go</Bold> <Italic>now</Italic> <Hyperlink NavigateUri='https://a'>here</Hyperlink>", font);

            Assert.Equal(html, converted);
        }

        /// <summary>
        /// At Normal status, a level of 50 stays clear, 10 is orange and 0 is red; Reorder makes
        /// even 80 orange, and Critical makes it red and dashed.
        /// </summary>
        [Theory]
        [InlineData(50u, SupplyStatusOutlineEnum.Normal, "clear", false)]
        [InlineData(10u, SupplyStatusOutlineEnum.Normal, "orange", false)]
        [InlineData(0u, SupplyStatusOutlineEnum.Normal, "red", false)]
        [InlineData(80u, SupplyStatusOutlineEnum.Reorder, "orange", false)]
        [InlineData(80u, SupplyStatusOutlineEnum.Critical, "red", true)]
        public void SupplyBar_OutlinesLowAndFlaggedSupplies(uint level, SupplyStatusOutlineEnum status, string color, bool dashed)
        {
            var bar = new CustomSupplyView3(new CGRect(0, 0, 200, 14), CustomSupplyView3.Orientation.Horizontal, CustomSupplyView3.Supply.Cyan, level, status);

            // The outline is read as the last sublayer; colours are compared by CGColor
            // components, and only the dashed case has a dash pattern.
            var outline = (CAShapeLayer)bar.Layer.Sublayers.Last();
            var expected = color == "red" ? NSColor.Red : color == "orange" ? NSColor.Orange : NSColor.Clear;
            Assert.Equal(expected.CGColor.Components, outline.StrokeColor.Components);
            Assert.Equal(dashed, outline.LineDashPattern != null);
        }

        [Fact]
        public void PrintableImage_AutoRotated_APortraitImageOnAPortraitPageKeepsItsShape()
        {
            // the photo to print: a 40 x 50 bitmap, taller than wide
            string path = Path.Combine(Path.GetTempPath(), "portrait-" + Guid.NewGuid().ToString("N") + ".bmp");
            using (var bmp = new BinaryWriter(File.Create(path)))
            {
                bmp.Write((byte)'B'); bmp.Write((byte)'M'); bmp.Write(54 + 120 * 50); bmp.Write(0); bmp.Write(54);
                bmp.Write(40); bmp.Write(40); bmp.Write(50); bmp.Write((short)1); bmp.Write((short)24); bmp.Write(0); bmp.Write(120 * 50); bmp.Write(2835); bmp.Write(2835); bmp.Write(0); bmp.Write(0);
                bmp.Write(new byte[120 * 50]);
            }
            var view = new PrintableImageView { DoAutoRotation = true, SourceUrls = new[] { NSUrl.FromFilename(path) } };
            // a portrait letter page with the 18-point margins that images print with (576 x 756 to print on)
            var printInfo = new NSPrintInfo { TopMargin = 18, BottomMargin = 18, LeftMargin = 18, RightMargin = 18 };
            // Setting the current print operation lets RectForPage use the page and margins of
            // printInfo; the finally block clears it and deletes the bitmap.
            NSPrintOperation.CurrentOperation = NSPrintOperation.FromView(view, printInfo);
            try
            {
                var rect = view.RectForPage(1);

                // the page stays portrait and the image keeps its size, centred on the page
                Assert.Equal(NSPrintingOrientation.Portrait, printInfo.Orientation);
                // Letter is 612 x 792 pt, or 576 x 756 inside 18-point margins; centred, x = (576
                // - 40) / 2 = 268 and y = (756 - 50) / 2 = 353.
                Assert.Equal(new CGRect(268, 353, 40, 50), rect);
            }
            finally
            {
                NSPrintOperation.CurrentOperation = null;
                File.Delete(path);
            }
        }

        [Theory]
        [InlineData(typeof(BlueButtonWithIconAndText))]
        [InlineData(typeof(Gotham_Mac.CustomControls.GreyButtonWithIconAndText))]
        [InlineData(typeof(Gotham_Mac.CustomControls.SoftFaxButton))]
        public void IconButton_HoverOnOneButton_LeavesTheOtherUnfilled(Type kind)
        {
            var hovered = (NSButton)Activator.CreateInstance(kind);
            var other = (NSButton)Activator.CreateInstance(kind);

            // Only the first button gets the hover; the second is then asked to draw, and its
            // layer background must still be clear.
            hovered.MouseEntered(new NSEvent());
            other.ViewWillDraw();

            Assert.Equal(NSColor.Clear.CGColor.Components, other.Layer.BackgroundColor.Components);
        }
    }
}
