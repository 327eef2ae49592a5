/*
 * Adds a Gallery tab to the Fiddler session views and fills it with thumbnails of the image
 * responses in the selected sessions. The first time the tab is selected, EnsureReady builds the
 * view and subscribes to report recalculation. From then on RecalcDisplay filters the sessions and
 * reuses thumbnails that are still valid. It builds only the new ones, on worker threads that hand
 * their results back through a shared list and an event. Double-clicking a thumbnail opens a modal
 * full-screen viewer whose key, mouse and timer handlers share pbCurrent, oNewForm, oBigPic and
 * oCaption with CycleImage, the zoom methods and the colour-effect methods.
 */
using System;
using System.Drawing;
using System.Collections.Generic;
using System.IO;
using Fiddler;
using System.Windows.Forms;
using System.Threading;
using System.Diagnostics;

[assembly: Fiddler.RequiredVersion("2.2.5.1")]

namespace Gallery
{
   /// <summary>
   /// Implements the extension interface so the host calls OnLoad at startup; the rest of the work
   /// is driven by UI events wired up from there.
   /// </summary>
   public class Gallery : Fiddler.IFiddlerExtension
   {
      #region Declarations
      /// <summary>
      /// The tab page added to the host's views; RecalcDisplay compares the selected tab against it
      /// and does nothing while another tab is shown.
      /// </summary>
      private TabPage oPage;
      private GalleryView oView;
      private EventHandler tabActivateHandler;
      /// <summary>
      /// Thumbnails currently on the panel, in display order; CycleImage walks this list, so its
      /// order is the viewer's navigation order, and each item's Tag holds the Session it was
      /// decoded from.
      /// </summary>
      private List<PictureBox> oPics;
      /// <summary>
      /// The thumbnail whose image the viewer is showing; the viewer's PictureBox holds the same
      /// Image object, so effects applied in the viewer also change this thumbnail.
      /// </summary>
      private PictureBox pbCurrent;
      /// <summary>
      /// Latest set of sessions to display, first taken from the selection and later replaced by
      /// each CalculateReport call.
      /// </summary>
      private Session[] _arrSessions;
      private System.Windows.Forms.Timer timerSlideShow;
      private Form oNewForm;
      private PictureBox oBigPic;
      private Label oCaption;
      /// <summary>
      /// Side length in pixels of new thumbnails, loaded from and saved to a preference.
      /// </summary>
      private int iThumbSize = 150;
      /// <summary>
      /// Screen position of the cursor when a pan drag starts; used with ptPanStartScroll to turn
      /// mouse movement into a scroll offset.
      /// </summary>
      private Point ptPanStartClick;
      /// <summary>
      /// Scroll offset at the start of a pan, stored as positive values because AutoScrollPosition
      /// reads back negative.
      /// </summary>
      private Point ptPanStartScroll;
      /// <summary>
      /// True only in actual-size mode when the image is larger than the viewer form, so dragging
      /// has something to scroll.
      /// </summary>
      bool bPanningEnabled;
      /// <summary>
      /// Set once the mouse moves during a left-button drag, so the following MouseUp pans instead
      /// of advancing to the next image.
      /// </summary>
      bool bPanned;
      #endregion
      
      #region Constructors
      public Gallery()
      {
      }
      #endregion

      #region Boilerplate IFiddlerExtension methods
      public void OnBeforeUnload()
      {
      }
      /// <summary>
      /// Only adds the empty tab and a selection handler; the heavier setup waits until the user
      /// first opens the tab.
      /// </summary>
      public void OnLoad()
      {
         this.oPage = new System.Windows.Forms.TabPage("Gallery");
          this.oPage.ImageIndex = 5;

          Fiddler.FiddlerApplication.UI.tabsViews.TabPages.Add(this.oPage); 
          this.tabActivateHandler = new EventHandler(tabsViews_SelectedIndexChanged);
          Fiddler.FiddlerApplication.UI.tabsViews.SelectedIndexChanged += tabActivateHandler;
      }
      #endregion

      /// <summary>
      /// We do our initialization once, lazily, when it's first selected
      /// </summary>
      /// <param name="sender"></param>
      /// <param name="e"></param>
      private void tabsViews_SelectedIndexChanged(object sender, EventArgs e)
      {
         // Skips setup while the host is shutting down, because tab changes can fire then.
         if (!FiddlerApplication.isClosing && FiddlerApplication.UI.tabsViews.SelectedTab == this.oPage)
         {
            this.EnsureReady();
         }
      }

      private void EnsureReady()
      {
         // Unhooks the handler before anything else, so this setup runs once; after this the
         // display is refreshed only through CalculateReport and the two size controls.
         FiddlerApplication.UI.tabsViews.SelectedIndexChanged -= this.tabActivateHandler;
         this.tabActivateHandler = null;

         this.oPics = new List<PictureBox>();

         this.oView = new GalleryView();
         this.oPage.Controls.Add(this.oView);
         this.oView.Dock = DockStyle.Fill;

         // Setting a NumericUpDown Value outside its Minimum/Maximum throws, so a bad stored
         // preference is ignored and the control keeps its default. These values are set before
         // the ValueChanged handlers below are attached, so loading them does not trigger a
         // rebuild.
         try { this.oView.oThumbSize.Value = FiddlerApplication.Prefs.GetInt32Pref("fiddler.gallery.ThumbSize", 150); this.iThumbSize = (int)this.oView.oThumbSize.Value; } catch (Exception) { }
         try { this.oView.oMinSize.Value = FiddlerApplication.Prefs.GetInt32Pref("fiddler.gallery.MinSizeK", 10); } catch (Exception) { }

         FiddlerApplication.CalculateReport += new CalculateReportHandler(this.CalculateGallery);
         this.oView.oMinSize.ValueChanged += new EventHandler(oMinSize_ValueChanged);
         this.oView.oThumbSize.ValueChanged += new EventHandler(oThumbSize_ValueChanged);
         this.oView.lnkFilter.Click += new EventHandler(lnkFilter_Click);

         // Seeds the session list with the current selection, because no CalculateReport call has
         // arrived yet when the tab first opens.
         this._arrSessions = FiddlerApplication.UI.GetSelectedSessions();

         this.RecalcDisplay();
      }

