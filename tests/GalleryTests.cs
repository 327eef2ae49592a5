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
      [Fact]
      public void LoadAddsTabAndSelectionShowsOnlyImageThumbnails()
      {
         string sSmall = this.Response("small.png", "HTTP/1.1 200 OK\r\nContent-Type: image/png", new byte[500]);
         string sText = this.Response("page.html", "HTTP/1.1 200 OK\r\nContent-Type: text/html", new byte[20000]);
         FiddlerApplication.Start(new[] { this.Image("a.bmp", 90, 60, Color.Blue), sText, sSmall, this.Image("b.bmp", 60, 90, Color.Green) });
         FiddlerApplication.UI.Show();
         Assert.Empty(this.GalleryPage().Controls);

         foreach (ListViewItem oItem in FiddlerApplication.UI.lvSessions.Items) oItem.Selected = true;
         FiddlerApplication.UI.tabsViews.SelectedTab = this.GalleryPage();
         this.Pump();

         Assert.Equal(new[] { "a.bmp", "b.bmp" }, this.ThumbUrls());
      }
   }
}
