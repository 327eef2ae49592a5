/*
 * One test for each job of the gallery, each through the stand-in host's own start path.
 */
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Fiddler;
using Xunit;

namespace Tests
{
   public class GalleryTests : HostTest
   {
      /// <summary>
      /// Starts through FiddlerApplication.Start directly rather than HostTest.Start, so the
      /// Gallery tab can be checked before any session is selected and the CalculateReport has not
      /// yet fired.
      /// </summary>
      [Fact]
      public void LoadAddsTabAndSelectionShowsOnlyImageThumbnails()
      {
         string sSmall = this.Response("small.png", "HTTP/1.1 200 OK\r\nContent-Type: image/png", new byte[500]);
         string sText = this.Response("page.html", "HTTP/1.1 200 OK\r\nContent-Type: text/html", new byte[20000]);
         // Session ids follow argument order, so the list holds a.bmp, page.html, small.png, b.bmp
         // as sessions 1 to 4.
         FiddlerApplication.Start(new[] { this.Image("a.bmp", 90, 60, Color.Blue), sText, sSmall, this.Image("b.bmp", 60, 90, Color.Green) });
         FiddlerApplication.UI.Show();
         Assert.Empty(this.GalleryPage().Controls);

         // Each selection change restarts the host's 100 ms timer, so the four changes produce one
         // report, which the 400 ms Pump below lets tick with all four sessions.
         foreach (ListViewItem oItem in FiddlerApplication.UI.lvSessions.Items) oItem.Selected = true;
         FiddlerApplication.UI.tabsViews.SelectedTab = this.GalleryPage();
         this.Pump();

         // The text response and the 500-byte PNG must both be left out, keeping the two bitmaps
         // in session order.
         Assert.Equal(new[] { "a.bmp", "b.bmp" }, this.ThumbUrls());
      }

      [Fact]
      public void SizeControlsRebuildFilterAndAreReadAtNextStart()
      {
         // A 40 by 40 image that the default minimum size must exclude until oMinSize is lowered.
         string sSmall = this.Image("small.bmp", 40, 40, Color.Red);
         this.Start(null, this.Image("a.bmp", 90, 60, Color.Blue), sSmall);
         Assert.Equal(new[] { "a.bmp" }, this.ThumbUrls());

         this.Find<NumericUpDown>("oThumbSize").Value = 200;
         Assert.Equal(200, this.Thumbs().Single().Width);
         this.Find<NumericUpDown>("oMinSize").Value = 0;
         Assert.Equal(new[] { "a.bmp", "small.bmp" }, this.ThumbUrls());

         // Closing raises FormClosing, which sets isClosing and calls OnBeforeUnload on each
         // loaded extension before the second start.
         FiddlerApplication.UI.Close();
         // Passing null leaves the Prefs.txt written by SetInt32Pref in place, so the new
         // Preferences reads back both stored sizes.
         this.Start(null, sSmall);
         Assert.Equal(200, this.Find<NumericUpDown>("oThumbSize").Value);
         Assert.Equal(0, this.Find<NumericUpDown>("oMinSize").Value);
         // small.bmp shows only because the stored minimum of 0 was read at start.
         Assert.Equal(200, this.Thumbs().Single().Width);
      }

      [Fact]
      public void FilterLinkSelectsExactlyTheThumbnailSessions()
      {
         string sText = this.Response("page.html", "HTTP/1.1 200 OK\r\nContent-Type: text/html", new byte[20000]);
         this.Start(null, this.Image("a.bmp", 90, 60, Color.Blue), sText, this.Image("b.bmp", 90, 60, Color.Green));

         // Raise invokes the protected OnClick, and the Pump lets the resulting selection change
         // reach the gallery through the timer.
         this.Raise(this.Find<LinkLabel>("lnkFilter"), "OnClick", System.EventArgs.Empty);
         this.Pump();

         Assert.Equal(new[] { "a.bmp", "b.bmp" }, FiddlerApplication.UI.GetSelectedSessions().Select(oS => oS.url));
         Assert.Equal(new[] { "a.bmp", "b.bmp" }, this.ThumbUrls());
      }

      [Fact]
      public void HelpLinkShowsTips()
      {
         this.Start(null);
         string sTitle = null;
         LinkLabel lnkTips = this.Find<LinkLabel>("lnkTips");
         // Modal reads the window's title from inside its message loop, then closes it.
         this.Modal(() => this.Raise(lnkTips, "OnLinkClicked", new LinkLabelLinkClickedEventArgs(lnkTips.Links[0])), f => sTitle = f.Text);
         Assert.Equal("GalleryView Help", sTitle);
      }