      void lnkFilter_Click(object sender, EventArgs e)
      {
         // Swaps the host's selection for the sessions behind the displayed thumbnails, so the
         // session list shows only what the gallery kept after filtering.
         FiddlerApplication.UI.lvSessions.SelectedItems.Clear();

         foreach (PictureBox oP in this.oPics)
         {
            (oP.Tag as Session).ViewItem.Selected = true;
         }
         FiddlerApplication.UI.lvSessions.Focus();
      }

      void oMinSize_ValueChanged(object sender, EventArgs e)
      {
         // A new minimum size can drop thumbnails that are now too small or bring back ones that
         // pass again; RecalcDisplay handles both cases against the current sessions.
         RecalcDisplay();
         FiddlerApplication.Prefs.SetInt32Pref("fiddler.gallery.MinSizeK", (int) this.oView.oMinSize.Value);
      }

      void oThumbSize_ValueChanged(object sender, EventArgs e)
      {
         // Everything is discarded first because RecalcDisplay only builds thumbnails that are
         // missing and would otherwise keep the old ones at their old size.
         this.ClearGallery();
         this.iThumbSize = (int)this.oView.oThumbSize.Value;
         FiddlerApplication.Prefs.SetInt32Pref("fiddler.gallery.ThumbSize", this.iThumbSize);
         this.RecalcDisplay();
      }

      private void ClearGallery()
      {
         // Layout is suspended so the panel reflows once at the end instead of after each
         // disposal; disposing each Image frees its GDI+ bitmap along with the control.
         this.oView.fpnlImages.SuspendLayout();
         foreach (PictureBox o in this.oPics)
         {
            if (o.Image != null)
            {
               o.Image.Dispose();
            }
            o.Dispose();
         }
         this.oPics.Clear();
         this.oView.fpnlImages.ResumeLayout();
      }
      
      /// <summary>
      /// Handler for the host's report recalculation; it receives the newly selected sessions and
      /// redraws from them.
      /// </summary>
      private void CalculateGallery(Session[] arrSessions)
      {
         this._arrSessions = arrSessions;
         RecalcDisplay();
      }

