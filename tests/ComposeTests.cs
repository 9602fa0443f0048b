using System;
using System.Data;
using System.IO;
using System.Windows.Forms;
using IMAlertsStudio;
using Xunit;

namespace IMAlertsStudio.Tests
{
  public class ComposeTests
  {
    /// <summary>
    /// Opening the main window loads the compose page and fills its sender list from
    /// Senders.xml, in row order. The names carry an apostrophe, a backslash and double quotes,
    /// which Mono pastes unescaped into the script it hands the engine. Disabling and enabling the
    /// tabs, as logon does, makes Mono's control reload the page: what it holds must stay.
    /// </summary>
    [Fact]
    public void MainWindowListsSendersAndGivesTheMessage()
    {
      string strDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Contoso Labs", "IMAlertsStudio");
      string strXml = Path.Combine(strDir, "Senders.xml");
      string strOld = File.Exists(strXml) ? File.ReadAllText(strXml) : null;
      Directory.CreateDirectory(strDir);
      DataTable dt = new DataTable("GARVIRIO-IMAlertsStudio-Senders");
      foreach (string strCol in new[] { "DisplayName", "Uri", "UserName", "UserDomain" })
      {
        dt.Columns.Add(strCol, typeof(string));
      }
      dt.Rows.Add("Ann Lee", "sip:ann@contoso.com", "ann", "CONTOSO");
      dt.Rows.Add("Pat O'Brien", "sip:pat@contoso.com", "pat", "CONTOSO");
      dt.Rows.Add("Help Desk \"24/7\"", "sip:help@contoso.com", "help", "CONTOSO");
      dt.Rows.Add("CONTOSO\\ops", "sip:ops@contoso.com", "ops", "CONTOSO");
      dt.WriteXml(strXml);
      frmMain f = null;
      try
      {
        f = TestApp.fmOpen();
        TabControl tc = TestApp.Field<TabControl>(f, "tcMain");
        tc.Enabled = false;
        tc.Enabled = true;
        HtmlDocument doc = TestApp.Field<WebBrowser>(f, "wbCommunicator").Document;

        Assert.Equal("<option value=\"0\">Ann Lee</option><option value=\"1\">Pat O'Brien</option>"
          + "<option value=\"2\">Help Desk \"24/7\"</option><option value=\"3\">CONTOSO\\ops</option>",
          doc.InvokeScript("document.getElementById(\"selSender\").innerHTML.toString"));
        doc.InvokeScript("SetSender", new object[] { 3 });
        Assert.Equal(3, Convert.ToInt32(doc.InvokeScript("GetSender")));
        Assert.Equal("<h2>Alert</h2><p>Type the alert message here.</p>", doc.InvokeScript("GetEditorContents").ToString());
      }
      finally
      {
        // Dispose, not Close: closing the main window ends the process.
        if (f != null)
        {
          f.Dispose();
        }
        if (strOld == null)
        {
          File.Delete(strXml);
        }
        else
        {
          File.WriteAllText(strXml, strOld);
        }
      }
    }
  }
}
