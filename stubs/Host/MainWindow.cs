/*
 * Stands in for the host program's main window, which can't be had here: a session list on the
 * left and the views' tab control, with an "Inspectors" tab, on the right. Selection changes
 * restart a short timer, and only its single tick raises CalculateReport, so a clear-and-reselect
 * reports once with the settled selection.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace Fiddler
{
   public class MainWindow : Form
   {
      public TabControl tabsViews = new TabControl();
      public ListView lvSessions = new ListView();
      private TextBox txtInspector = new TextBox();
      private Timer timerSelection = new Timer();

      public MainWindow()
      {
         this.Text = "Host stand-in";
         this.Size = new Size(1000, 600);

         this.lvSessions.View = View.Details;
         this.lvSessions.FullRowSelect = true;
         this.lvSessions.HideSelection = false;
         this.lvSessions.Dock = DockStyle.Left;
         this.lvSessions.Width = 400;
         this.lvSessions.Columns.Add("#", 40);
         this.lvSessions.Columns.Add("URL", 220);
         this.lvSessions.Columns.Add("Result", 50);
         this.lvSessions.Columns.Add("Body", 70);
         this.lvSessions.SelectedIndexChanged += delegate { this.timerSelection.Stop(); this.timerSelection.Start(); };

         this.timerSelection.Interval = 100;
         this.timerSelection.Tick += delegate
         {
            this.timerSelection.Stop();
            FiddlerApplication.RaiseCalculateReport(this.GetSelectedSessions());
         };

         this.txtInspector.Multiline = true;
         this.txtInspector.ReadOnly = true;
         this.txtInspector.Dock = DockStyle.Fill;
         TabPage oInspectors = new TabPage("Inspectors");
         oInspectors.Controls.Add(this.txtInspector);
         this.tabsViews.TabPages.Add(oInspectors);
         this.tabsViews.Dock = DockStyle.Fill;

         // Docking lays out the last-added control first, so the list takes the left edge and the
         // tabs fill what remains.
         this.Controls.Add(this.tabsViews);
         this.Controls.Add(this.lvSessions);
      }

      public void AddSession(Session oS)
      {
         oS.ViewItem = new ListViewItem(new string[] { oS.id.ToString(), oS.url, oS.responseCode.ToString(), oS.responseBodyBytes.Length.ToString() });
         oS.ViewItem.Tag = oS;
         this.lvSessions.Items.Add(oS.ViewItem);
      }

      public Session[] GetSelectedSessions()
      {
         List<Session> arrSelected = new List<Session>();
         foreach (ListViewItem oItem in this.lvSessions.SelectedItems) arrSelected.Add(oItem.Tag as Session);
         return arrSelected.ToArray();
      }

      /// <summary>
      /// Shows the selected session's response headers in the Inspectors tab and switches to it.
      /// </summary>
      public void actInspectSession()
      {
         Session[] arrSelected = this.GetSelectedSessions();
         if (arrSelected.Length < 1) return;
         this.txtInspector.Text = arrSelected[0].oResponse.headers.ToString();
         this.tabsViews.SelectedIndex = 0;
      }

      public void actSessionMark(Color oColor, Session[] arrSessions)
      {
         foreach (Session oS in arrSessions) oS.ViewItem.ForeColor = oColor;
      }
   }
}