      /// <summary>
      /// Brings the panel in line with _arrSessions in four steps: filter the sessions down to
      /// usable images, drop thumbnails that no longer qualify, decode only the new ones in
      /// parallel, then add them in one batch. Thumbnails that are still valid keep their control
      /// and image.
      /// </summary>
      private void RecalcDisplay()
      {
         bool bFixedHeight = FiddlerApplication.Prefs.GetBoolPref("fiddler.gallery.FixedHeight", false);

         #region Clear the gallery when nothing is selected

         // An empty selection clears the gallery even when the tab is hidden, so stale thumbnails
         // are not kept alive.
         if (this._arrSessions.Length < 1)
         {
            this.ClearGallery();
            return;
         }
         #endregion
         
         if (FiddlerApplication.UI.tabsViews.SelectedTab != this.oPage)
         {
            // Abort when not displayed
            return;
         }

         try
         {
            oView.lblWorking.Visible = true;
            oView.UseWaitCursor = true;
            // Pumps pending messages so the working label and wait cursor are painted before the
            // UI thread blocks on the decode threads below.
            Application.DoEvents();

            // This is a byte threshold on the response body: a setting of 10 gives 10000 bytes,
            // and a setting of 0 still requires at least 40 bytes.
            int iMinSizeBytes = Math.Max(40, ((int)this.oView.oMinSize.Value) * 1000);


            List<Session> arrGalleryItems = new List<Session>(this._arrSessions);
            #region Remove sessions that do not contain images

            for (int i = arrGalleryItems.Count - 1; i >= 0; i--)
            {
               Session oS = arrGalleryItems[i];
               // The body bytes are passed straight to Bitmap, so responses whose body is still
               // compressed or chunked are skipped, as are 206 responses, whose body is only part
               // of the image. Responses without an image Content-Type or below the size threshold
               // are dropped too.
               if (oS.oResponse == null || oS.oResponse.headers == null || oS.responseBodyBytes == null ||
                   iMinSizeBytes > oS.responseBodyBytes.Length || 
                   206 == oS.responseCode ||
                   !oS.oResponse.headers.ExistsAndContains("Content-Type", "image/") ||
                   oS.oResponse.headers.Exists("Content-Encoding") ||
                   oS.oResponse.headers.Exists("Transfer-Encoding")
                   )
               {
                  arrGalleryItems.Remove(oS);
               }
            }
            
            #endregion

            // Walks the existing thumbnails backwards so removing items doesn't shift the ones
            // still to be visited. Thumbnails still present are also removed from arrGalleryItems,
            // leaving only sessions that need a new thumbnail.
            this.oView.fpnlImages.SuspendLayout();

            // Remove any PictureBoxes from the Flow Panel for items NOT in the Session List
            for (int i = oPics.Count - 1; i >= 0; i--)
            {
               Session oS = oPics[i].Tag as Session;
               if (!arrGalleryItems.Contains(oS))
               {
                  PictureBox oP = oPics[i];
                  oPics.Remove(oP);
                  if (oP.Image != null)
                  {
                     oP.Image.Dispose();
                  }
                  oP.Dispose();
               }
               else
               {
                  // We don't need to regenerate this item, 
                  // but we do need to remove it from the list 
                  // of sessions to add to the panel.
                  arrGalleryItems.Remove(oS);
               }
            }

            // The DisplayLimit preference caps the total thumbnail count. Example: with limit
            // 5000, 4990 already shown and 30 new sessions, iKeep is 10 and the last 20 new
            // sessions are dropped.
            int iLimit = FiddlerApplication.Prefs.GetInt32Pref("fiddler.gallery.DisplayLimit", 5000);
            // If we'll end up with too many objects, truncate
            if ((arrGalleryItems.Count + oPics.Count) > iLimit)
            {
               int iKeep = iLimit - oPics.Count;
               // Returning here still runs the finally block, which hides the working label and
               // resumes layout.
               if (iKeep < 1) return; // We're already showing too much

               arrGalleryItems.RemoveRange(iKeep, arrGalleryItems.Count - iKeep); // Remove the excess
            }

            // Signalled by whichever worker finishes last, letting the UI thread wait for all
            // workers with a single WaitOne.
            ManualResetEvent oWaitForAll = new ManualResetEvent(false);
            int iThreadCount = Environment.ProcessorCount;

            int iPerThread = arrGalleryItems.Count / iThreadCount;

            // Splitting is only worth it with at least 10 items per thread. Example: 30 items on 4
            // processors gives 7 per thread, so a single thread takes all 30, while 45 items on 4
            // processors gives chunks of 11, 11, 11 and 12. With no new items, one thread runs on
            // an empty range and still signals the event.
            if (iPerThread < 10)
            {
               iThreadCount = 1;
               iPerThread = arrGalleryItems.Count;
            }

            // Workers count this copy down, so the start loop's bound, iThreadCount, stays fixed.
            int iThreadsLeft = iThreadCount;

            #region On Background Threads, generate the PictureBox objects and associated Images.
            List<PictureBox> oNewPics = new List<PictureBox>(arrGalleryItems.Count);

            {
               int iOffset = 0; int iSize = 0;
               for (int i = 0; i < iThreadCount; i++)
               {
                  // Each worker receives its own copy of a slice of arrGalleryItems. It builds
                  // PictureBoxes and decodes their images into a local list, then merges them into
                  // oNewPics under a lock.
                  Thread thr = new Thread(delegate(Object listInput)
                  {
                     Stopwatch swWork = Stopwatch.StartNew();

                     try
                     {
                        List<Session> arrForThisThread = listInput as List<Session>;

                        List<PictureBox> arrToAdd = new List<PictureBox>(arrForThisThread.Count);
                        Image oMissing = null;
                        foreach (Session oS in arrForThisThread)
                        {
                           PictureBox oNew = new PictureBox();
                           // In fixed-height mode the margin is removed so thumbnails pack tightly
                           // and only the width varies.
                           if (bFixedHeight)
                           {
                              oNew.Margin = new Padding(0);
                           }
                           oNew.SizeMode = PictureBoxSizeMode.Zoom;
                           oNew.Cursor = Cursors.Hand;
                           oNew.Size = new Size(this.iThumbSize, this.iThumbSize);

                           oNew.Tag = oS;
                           oNew.Click += new EventHandler(this.oDisplayItem_Click);
                           oNew.DoubleClick += new EventHandler(this.oPic_DoubleClick);
                           oNew.MouseUp += new MouseEventHandler(this.oPic_MouseUp);

                           arrToAdd.Add(oNew);

                           try
                           {
                              // The stream is left open because a Bitmap built from a stream needs
                              // that stream for as long as the bitmap lives.
                              MemoryStream msTemp = new MemoryStream(oS.responseBodyBytes);
                              oNew.Image = new Bitmap(msTemp);

                              // Keeps the height at the thumbnail size and scales the width to the
                              // aspect ratio. Example: at 150, a 300x200 image gets width
                              // 150*1.5=225, and a 200x400 image gets width 150*0.5=75.
                              if (bFixedHeight)
                              {
                                 if (oNew.Image.Width < oNew.Image.Height)
                                 {
                                    oNew.Width = (int)(oNew.Height * ((float)oNew.Image.Width / (float)oNew.Image.Height));
                                 }
                                 else if (oNew.Image.Height < oNew.Image.Width)
                                 {
                                    oNew.Width = (int)(oNew.Width * ((float)oNew.Image.Width / (float)oNew.Image.Height));
                                 }
                              }
                           }
                           catch (Exception)
                           {
                              // Bodies that fail to decode get a 32x32 red square, created at most
                              // once per worker; each failed thumbnail gets its own copy, because
                              // removing a thumbnail disposes its image.
                              if (oMissing == null)
                              {
                                 oMissing = new Bitmap(32, 32);
                                 Graphics g = Graphics.FromImage(oMissing);
                                 g.FillRectangle(Brushes.Red, new Rectangle(0, 0, 32, 32));
                                 g.Dispose();
                              }

                              oNew.Image = (Image)oMissing.Clone();
                           }
                        }
                        if (oMissing != null) oMissing.Dispose();
                        // Several workers can append to oNewPics at once, so the merge is
                        // serialized with a lock.
                        lock (oNewPics)
                        {
                           oNewPics.AddRange(arrToAdd);
                        }
                     }
                     finally
                     {
                        Trace.WriteLine(String.Format("Render Worker thread #{0} done; took {1}ms to process {2} images.",
                           Thread.CurrentThread.ManagedThreadId.ToString(), swWork.ElapsedMilliseconds, (listInput as List<Session>).Count));
                        // The finally block counts the worker down whether or not it threw. Only
                        // the decrement that reaches zero sets the event, so WaitOne returns once
                        // every started worker has finished.
                        bool bLastOut = 0 == Interlocked.Decrement(ref iThreadsLeft);
                        if (bLastOut)
                        {
                           oWaitForAll.Set();
                        }
                     }
                  });

                  // Every slice has iPerThread items except the one started on the last index,
                  // which takes the remainder from iOffset to the end.
                  iSize = iPerThread;
                  if (i == (iThreadCount - 1))
                  {
                     iSize = arrGalleryItems.Count - iOffset;
                  }

                  thr.Start(arrGalleryItems.GetRange(iOffset, iSize));
                  iOffset += iSize;
               }

               // Blocks the UI thread until the decode work is done, so the new thumbnails exist
               // before they are added to the panel.
               oWaitForAll.WaitOne();
            }
            #endregion

            // Add all the new PictureBoxes in a single batch.
            this.oView.fpnlImages.Controls.AddRange(oNewPics.ToArray());
            // Appended after the existing ones, so navigation order is old thumbnails first, then
            // new ones in session order.
            oPics.AddRange(oNewPics);
            // Create tooltips for a perhaps-reasonable number of sesions;in practice, way too slow on a single thread.
            if (oNewPics.Count < 1000)
            {
               foreach (PictureBox o in oNewPics)
               {
                  Session oS = o.Tag as Session;
                  this.oView.toolTips.SetToolTip(o,
                     String.Format("Session #{0}\n{1}\n{2}x{3}px [{4}]", oS.id, oS.url, o.Image.Width, o.Image.Height, oS.oResponse["Content-Type"]));
               }
            }
         }
         finally
         {
            // Runs on every exit path, including the early returns, so the wait state never sticks
            // and layout is always resumed.
            oView.lblWorking.Visible = false;
            oView.UseWaitCursor = false;
            this.oView.fpnlImages.ResumeLayout();
         }
      }

