/*
 * Base for the tests: each test starts the stand-in host through its own start path with response
 * files made at test time, drives the real controls from this thread, and closes the host after.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Text;
using System.Windows.Forms;
using Fiddler;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
   public abstract class HostTest : IDisposable
   {
      protected string sDir = Path.Combine(Path.GetTempPath(), "gallery-tests-" + Guid.NewGuid().ToString("N"));
      protected static string sPrefsFile = Path.Combine(Path.GetDirectoryName(typeof(FiddlerApplication).Assembly.Location), "Prefs.txt");

      protected HostTest()
      {
         Directory.CreateDirectory(this.sDir);
         File.Delete(sPrefsFile);
      }

      public void Dispose()
      {
         foreach (Form oForm in Application.OpenForms.Cast<Form>().ToArray()) oForm.Dispose();
         Directory.Delete(this.sDir, true);
      }

      /// <summary>
      /// Writes a raw response file: the head lines, a blank line, then the body.
      /// </summary>
      protected string Response(string sName, string sHead, byte[] arrBody, string sComment = null)
      {
         string sFile = Path.Combine(this.sDir, sName);
         byte[] arrHead = Encoding.ASCII.GetBytes(sHead + "\r\n\r\n");
         File.WriteAllBytes(sFile, arrHead.Concat(arrBody).ToArray());
         if (sComment != null) File.WriteAllText(sFile + ".comment", sComment);
         return sFile;
      }

      /// <summary>
      /// An image response of one colour; BMP keeps even a small picture above the 10 KB minimum.
      /// </summary>
      protected string Image(string sName, int iWidth, int iHeight, Color oColor, string sComment = null)
      {
         return this.Response(sName, "HTTP/1.1 200 OK\r\nContent-Type: image/bmp", this.Bmp(iWidth, iHeight, oColor), sComment);
      }

      protected byte[] Bmp(int iWidth, int iHeight, Color oColor)
      {
         using (Bitmap oBmp = new Bitmap(iWidth, iHeight))
         using (MemoryStream ms = new MemoryStream())
         {
            using (Graphics g = Graphics.FromImage(oBmp)) g.Clear(oColor);
            oBmp.Save(ms, ImageFormat.Bmp);
            return ms.ToArray();
         }
      }

      /// <summary>
      /// Starts the host as Main does, with the given preference lines, shows it, selects every
      /// session and opens the Gallery tab.
      /// </summary>
      protected void Start(string sPrefs, params string[] arrFiles)
      {
         if (sPrefs != null) File.WriteAllText(sPrefsFile, sPrefs);
         FiddlerApplication.Start(arrFiles);
         FiddlerApplication.UI.Show();
         foreach (ListViewItem oItem in FiddlerApplication.UI.lvSessions.Items) oItem.Selected = true;
         this.Pump();
         FiddlerApplication.UI.tabsViews.SelectedTab = this.GalleryPage();
         this.Pump();
      }

      protected TabPage GalleryPage()
      {
         return FiddlerApplication.UI.tabsViews.TabPages.Cast<TabPage>().Single(p => p.Text == "Gallery");
      }

      /// <summary>
      /// Runs the message loop long enough for the host's selection timer to report.
      /// </summary>
      protected void Pump(int iMilliseconds = 400)
      {
         DateTime dtEnd = DateTime.Now.AddMilliseconds(iMilliseconds);
         while (DateTime.Now < dtEnd) { Application.DoEvents(); System.Threading.Thread.Sleep(10); }
      }

      protected T Find<T>(string sName) where T : Control
      {
         return (T)this.GalleryPage().Controls.Find(sName, true).Single();
      }

      protected List<PictureBox> Thumbs()
      {
         return this.Find<FlowLayoutPanel>("fpnlImages").Controls.Cast<PictureBox>().ToList();
      }

      protected List<string> ThumbUrls()
      {
         return this.Thumbs().Select(p => (p.Tag as Session).url).ToList();
      }

      /// <summary>
      /// Raises an input event on a real control through its protected On... method.
      /// </summary>
      protected void Raise(Control oControl, string sMethod, EventArgs e)
      {
         try
         {
            oControl.GetType().GetMethod(sMethod, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(oControl, new object[] { e });
         }
         catch (TargetInvocationException eX)
         {
            ExceptionDispatchInfo.Capture(eX.InnerException).Throw();
         }
      }

      protected void Key(Form oForm, Keys oKeys)
      {
         this.Raise(oForm, "OnKeyDown", new KeyEventArgs(oKeys));
      }

      protected void Mouse(Control oControl, MouseButtons oButton)
      {
         this.Raise(oControl, "OnMouseUp", new MouseEventArgs(oButton, 1, 0, 0, 0));
      }

      /// <summary>
      /// Holds or releases Shift as Mono's X11 keyboard sees it, since Control.ModifierKeys reads
      /// that state rather than the event.
      /// </summary>
      protected void Shift(bool bDown)
      {
         Type tDriver = typeof(Control).Assembly.GetType("System.Windows.Forms.XplatUIX11");
         object oKeyboard = tDriver.GetField("Keyboard", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);
         byte[] arrState = (byte[])oKeyboard.GetType().GetField("key_state_table", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(oKeyboard);
         arrState[(int)Keys.ShiftKey] = (byte)(bDown ? 0x80 : 0);
      }

      /// <summary>
      /// Calls an action that opens a modal window, runs the steps on that window from inside its
      /// message loop, closes it if still open, and rethrows what the steps threw.
      /// </summary>
      protected void Modal(Action oOpen, Action<Form> oSteps)
      {
         Exception eFailure = null;
         bool bRan = false;
         Form[] arrBefore = Application.OpenForms.Cast<Form>().ToArray();
         Timer oTimer = new Timer();
         oTimer.Interval = 200;
         oTimer.Tick += delegate
         {
            oTimer.Stop();
            Form oModal = Application.OpenForms.Cast<Form>().Last(f => !arrBefore.Contains(f));
            try { oSteps(oModal); } catch (Exception eX) { eFailure = eX; }
            bRan = true;
            if (!oModal.IsDisposed && oModal.Visible) oModal.Close();
         };
         oTimer.Start();
         oOpen();
         oTimer.Dispose();
         if (eFailure != null) ExceptionDispatchInfo.Capture(eFailure).Throw();
         Assert.True(bRan, "no modal window opened");
      }
   }
}
