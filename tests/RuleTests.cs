/*
 * Tests of the rules that the gallery's jobs rest on, grouped by rule, each through the stand-in
 * host's own start path.
 */
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Fiddler;
using Xunit;

namespace Tests
{
   public class RuleTests : HostTest
   {
      [Fact]
      public void ThumbnailsSkipEveryUnusableResponse()
      {
         byte[] arrBmp = this.Bmp(90, 60, Color.Blue);
         this.Start(null,
            this.Image("good.bmp", 90, 60, Color.Blue),
            this.Image("small.bmp", 40, 40, Color.Blue),
            this.Response("partial.bmp", "HTTP/1.1 206 Partial Content\r\nContent-Type: image/bmp", arrBmp),
            this.Response("notype.bmp", "HTTP/1.1 200 OK\r\nContent-Type: application/octet-stream", arrBmp),
            this.Response("gzip.bmp", "HTTP/1.1 200 OK\r\nContent-Type: image/bmp\r\nContent-Encoding: gzip", arrBmp),
            this.Response("chunked.bmp", "HTTP/1.1 200 OK\r\nContent-Type: image/bmp\r\nTransfer-Encoding: chunked", arrBmp));
         Assert.Equal(new[] { "good.bmp" }, this.ThumbUrls());
      }

      /// <summary>
      /// Mono's Bitmap reads a body only when its size is asked for, so FixedHeight is on here to
      /// make that happen inside the decode guard, as the constructor does on Windows.
      /// </summary>
      [Fact]
      public void UndecodableBodyGetsRedPlaceholderAndSizeFloorIsFortyBytes()
      {
         this.Start("fiddler.gallery.MinSizeK=0\nfiddler.gallery.FixedHeight=true",
            this.Response("broken.png", "HTTP/1.1 200 OK\r\nContent-Type: image/png", new byte[40]),
            this.Response("tiny.png", "HTTP/1.1 200 OK\r\nContent-Type: image/png", new byte[39]));
         Bitmap oImage = (Bitmap)this.Thumbs().Single().Image;
         Assert.Equal(new Size(32, 32), oImage.Size);
         Assert.Equal(Color.Red.ToArgb(), oImage.GetPixel(16, 16).ToArgb());
      }

      [Fact]
      public void OutOfRangeStoredSizeIsIgnored()
      {
         this.Start("fiddler.gallery.ThumbSize=5", this.Image("a.bmp", 90, 60, Color.Blue));
         Assert.Equal(150, this.Find<NumericUpDown>("oThumbSize").Value);
         Assert.Equal(150, this.Thumbs().Single().Width);
      }

      [Fact]
      public void EmptySelectionClearsGalleryEvenWhenHidden()
      {
         this.Start(null, this.Image("a.bmp", 90, 60, Color.Blue));
         FiddlerApplication.UI.tabsViews.SelectedIndex = 0;
         FiddlerApplication.UI.lvSessions.SelectedItems.Clear();
         this.Pump();
         Assert.Empty(this.Find<FlowLayoutPanel>("fpnlImages").Controls);
      }

      [Fact]
      public void DisplayLimitCapsTheThumbnails()
      {
         this.Start("fiddler.gallery.DisplayLimit=1", this.Image("a.bmp", 90, 60, Color.Blue), this.Image("b.bmp", 90, 60, Color.Green));
         Assert.Equal(new[] { "a.bmp" }, this.ThumbUrls());
      }

      [Fact]
      public void FixedHeightScalesWidthToAspectRatio()
      {
         this.Start("fiddler.gallery.FixedHeight=true", this.Image("wide.bmp", 90, 60, Color.Blue), this.Image("tall.bmp", 60, 90, Color.Green));
         Assert.Equal(new[] { new Size(225, 150), new Size(100, 150) }, this.Thumbs().Select(p => p.Size));
      }

      [Fact]
      public void CaptionShowsOnlyCommentsThatAreNotBlankOrSessionNumbers()
      {
         this.Start(null, this.Image("a.bmp", 90, 60, Color.Blue, " Holiday "), this.Image("b.bmp", 90, 60, Color.Green, "[#2] note"),
            this.Image("c.bmp", 90, 60, Color.Red, "  "), this.Image("d.bmp", 90, 60, Color.Red));
         this.Modal(() => this.Raise(this.Thumbs()[0], "OnDoubleClick", System.EventArgs.Empty), f =>
         {
            Label oCaption = f.Controls.OfType<PictureBox>().Single().Controls.OfType<Label>().Single();
            Assert.True(oCaption.Visible);
            Assert.Equal("Holiday", oCaption.Text);
            for (int i = 0; i < 3; i++)
            {
               this.Key(f, Keys.Right);
               Assert.False(oCaption.Visible);
            }
         });
      }

      /// <summary>
      /// Mono's Bitmap accepts any body without complaint, so the body is dropped after the
      /// thumbnail is built, as a host may release it, to make the decode fail. A repaint of the
      /// disposed image would throw, so errors are caught here rather than by Mono's error dialog.
      /// </summary>
      [Fact]
      public void UndoThatCannotDecodeReportsToHost()
      {
         this.Start(null, this.Image("a.bmp", 90, 60, Color.Blue));
         PictureBox oA = this.Thumbs()[0];
         (oA.Tag as Session).responseBodyBytes = null;
         string sTitle = null;
         System.Exception oPaintError = null;
         ThreadExceptionEventHandler oCatch = (s, e) => oPaintError = e.Exception;
         Application.ThreadException += oCatch;
         try
         {
            this.Modal(() => this.Raise(oA, "OnDoubleClick", System.EventArgs.Empty), f =>
               this.Modal(() => this.Key(f, Keys.U), m => sTitle = m.Text));
         }
         finally { Application.ThreadException -= oCatch; }
         Assert.Equal("Failed to undo image effect", sTitle);
         Assert.Null(oPaintError);
      }
   }
}