      /// <summary>
      /// A single click only moves focus to the panel, for example so it can take mouse-wheel
      /// scrolling.
      /// </summary>
      private void oDisplayItem_Click(object sender, EventArgs e)
      {
         this.oView.fpnlImages.Focus();
      }

      private void oPic_MouseUp(Object sender, MouseEventArgs e)
      {
         PictureBox oPic = sender as PictureBox;
         if (oPic == null || oPic.Tag == null) return;
         // Right-click selects just this thumbnail's session and opens it in the inspectors;
         // Shift+right-click opens its response in a separate window instead.
         if (e.Button == MouseButtons.Right)
         {
            if (System.Windows.Forms.Control.ModifierKeys == Keys.Shift)
            {
               (oPic.Tag as Session).actInspectInNewWindow("Response");
            }
            else
            {
               FiddlerApplication.UI.lvSessions.SelectedItems.Clear();
               (oPic.Tag as Session).ViewItem.Selected = true;
               FiddlerApplication.UI.actInspectSession();
            }
         }
         else if (e.Button == MouseButtons.Middle)
         {
            (oPic.Tag as Session).ViewItem.Selected = false;
            // Middle-click deselects the session and drops the thumbnail from navigation,
            // disposing both its image and the control.
            oPics.Remove(oPic);
            if (oPic.Image != null)
            {
               oPic.Image.Dispose();
            }
            oPic.Dispose();
         }
      }

