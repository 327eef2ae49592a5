/*
 * Code-behind for the gallery control, whose layout is a settings strip docked above a white,
 * auto-scrolling image panel. The constructor builds that layout, and two click handlers respond
 * to the user: the Help link shows usage tips, and a click on the image panel gives it focus. The
 * thumbnail-size, minimum-size, stretch, filter and working-indicator controls are public fields.
 */
using System;
using System.Windows.Forms;

namespace Gallery
{
    public partial class GalleryView : UserControl
    {
        public GalleryView()
        {
            // Must run first: it creates every child control and attaches both click handlers, so
            // the fields stay null without it.
            InitializeComponent();
	    }

        private void lnkTips_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            // Shows a modal OK box that blocks until dismissed; it only describes gestures and
            // handles none of them.
            MessageBox.Show("Double-click an image to view it in full-screen mode." +
"\nShift+Double-click an image to Inspect the Session in a new window." +
"\nMiddle-click an image to remove it from the gallery." +
"\nRight-click an image to Inspector it." +
			"\n" +
            "\nWhile in full-screen mode:" +
            "\n  - Middle-click or hit Escape to exit full-screen mode." +
            "\n  - Hit 1-9 to set a slideshow advance delay." +
            "\n  - Hit 0 to cancel the slideshow automatic advance." +
            "\n  - Hit H to flip the current image Horizontally." +
            "\n  - Hit V to flip the current image Vertically." +
            "\n  - Hit R to Rotate the current image by 90 degrees." +
            "\n  - Hit I to Invert image colors." +
            "\n  - Hit S to adjust image colors to Sepia." +
            "\n  - Hit G to adjust image colors to Grayscale." +
            "\n  - Hit E to enhance Red in the image." +
            "\n  - Hit C to swap green and blue Colors." +
            "\n  - Hit U to Undo image changes." +
            "\n  - Hit Delete to remove the image from the gallery." +
            "\n  - Hit Insert to mark the Session in the Web Sessions list." +
            "\n  - Left-click / Spacebar / RightArrow / PageDown to view the next image." +
			"\n  - Right-click / Shift+Spacebar / LeftArrow / PageUp to view the previous image." +
			"\n  - Mouse-wheel / Z / Enter to adjust image Zoom."
				, "GalleryView Help", MessageBoxButtons.OK, MessageBoxIcon.Information, MessageBoxDefaultButton.Button1);
        }

		private void fpnlImages_Click(object sender, EventArgs e)
		{
			// Focusing the panel directs keyboard and mouse-wheel input to it.
			fpnlImages.Focus();
		}
	}
}
