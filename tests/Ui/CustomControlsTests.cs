using System;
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

            Assert.Equal("learnMore", clicked);
        }

        [Theory]
        [InlineData("HPSimplified-Light", "<font face=\"HPSimplified-Regular\">Go</font> <i>now</i> <a href='https://a'>here</a>")]
        [InlineData("HPSimplified-LightItalic", "<font face=\"HPSimplified-Italic\">Go</font> <i>now</i> <a href='https://a'>here</a>")]
        public void EmbeddedLinksWebView_TurnsResourceMarkupIntoHtml(string font, string html)
        {
            var view = new EmbeddedLinksWKWebView();

            var converted = view.ConvertWinStringToHTMLString("<Bold>Go</Bold> <Italic>now</Italic> <Hyperlink NavigateUri='https://a'>here</Hyperlink>", font);

            Assert.Equal(html, converted);
        }

        [Theory]
        [InlineData(50u, SupplyStatusOutlineEnum.Normal, "clear", false)]
        [InlineData(10u, SupplyStatusOutlineEnum.Normal, "orange", false)]
        [InlineData(0u, SupplyStatusOutlineEnum.Normal, "red", false)]
        [InlineData(80u, SupplyStatusOutlineEnum.Reorder, "orange", false)]
        [InlineData(80u, SupplyStatusOutlineEnum.Critical, "red", true)]
        public void SupplyBar_OutlinesLowAndFlaggedSupplies(uint level, SupplyStatusOutlineEnum status, string color, bool dashed)
        {
            var bar = new CustomSupplyView3(new CGRect(0, 0, 200, 14), CustomSupplyView3.Orientation.Horizontal, CustomSupplyView3.Supply.Cyan, level, status);

            var outline = (CAShapeLayer)bar.Layer.Sublayers.Last();
            var expected = color == "red" ? NSColor.Red : color == "orange" ? NSColor.Orange : NSColor.Clear;
            Assert.Equal(expected.CGColor.Components, outline.StrokeColor.Components);
            Assert.Equal(dashed, outline.LineDashPattern != null);
        }

        [Theory]
        [InlineData(typeof(BlueButtonWithIconAndText))]
        [InlineData(typeof(Gotham_Mac.CustomControls.GreyButtonWithIconAndText))]
        [InlineData(typeof(Gotham_Mac.CustomControls.SoftFaxButton))]
        public void IconButton_HoverOnOneButton_LeavesTheOtherUnfilled(Type kind)
        {
            var hovered = (NSButton)Activator.CreateInstance(kind);
            var other = (NSButton)Activator.CreateInstance(kind);

            hovered.MouseEntered(new NSEvent());
            other.ViewWillDraw();

            Assert.Equal(NSColor.Clear.CGColor.Components, other.Layer.BackgroundColor.Components);
        }
    }
}