      /// <summary>
      /// A caption shows only when the session's ui-comments flag is non-blank after trimming and
      /// does not start with "[#".
      /// </summary>
      private bool hasDisplayCaption(Session oS)
      {
         if (oS == null) return false;
         if (!oS.oFlags.ContainsKey("ui-comments")) return false;
         if (((string)oS.oFlags["ui-comments"]).Trim().Length > 0 && !((string)oS.oFlags["ui-comments"]).Trim().StartsWith("[#")) return true;
         return false;
      }
      private void oPic_DoubleClick(object sender, EventArgs e)
      {
         pbCurrent = sender as PictureBox;
         if (pbCurrent == null) return;

         // Shift+double-click inspects the response in its own window instead of opening the
         // viewer.
         if (Control.ModifierKeys == Keys.Shift)
         {
            (pbCurrent.Tag as Session).actInspectInNewWindow("Response");
            return;
         }

         // Builds a borderless, maximized form that lives only for the ShowDialog call below; its
         // controls are disposed once that call returns.
         oNewForm = new Form();
         this.oNewForm.BackColor = System.Drawing.Color.White;
         this.oNewForm.AutoScroll = true;
         this.oNewForm.Text = (pbCurrent.Tag as Session).url;
         this.oNewForm.FormBorderStyle = FormBorderStyle.None;
         this.oNewForm.Size = new Size(Screen.PrimaryScreen.WorkingArea.Width, Screen.PrimaryScreen.WorkingArea.Height);
         this.oNewForm.WindowState = FormWindowState.Maximized;

         oBigPic = new PictureBox();
         oBigPic.Parent = oNewForm;
         oBigPic.Cursor = Cursors.Cross;
         // The viewer shares the thumbnail's Image object rather than copying it, so rotations and
         // colour effects show on the thumbnail as well.
         oBigPic.Image = pbCurrent.Image;

         // The Zoom checkbox decides the starting mode, and the zoom methods update it in turn, so
         // the viewer reopens in the last mode used.
         if (this.oView.cbxZoom.Checked) this.ExactFit(); else this.ActualSize(); 

         this.oCaption = new Label();
         this.oCaption.Font = new Font("Georgia", 14);
         this.oCaption.ForeColor = System.Drawing.Color.White;
         this.oCaption.BackColor = System.Drawing.Color.Black;
         this.oCaption.Dock = System.Windows.Forms.DockStyle.Bottom;
         // The caption is parented to the picture box rather than the form, so it docks to the
         // bottom of the image area and stays on top of it.
         this.oCaption.Parent = oBigPic;
         this.oCaption.TextAlign = System.Drawing.ContentAlignment.TopCenter;
         this.oCaption.BringToFront();

         if (this.hasDisplayCaption(pbCurrent.Tag as Session))
         {
            this.oCaption.Text = ((string)(pbCurrent.Tag as Session).oFlags["ui-comments"]).Trim();
            this.oCaption.Show();
         }
         else
         {
            this.oCaption.Hide();
         }

         // KeyPreview lets the form see every key before the picture box does, so all shortcuts
         // are handled in this one switch.
         this.oNewForm.KeyPreview = true;
         this.oNewForm.KeyDown += new KeyEventHandler(delegate(object s, KeyEventArgs k)
         {
            switch (k.KeyCode)
            {
               case Keys.Insert:
                  // Mark PictureBox associated with CurrentSession
                  k.Handled = true;
                  // Insert marks the current session red in the session list; the viewer stays on
                  // the same image.
                  FiddlerApplication.UI.actSessionMark(System.Drawing.Color.Red, new Session[] { pbCurrent.Tag as Session});
                  break;
               case Keys.Delete:
                  // Cycle Forward, delete the current image too.
                  k.Handled = true;
                  // Delete advances first, then removes the image it left. With one image
                  // CycleImage lands on the same box again, so the viewer closes before the box is
                  // disposed.
                  PictureBox pbSaved = pbCurrent;
                  
                  this.CycleImage(this.oNewForm, this.oBigPic, true);
                  if (pbCurrent == pbSaved)
                  {
                     (s as Form).Close();
                  }
                  
                  this.oPics.Remove(pbSaved);
                  if (pbSaved.Image != null)
                  {
                     pbSaved.Image.Dispose();
                  }
                  pbSaved.Dispose();
                  break;
               case Keys.Escape:
                  k.Handled = true;
                  (s as Form).Close();
                  break;
               case Keys.Z:
               case Keys.Return:
                  k.Handled = true;
                  this.TogglePictureBoxZoom();
                  break;
               case Keys.E:
                  k.Handled = true;
                  this.ApplyRedden(this.oBigPic);
                  break;
               case Keys.G:
                  k.Handled = true;
                  this.ApplyGrayScale(this.oBigPic);
                  break;
               case Keys.I:
                  k.Handled = true;
                  this.ApplyInvert(this.oBigPic);
                  break;
               case Keys.C:
                  k.Handled = true;
                  this.ApplyColorAdjust(this.oBigPic);
                  break;
               case Keys.T:
                  k.Handled = true;
                  this.ToggleTile(this.oBigPic);
                  break;
               case Keys.U:
                  k.Handled = true;
                  this.RevertImageEffects(this.oBigPic);
                  break;
               case Keys.S:
                  k.Handled = true;
                  this.ApplySepia(this.oBigPic);
                  break;
               case Keys.R:
                  k.Handled = true;
                  try
                  {
                     this.oBigPic.Image.RotateFlip(RotateFlipType.Rotate90FlipNone);
                     this.oBigPic.Refresh();
                  }
                  catch (Exception) { }
                  break;
               case Keys.H:
                  k.Handled = true;
                  try
                  {
                     this.oBigPic.Image.RotateFlip(RotateFlipType.RotateNoneFlipX);
                     this.oBigPic.Refresh();
                  }
                  catch (Exception) { }
                  break;
               case Keys.V:
                  k.Handled = true;
                  try
                  {
                     // Rotate180FlipX has the same result as a vertical flip.
                     this.oBigPic.Image.RotateFlip(RotateFlipType.Rotate180FlipX);
                     this.oBigPic.Refresh();
                  }
                  catch (Exception) { }
                  break;
               case Keys.D1:
               case Keys.D2:
               case Keys.D3:
               case Keys.D4:
               case Keys.D5:
               case Keys.D6:
               case Keys.D7:
               case Keys.D8:
               case Keys.D9:
                  k.Handled = true;
                  if (this.timerSlideShow == null)
                  {
                     timerSlideShow = new System.Windows.Forms.Timer();
                     timerSlideShow.Tick += new EventHandler(this.timerSlideShow_Tick);
                  }

                  this.timerSlideShow.Enabled = true;
                  // D1 through D9 are consecutive key codes, so the digit sets the delay in
                  // seconds: D3 gives 1000*(1+2) = 3000 ms. The timer is created on first use and
                  // moves one image per tick.
                  this.timerSlideShow.Interval = 1000 * (1 + (k.KeyCode - Keys.D1));
                  break;
               case Keys.D0:
                  k.Handled = true;
                  if (this.timerSlideShow != null)
                  {
                     // D0 only pauses the slideshow; the timer is kept until the viewer closes.
                     this.timerSlideShow.Enabled = false;
                  }
                  break;

               case Keys.Space:
               case Keys.PageUp:
               case Keys.PageDown:
               case Keys.Left:
               case Keys.Up:
               case Keys.Right:
               case Keys.Down:
                  k.Handled = true;
                  // Left, Up, PageUp and Shift+Space go back; every other key in this group goes
                  // forward. CycleImage wraps around at both ends.
                  bool bGoBackwards = (k.KeyCode == Keys.Left || k.KeyCode == Keys.PageUp || k.KeyCode == Keys.Up
                     || (k.KeyCode == Keys.Space && k.Shift));
                  this.CycleImage(oNewForm, oBigPic, !bGoBackwards);
                  break;

            }
         }); // KeyDown

         // Wheel up fits the image to the screen, and wheel down shows it at actual size.
         this.oNewForm.MouseWheel += new MouseEventHandler(delegate(Object s, MouseEventArgs args) 
         {
            if (args.Delta > 0) this.ExactFit(); else this.ActualSize();
         });
         this.oBigPic.MouseDown += new MouseEventHandler(delegate(Object s, MouseEventArgs args)
         {
            if (this.bPanningEnabled && args.Button == MouseButtons.Left)
            {
               // The cursor shows which directions the drag can scroll: both, only horizontal, or
               // only vertical.
               this.oBigPic.Cursor = (this.oNewForm.HorizontalScroll.Visible && this.oNewForm.VerticalScroll.Visible) ? Cursors.NoMove2D : this.oNewForm.HorizontalScroll.Visible ? Cursors.NoMoveHoriz : Cursors.NoMoveVert;
               ptPanStartClick = System.Windows.Forms.Cursor.Position;
               // AutoScrollPosition reads back as negative offsets, so they are negated here
               // because assigning it later expects positive values.
               ptPanStartScroll = new Point(-this.oNewForm.AutoScrollPosition.X, -this.oNewForm.AutoScrollPosition.Y);
               bPanned = false;
            }
         });
         this.oBigPic.MouseMove += new MouseEventHandler(delegate(Object s, MouseEventArgs args)
         {
            if (this.bPanningEnabled && args.Button == MouseButtons.Left)
            {
               // Moves the view opposite to the mouse. Example: starting at scroll (100,0) and
               // dragging the cursor 30 px left gives iX=30 and a new scroll of (130,0).
               int iX = ptPanStartClick.X - System.Windows.Forms.Cursor.Position.X;
               int iY = ptPanStartClick.Y - System.Windows.Forms.Cursor.Position.Y;
               Point ptScroll = new Point(this.ptPanStartScroll.X + iX, this.ptPanStartScroll.Y + iY);

               this.oNewForm.AutoScrollPosition = ptScroll;
               bPanned = true;
            }
         });
         this.oBigPic.MouseUp += new MouseEventHandler(delegate(Object s, MouseEventArgs args)
         {
            this.oBigPic.Cursor = Cursors.Cross;
            if (args.Button == MouseButtons.Left)
            {
               // A left click advances only when no drag took place; after a pan, releasing the
               // button leaves the image where it is.
               if (!this.bPanningEnabled || !bPanned)
               {
                  this.CycleImage(oNewForm, oBigPic, true);
               }
            }
            else if (args.Button == MouseButtons.Right)
            {
               this.CycleImage(oNewForm, oBigPic, false);
            }
            else if (args.Button == MouseButtons.Middle)
            {
               this.oNewForm.Close();
            }
         });

         // Modal: this method does not continue until the viewer closes, so the cleanup below runs
         // exactly once per viewer.
         this.oNewForm.ShowDialog(FiddlerApplication.UI);

         // The timer is discarded with the viewer, so its Tick cannot fire later against disposed
         // controls.
         if (this.timerSlideShow != null)
         {
            this.timerSlideShow.Dispose();
            this.timerSlideShow = null;
         }

         this.oBigPic.Dispose();
         this.oCaption.Dispose();
         this.oNewForm.Dispose();
      }

