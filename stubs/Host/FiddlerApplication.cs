/*
 * Stands in for the host program, which can't be had here. It holds only the host members that the
 * plug-in calls: the extension interface, the version attribute, the report delegate, and the
 * application object with its main window, preferences and start. Main loads every assembly beside
 * the executable that holds extension types, calls OnLoad on each, then lists the sessions read from
 * the response files named on the command line.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Windows.Forms;

namespace Fiddler
{
   /// <summary>
   /// Implemented by plug-ins; the start creates each implementing class and calls OnLoad.
   /// </summary>
   public interface IFiddlerExtension
   {
      void OnLoad();
      void OnBeforeUnload();
   }

   /// <summary>
   /// Names the host version a plug-in was built for; this stand-in only carries it.
   /// </summary>
   [AttributeUsage(AttributeTargets.Assembly)]
   public class RequiredVersionAttribute : Attribute
   {
      public RequiredVersionAttribute(string sVersion)
      {
      }
   }

   public delegate void CalculateReportHandler(Session[] arrSessions);

   public static class FiddlerApplication
   {
      public static MainWindow UI;
      public static Preferences Prefs;
      /// <summary>
      /// Set once the main window starts closing, so plug-ins can skip work during shutdown.
      /// </summary>
      public static bool isClosing;
      /// <summary>
      /// Raised with the selected sessions once the selection in the session list has settled.
      /// </summary>
      public static event CalculateReportHandler CalculateReport;
      private static List<IFiddlerExtension> oExtensions;

      [STAThread]
      public static void Main(string[] args)
      {
         Start(args);
         Application.Run(UI);
      }

      /// <summary>
      /// Everything Main does before the message loop: read the preferences, build the main window,
      /// load the plug-ins beside this executable and list the sessions from the response files.
      /// </summary>
      public static void Start(string[] arrFiles)
      {
         isClosing = false;
         CalculateReport = null;
         string sDir = Path.GetDirectoryName(typeof(FiddlerApplication).Assembly.Location);
         Prefs = new Preferences(Path.Combine(sDir, "Prefs.txt"));
         UI = new MainWindow();
         oExtensions = new List<IFiddlerExtension>();
         UI.FormClosing += delegate
         {
            isClosing = true;
            foreach (IFiddlerExtension oExt in oExtensions) oExt.OnBeforeUnload();
         };

         foreach (string sFile in Directory.GetFiles(sDir, "*.dll"))
         {
            Type[] arrTypes;
            // Assemblies that can't be loaded or inspected hold no plug-in for us.
            try { arrTypes = Assembly.LoadFrom(sFile).GetTypes(); } catch (Exception) { continue; }
            foreach (Type oType in arrTypes)
            {
               if (oType.IsClass && !oType.IsAbstract && typeof(IFiddlerExtension).IsAssignableFrom(oType))
               {
                  IFiddlerExtension oExt = (IFiddlerExtension)Activator.CreateInstance(oType);
                  oExt.OnLoad();
                  oExtensions.Add(oExt);
               }
            }
         }

         for (int i = 0; i < arrFiles.Length; i++)
         {
            UI.AddSession(Session.FromFile(i + 1, arrFiles[i]));
         }
      }

      internal static void RaiseCalculateReport(Session[] arrSessions)
      {
         if (CalculateReport != null) CalculateReport(arrSessions);
      }

      public static void ReportException(Exception eX, string sTitle)
      {
         MessageBox.Show(UI, eX.Message, sTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
      }
   }

   /// <summary>
   /// Preferences kept as key=value lines in a plain text file, read at start and rewritten on each
   /// set. A stored value that does not parse gives the caller's default.
   /// </summary>
   public class Preferences
   {
      private string sFile;
      private Dictionary<string, string> dictPrefs = new Dictionary<string, string>();

      public Preferences(string sFile)
      {
         this.sFile = sFile;
         if (!File.Exists(sFile)) return;
         foreach (string sLine in File.ReadAllLines(sFile))
         {
            int iEquals = sLine.IndexOf('=');
            if (iEquals > 0) this.dictPrefs[sLine.Substring(0, iEquals).Trim()] = sLine.Substring(iEquals + 1).Trim();
         }
      }

      public int GetInt32Pref(string sName, int iDefault)
      {
         string sValue; int iValue;
         return (this.dictPrefs.TryGetValue(sName, out sValue) && int.TryParse(sValue, out iValue)) ? iValue : iDefault;
      }

      public bool GetBoolPref(string sName, bool bDefault)
      {
         string sValue; bool bValue;
         return (this.dictPrefs.TryGetValue(sName, out sValue) && bool.TryParse(sValue, out bValue)) ? bValue : bDefault;
      }

      public void SetInt32Pref(string sName, int iValue)
      {
         this.dictPrefs[sName] = iValue.ToString();
         List<string> arrLines = new List<string>();
         foreach (KeyValuePair<string, string> oPref in this.dictPrefs) arrLines.Add(oPref.Key + "=" + oPref.Value);
         File.WriteAllLines(this.sFile, arrLines);
      }
   }
}
