/*
 * Stands in for the host program's session, which can't be had here: one captured response read
 * from a raw HTTP response file (status line, headers, blank line, body). The file name is its URL,
 * and a file of the same name plus ".comment", if present, gives its "ui-comments" flag.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Text;
using System.Windows.Forms;

namespace Fiddler
{
   public class Session
   {
      public int id;
      public string url;
      public int responseCode;
      public byte[] responseBodyBytes;
      public Response oResponse;
      public Dictionary<string, string> oFlags = new Dictionary<string, string>();
      /// <summary>
      /// The session's row in the host's session list.
      /// </summary>
      public ListViewItem ViewItem;

      public static Session FromFile(int iId, string sFile)
      {
         Session oS = new Session();
         oS.id = iId;
         oS.url = Path.GetFileName(sFile);
         byte[] arrFile = File.ReadAllBytes(sFile);

         // The head ends at the first blank line, written with CRLF or with bare LF.
         string sFileText = Encoding.ASCII.GetString(arrFile);
         int iHeadEnd = sFileText.IndexOf("\r\n\r\n");
         int iBodyStart = iHeadEnd + 4;
         if (iHeadEnd < 0)
         {
            iHeadEnd = sFileText.IndexOf("\n\n");
            iBodyStart = iHeadEnd + 2;
         }
         if (iHeadEnd < 0) iHeadEnd = iBodyStart = arrFile.Length;

         oS.oResponse = new Response();
         string[] arrLines = sFileText.Substring(0, iHeadEnd).Split('\n');
         oS.oResponse.headers.sStatusLine = arrLines[0].Trim();
         string[] arrStatus = oS.oResponse.headers.sStatusLine.Split(' ');
         if (arrStatus.Length > 1) int.TryParse(arrStatus[1], out oS.responseCode);
         for (int i = 1; i < arrLines.Length; i++)
         {
            int iColon = arrLines[i].IndexOf(':');
            if (iColon > 0) oS.oResponse.headers.Add(arrLines[i].Substring(0, iColon).Trim(), arrLines[i].Substring(iColon + 1).Trim());
         }

         oS.responseBodyBytes = new byte[arrFile.Length - iBodyStart];
         Array.Copy(arrFile, iBodyStart, oS.responseBodyBytes, 0, oS.responseBodyBytes.Length);

         if (File.Exists(sFile + ".comment")) oS.oFlags["ui-comments"] = File.ReadAllText(sFile + ".comment");
         return oS;
      }

      /// <summary>
      /// Shows the response headers and body size in a plain window of its own.
      /// </summary>
      public void actInspectInNewWindow(string sTab)
      {
         Form oForm = new Form();
         oForm.Text = sTab + " of Session #" + this.id + ": " + this.url;
         oForm.Size = new Size(500, 400);
         TextBox txtHeaders = new TextBox();
         txtHeaders.Multiline = true;
         txtHeaders.ReadOnly = true;
         txtHeaders.Dock = DockStyle.Fill;
         txtHeaders.Text = this.oResponse.headers.ToString() + "\r\n" + this.responseBodyBytes.Length + " bytes of body";
         oForm.Controls.Add(txtHeaders);
         oForm.Show();
      }
   }

   public class Response
   {
      public Headers headers = new Headers();

      public string this[string sName]
      {
         get { return this.headers[sName]; }
      }
   }

   /// <summary>
   /// Response headers in the order they were read; names compare without regard to case.
   /// </summary>
   public class Headers
   {
      public string sStatusLine;
      private List<KeyValuePair<string, string>> arrHeaders = new List<KeyValuePair<string, string>>();

      public void Add(string sName, string sValue)
      {
         this.arrHeaders.Add(new KeyValuePair<string, string>(sName, sValue));
      }

      public bool Exists(string sName)
      {
         return this[sName] != null;
      }

      public bool ExistsAndContains(string sName, string sValue)
      {
         string sHeader = this[sName];
         return sHeader != null && sHeader.IndexOf(sValue, StringComparison.OrdinalIgnoreCase) >= 0;
      }

      /// <summary>
      /// The first value of that header, or null when the response has none.
      /// </summary>
      public string this[string sName]
      {
         get
         {
            foreach (KeyValuePair<string, string> oHeader in this.arrHeaders)
            {
               if (String.Equals(oHeader.Key, sName, StringComparison.OrdinalIgnoreCase)) return oHeader.Value;
            }
            return null;
         }
      }

      public override string ToString()
      {
         StringBuilder sbText = new StringBuilder(this.sStatusLine + "\r\n");
         foreach (KeyValuePair<string, string> oHeader in this.arrHeaders) sbText.Append(oHeader.Key + ": " + oHeader.Value + "\r\n");
         return sbText.ToString();
      }
   }
}