      private void timerSlideShow_Tick(object sender, EventArgs e)
      {
         // Slideshow ticks step with bForward set to false, so the slideshow runs through the list
         // backwards.
         this.CycleImage(this.oNewForm, this.oBigPic, false);
      }

      private void RevertImageEffects(PictureBox oPic)
      {
         // Undoes every effect by decoding the session's body bytes again and giving the new Image
         // to both the viewer and the thumbnail.
         if (pbCurrent == null) return;
         Session oS = pbCurrent.Tag as Session;
         if (oS == null) return;

         try
         {
            if (pbCurrent.Image != null)
            {
               // A tiled background that shares the current image is cleared first, so it doesn't
               // keep drawing a disposed bitmap.
               if (oPic.BackgroundImage == this.pbCurrent.Image) { oPic.BackgroundImage.Dispose(); oPic.BackgroundImage = null; }
               pbCurrent.Image.Dispose();
               pbCurrent.Image = null;
               oPic.Image = null;
            }

            MemoryStream msTemp = new MemoryStream(oS.responseBodyBytes);
            Image oNew = new Bitmap(msTemp);

            oPic.Image = oNew;
            this.pbCurrent.Image = oNew;
            oPic.Refresh();
         }
         catch (Exception eX)
         {
            FiddlerApplication.ReportException(eX, "Failed to undo image effect");
         }
      }