      [Fact]
      public void ThumbnailMouseInspectsOpensWindowAndRemoves()
      {
         this.Start(null, this.Image("a.bmp", 90, 60, Color.Blue), this.Image("b.bmp", 90, 60, Color.Green));
         PictureBox oA = this.Thumbs()[0];

         // Shift is set in the X11 key table, and the finally releases it so later mouse events
         // see no modifier.
         this.Shift(true);
         try { this.Mouse(oA, MouseButtons.Right); } finally { this.Shift(false); }
         // actInspectInNewWindow puts the URL in the new window's title, so a.bmp appears there.
         Assert.Contains(Application.OpenForms.Cast<Form>(), f => f.Text.Contains("a.bmp"));

         // A middle click must drop b.bmp from both the thumbnails and the host's selection.
         this.Mouse(this.Thumbs()[1], MouseButtons.Middle);
         Assert.Equal(new[] { "a.bmp" }, this.ThumbUrls());
         Assert.Equal(new[] { "a.bmp" }, FiddlerApplication.UI.GetSelectedSessions().Select(oS => oS.url));

         this.Mouse(oA, MouseButtons.Right);
         // actInspectSession sets SelectedIndex 0, which is the Inspectors page the host added
         // first.
         Assert.Equal("Inspectors", FiddlerApplication.UI.tabsViews.SelectedTab.Text);
         Assert.Equal(new[] { "a.bmp" }, FiddlerApplication.UI.GetSelectedSessions().Select(oS => oS.url));
      }

      [Fact]
      public void ViewerShowsImageAndNavigatesWithWrap()
      {
         this.Start(null, this.Image("a.bmp", 90, 60, Color.Blue), this.Image("b.bmp", 90, 60, Color.Green), this.Image("c.bmp", 90, 60, Color.Red));
         PictureBox oA = this.Thumbs()[0];
         this.Modal(() => this.Raise(oA, "OnDoubleClick", System.EventArgs.Empty), f =>
         {
            PictureBox oBig = f.Controls.OfType<PictureBox>().Single();
            Assert.Equal("a.bmp", f.Text);
            Assert.Same(oA.Image, oBig.Image);
            // Left from the first of three images wraps to the third.
            this.Key(f, Keys.Left);
            Assert.Same(this.Thumbs()[2].Image, oBig.Image);
            this.Key(f, Keys.Right);
            // Right wraps back to a.bmp, then Space moves on to b.bmp.
            this.Key(f, Keys.Space);
            Assert.Same(this.Thumbs()[1].Image, oBig.Image);
            this.Key(f, Keys.Escape);
            // Closing is not immediate, so a short Pump runs before the visibility check.
            this.Pump(100);
            Assert.False(f.Visible);
         });
      }

      [Fact]
      public void EffectShowsOnViewerAndThumbnailAndUndoRestores()
      {
         this.Start(null, this.Image("a.bmp", 90, 60, Color.FromArgb(255, 100, 0)));
         PictureBox oA = this.Thumbs()[0];
         this.Modal(() => this.Raise(oA, "OnDoubleClick", System.EventArgs.Empty), f =>
         {
            PictureBox oBig = f.Controls.OfType<PictureBox>().Single();
            // C must turn (255, 100, 0) into (255, 0, 100), and the thumbnail must share the
            // viewer's image object.
            this.Key(f, Keys.C);
            Assert.Equal(Color.FromArgb(255, 0, 100).ToArgb(), ((Bitmap)oBig.Image).GetPixel(5, 5).ToArgb());
            Assert.Same(oBig.Image, oA.Image);
            // U must bring back (255, 100, 0) on the thumbnail image.
            this.Key(f, Keys.U);
            Assert.Equal(Color.FromArgb(255, 100, 0).ToArgb(), ((Bitmap)oA.Image).GetPixel(5, 5).ToArgb());
            Assert.Same(oBig.Image, oA.Image);
         });
      }

      [Fact]
      public void DigitStartsSlideshowAndZeroPausesIt()
      {
         this.Start(null, this.Image("a.bmp", 90, 60, Color.Blue), this.Image("b.bmp", 90, 60, Color.Green));
         this.Modal(() => this.Raise(this.Thumbs()[0], "OnDoubleClick", System.EventArgs.Empty), f =>
         {
            PictureBox oBig = f.Controls.OfType<PictureBox>().Single();
            this.Key(f, Keys.D1);
            // 1300 ms is expected to allow one step from a.bmp to b.bmp.
            this.Pump(1300);
            Assert.Same(this.Thumbs()[1].Image, oBig.Image);
            this.Key(f, Keys.D0);
            // After D0 a further 1300 ms must leave b.bmp showing.
            this.Pump(1300);
            Assert.Same(this.Thumbs()[1].Image, oBig.Image);
         });
      }

      [Fact]
      public void DeleteRemovesAndMovesOnAndInsertMarks()
      {
         this.Start(null, this.Image("a.bmp", 90, 60, Color.Blue), this.Image("b.bmp", 90, 60, Color.Green));
         this.Modal(() => this.Raise(this.Thumbs()[0], "OnDoubleClick", System.EventArgs.Empty), f =>
         {
            PictureBox oBig = f.Controls.OfType<PictureBox>().Single();
            this.Key(f, Keys.Delete);
            Assert.Equal(new[] { "b.bmp" }, this.ThumbUrls());
            Assert.Same(this.Thumbs()[0].Image, oBig.Image);
            this.Key(f, Keys.Insert);
            // Insert is expected to reach actSessionMark, which colours the session's list row.
            Assert.Equal(Color.Red, (this.Thumbs()[0].Tag as Session).ViewItem.ForeColor);
            // Deleting the only remaining image must close the viewer.
            this.Key(f, Keys.Delete);
            this.Pump(100);
            Assert.False(f.Visible);
         });
      }
   }
}