      /// <summary>
      /// Graphics.FromImage cannot draw onto indexed-palette images, so the image is redrawn into
      /// 32-bit premultiplied ARGB. The input is disposed, so the caller must replace every
      /// reference to it with the returned image.
      /// </summary>
      private Image UpgradeImageFormat(Image InImg)
      {
         Bitmap newImage = new Bitmap(InImg.Width, InImg.Height, System.Drawing.Imaging.PixelFormat.Format32bppPArgb);
         Graphics gfx = Graphics.FromImage(newImage);
         gfx.DrawImage(InImg, new Rectangle(0, 0, InImg.Width, InImg.Height),
            0, 0, InImg.Width, InImg.Height, GraphicsUnit.Pixel);
         InImg.Dispose();
         gfx.Dispose();
         return newImage;
      }

      private void ApplyRedden(PictureBox oPic)
      {
         // Both holders of the shared image are switched to the upgraded copy, because the old one
         // was disposed during the conversion.
         if ((oPic.Image.PixelFormat & System.Drawing.Imaging.PixelFormat.Indexed) != 0)
         {
            Image oNew = this.UpgradeImageFormat(oPic.Image);
            oPic.Image = oNew;
            this.pbCurrent.Image = oNew;
         }

         Image img = oPic.Image;
         // The clone keeps the original colours while the image itself is turned gray; afterwards
         // the clone, with its non-red pixels made transparent, is drawn back over the gray image.
         Bitmap bmp = (Bitmap)img.Clone();
         // Loop over the image.
         for (int x = 0; x < oPic.Image.Width; x++)
         {
            for (int y = 0; y < oPic.Image.Height; y++)
            {
               Color pixel = bmp.GetPixel(x, y);

               // A pixel counts as red if R > 2*(G+B) or R > G+B+75. Example: (200,40,30) is kept
               // because 200 > 140, while (150,60,40) fails both tests (200 and 175) and is
               // cleared.
               if (pixel.R > (pixel.G + pixel.B) * 2.0 || pixel.R > pixel.G + pixel.B + 75.0)
               {
                  // Set the new pixel value.
                  bmp.SetPixel(x, y, pixel);
               }
               else
               {
                  bmp.SetPixel(x, y, Color.Transparent);
               }
            }
         }

         // Grays the image in place; the drawing below then lays the kept red pixels back over it.
         this.ApplyGrayScale(oPic);

         using (Graphics gG = Graphics.FromImage(img))
         {
            gG.DrawImage(bmp, 0, 0);
         }
         bmp.Dispose();

         oPic.Refresh();
      }

      /// <summary>
      /// Moves pbCurrent one step through oPics and wraps at the ends. Example with 5 thumbnails:
      /// index 4 forward goes to 0, index 0 backward goes to 4. If pbCurrent is no longer in the
      /// list, IndexOf returns -1, so forward lands on 0 and backward on the last item.
      /// </summary>
      private void CycleImage(Form frmDisplay, PictureBox oFullScreenPic, bool bForward)
      {
         if (oPics.Count < 1)
         {
            frmDisplay.Close();
         }

         int iIndex = oPics.IndexOf(pbCurrent);
         if (!bForward)
         {
            if (iIndex > 0)
            {
               iIndex--;
            }
            else
            {
               iIndex = oPics.Count - 1;
            }
         }
         else
         {
            if (iIndex < oPics.Count - 1)
            {
               iIndex++;
            }
            else
            {
               iIndex = 0;
            }
         }

         // Points the viewer at the next thumbnail's shared Image; the previous image is not
         // touched, so any effects applied to it remain.
         oFullScreenPic.Image = oPics[iIndex].Image;
         this.pbCurrent = oPics[iIndex];

         // Reapplies the current zoom mode, because actual size depends on the new image's
         // dimensions.
         if (this.oBigPic.SizeMode == PictureBoxSizeMode.Zoom) this.ExactFit(); else this.ActualSize();

         // Each new image starts scrolled to its top-left corner.
         this.oNewForm.AutoScrollPosition = new Point(0, 0);

         if (this.hasDisplayCaption(pbCurrent.Tag as Session))
         {
            this.oCaption.Text = ((string)(pbCurrent.Tag as Session).oFlags["ui-comments"]).Trim();
            this.oCaption.Show();
         }
         else
         {
            this.oCaption.Hide();
         }
      }

      /// <summary>
      /// The mode is read from the viewer's SizeMode: Zoom switches to actual size, and any other
      /// mode switches to fit.
      /// </summary>
      private void TogglePictureBoxZoom()
      {
         if (this.oBigPic.SizeMode == PictureBoxSizeMode.Zoom)
         {
            this.ActualSize();
         }
         else
         {
            this.ExactFit();
         }
      }

      /// <summary>
      /// Fills the form and scales the image to fit, so scrolling and panning are turned off.
      /// </summary>
      private void ExactFit()
      {
         this.oBigPic.Dock = DockStyle.Fill;
         this.oBigPic.Size = this.oNewForm.Size;
         this.oBigPic.SizeMode = PictureBoxSizeMode.Zoom;
         this.oNewForm.AutoSize = false;
         this.oNewForm.AutoScroll = false;
         // Updates the tab's checkbox so the next viewer opens in this mode.
         this.oView.cbxZoom.Checked = true;
         this.bPanningEnabled = this.bPanned = false;
         this.oBigPic.Cursor = Cursors.Cross;
      }

      /// <summary>
      /// Shows the image at its natural pixel size, centred when it fits inside the form and
      /// scrollable otherwise.
      /// </summary>
      private void ActualSize()
      {
         this.oBigPic.Dock = DockStyle.None;
         this.oBigPic.Cursor = Cursors.Cross;
         // When the image is larger than the form in either dimension, the picture box grows to
         // the image size and the form scrolls, which is also the only case where panning is
         // enabled.
         if (this.oBigPic.Image.Height > this.oNewForm.Height || this.oBigPic.Image.Width > this.oNewForm.Width)
         {
            this.oBigPic.SizeMode = PictureBoxSizeMode.AutoSize;
            this.oNewForm.AutoScroll = true;
            bPanningEnabled = true;
            bPanned = false;
         }
         else
         {
            this.oBigPic.SizeMode = PictureBoxSizeMode.CenterImage;
            this.oNewForm.AutoScroll = true;
            this.oBigPic.Size = this.oNewForm.Size;
            this.bPanningEnabled = this.bPanned = false;
         }

         this.oView.cbxZoom.Checked = false;
      }

      /// <summary>
      /// Applies a colour matrix by drawing the image onto itself through ImageAttributes, which
      /// changes the shared Image in place.
      /// </summary>
      private void _ApplyColorMatrix(PictureBox oPic, System.Drawing.Imaging.ColorMatrix oCM)
      {
         System.Drawing.Imaging.ImageAttributes oIA = new System.Drawing.Imaging.ImageAttributes();
         oIA.SetColorMatrix(oCM);

         // Indexed images are upgraded first because Graphics.FromImage cannot draw onto them;
         // both the viewer and the thumbnail are repointed to the copy.
         if ((oPic.Image.PixelFormat & System.Drawing.Imaging.PixelFormat.Indexed) != 0)
         {
            Image oNew = this.UpgradeImageFormat(oPic.Image);
            oPic.Image = oNew;
            this.pbCurrent.Image = oNew;
         }

         Image img = oPic.Image;
         int x = img.Width;
         int y = img.Height;
         using (Graphics gG = Graphics.FromImage(img))
         {
            gG.DrawImage(img, new Rectangle(0, 0, x, y), 0, 0, x, y, GraphicsUnit.Pixel, oIA);  
         }

         oPic.Refresh();
      }

      /// <summary>
      /// Uses the image as a tiled background, which shows in any area of the box the image itself
      /// doesn't cover.
      /// </summary>
      private void ToggleTile(PictureBox oPic)
      {
         oPic.BackgroundImage = oPic.Image;
         oPic.BackgroundImageLayout = ImageLayout.Tile;
      }

      private void ApplyColorAdjust(PictureBox oPic)
      {
         // Rows are input channels and columns are output channels, so this matrix swaps green and
         // blue: (255,100,0) becomes (255,0,100).
         System.Drawing.Imaging.ColorMatrix oCM =
         new System.Drawing.Imaging.ColorMatrix(new float[][]
            {
                new float[] {1F, 0,  0,  0, 0},
                new float[] {0,  0, 1F,  0, 0},
                new float[] {0, 1F,  0,  0, 0},
                new float[] {0,  0,  0, 1F, 0},
                new float[] {0,  0,  0,  0, 1F},
            });

         this._ApplyColorMatrix(oPic, oCM);
      }

      private void ApplyGrayScale(PictureBox oPic)
      {
         // Each output channel gets 0.3R+0.59G+0.11B; for example, pure red (255,0,0) becomes
         // about (76,76,76).
         System.Drawing.Imaging.ColorMatrix oCM =
         new System.Drawing.Imaging.ColorMatrix(new float[][]{
               new float[] {0.3f, 0.3f, 0.3f, 0, 0},
               new float[] {0.59f, 0.59f, 0.59f, 0, 0},
               new float[] {0.11f, 0.11f, 0.11f, 0, 0},
               new float[] {0, 0, 0, 1, 0},
               new float[] {0, 0, 0, 0, 1}});

         this._ApplyColorMatrix(oPic, oCM);
      }

      private void ApplyInvert(System.Windows.Forms.PictureBox oPic)
      {
         // On a 0–1 scale each colour becomes 1.04 minus 0.99 times the input, clamped to the
         // range: white 1.0 becomes 0.05, and black's 1.04 clamps to 1.0. Alpha is left unchanged.
         System.Drawing.Imaging.ColorMatrix oCM =
         new System.Drawing.Imaging.ColorMatrix(new float[][]
            {
                new float[] {-0.99F, 0, 0, 0, 0},
                new float[] {0, -0.99F, 0, 0, 0},
                new float[] {0, 0, -0.99F, 0, 0},
                new float[] {0, 0, 0, 1.0F, 0},
                new float[] {1.04F, 1.04F, 1.04F, 0, 1F},
             });
         this._ApplyColorMatrix(oPic, oCM);
      }

      /// <summary>
      /// Each output channel is a weighted sum of R, G and B from the columns of this matrix; for
      /// white, red and green clamp to 1.0 while blue becomes 0.937, about 239 on a 0–255 scale.
      /// </summary>
      private void ApplySepia(System.Windows.Forms.PictureBox oPic)
      {
         // From http://www.techrepublic.com/blog/howdoi/how-do-i-convert-images-to-grayscale-or-sepia-tone-using-c/260
         System.Drawing.Imaging.ColorMatrix oCM = 
            new System.Drawing.Imaging.ColorMatrix(new float[][]{
               new float[]{0.393f, 0.349f, 0.272f, 0, 0},
               new float[]{0.769f, 0.686f, 0.534f, 0, 0},
               new float[]{0.189f, 0.168f, 0.131f, 0, 0},
               new float[]{0f, 0, 0, 1, 0},
               new float[]{0, 0, 0, 0, 1f}});
         // Like the other effects, this changes the shared image, so only RevertImageEffects
         // restores the original colours.
         this._ApplyColorMatrix(oPic, oCM);

      }
   }
}
