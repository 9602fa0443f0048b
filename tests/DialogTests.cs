using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using IMAlertsStudio;
using Xunit;

namespace IMAlertsStudio.Tests
{
  /// <summary>
  /// The main window's dialogs through its menu items. A timer answers a dialog once it is up,
  /// as a user would. Each test starts from a Senders.xml with Ann Lee; the file is put back after.
  /// </summary>
  public class DialogTests : IDisposable
  {
    readonly string strXml;
    readonly string strOld;
    frmMain f;
    Timer t;

    public DialogTests()
    {
      // ApplicationData is $XDG_CONFIG_HOME under Mono; never the real ~/.config.
      if (String.IsNullOrEmpty(Environment.GetEnvironmentVariable("XDG_CONFIG_HOME")))
      {
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(Path.GetTempPath(), Path.GetRandomFileName()));
      }
      strXml = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Contoso Labs", "IMAlertsStudio", "Senders.xml");
      strOld = File.Exists(strXml) ? File.ReadAllText(strXml) : null;
      Directory.CreateDirectory(Path.GetDirectoryName(strXml));
      vWriteSenders(strAnn);
    }

    const string strAnn = "Ann Lee|sip:ann@contoso.com|ann|CONTOSO";

    /// <summary>
    /// Writes Senders.xml with one candidate per "DisplayName|Uri|UserName|UserDomain".
    /// </summary>
    void vWriteSenders(params string[] astrRows)
    {
      DataTable dt = new DataTable("GARVIRIO-IMAlertsStudio-Senders");
      foreach (string strCol in new[] { "DisplayName", "Uri", "UserName", "UserDomain" })
      {
        dt.Columns.Add(strCol, typeof(string));
      }
      foreach (string strRow in astrRows)
      {
        dt.Rows.Add(strRow.Split('|'));
      }
      dt.WriteXml(strXml);
    }

    public void Dispose()
    {
      CTesting.bTesting = false;
      CTesting.strRunFilePath = null;
      if (t != null)
      {
        t.Dispose();
      }
      // Dispose, not Close: closing the main window ends the process.
      foreach (Form frm in new Form[] { f, CGlobal.objFrmSenders, CGlobal.objFrmSelectFrom, CGlobal.objFrmSubjectLine, CGlobal.objFrmLogon })
      {
        if (frm != null)
        {
          frm.Dispose();
        }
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

    /// <summary>
    /// Answers the next showing of frm with vAnswer, which sets its fields and closes it.
    /// </summary>
    void vAnswer(Form frm, Action vAnswer)
    {
      t = new Timer();
      t.Interval = 50;
      t.Tick += delegate
      {
        if (frm.Visible)
        {
          t.Stop();
          vAnswer();
        }
      };
      t.Start();
    }

    static string[] astrNames(DataTable dt)
    {
      return dt.Rows.Cast<DataRow>().Select(dr => dr["DisplayName"] + "|" + dr["Uri"] + "|" + dr["UserName"] + "|" + dr["UserDomain"]).ToArray();
    }

    /// <summary>
    /// Manage From candidates: the rows typed in are saved on OK to the Senders.xml the next
    /// start reads, and the Select From list shows them at once.
    /// </summary>
    [Fact]
    public void ManageFromCandidatesSavesThemForTheNextStart()
    {
      f = TestApp.fmOpen();
      frmSenders fs = CGlobal.objFrmSenders;
      vAnswer(fs, delegate
      {
        DataGridView dgv = TestApp.Field<DataGridView>(fs, "dgvSenders");
        dgv.Rows.Add("Bob Stone", "sip:bob@contoso.com", "bob", "CONTOSO");
        dgv.Rows.Add("Cy Ng", "sip:cy@fabrikam.com", "cy", "FABRIKAM");
        TestApp.Field<Button>(fs, "btnOK").PerformClick();
      });
      TestApp.vClick(f, "manageCandidatesToolStripMenuItem");

      string[] astrExpected = { strAnn, "Bob Stone|sip:bob@contoso.com|bob|CONTOSO", "Cy Ng|sip:cy@fabrikam.com|cy|FABRIKAM" };
      Assert.Equal(astrExpected, astrNames(CGlobal.dtSenders));
      Assert.Equal(3, CGlobal.objFrmSelectFrom.txtSender.Items.Count);

      f.Dispose();
      CGlobal.dtSenders = null;
      f = TestApp.fmOpen();
      Assert.Equal(astrExpected, astrNames(CGlobal.dtSenders));
    }

    /// <summary>
    /// Select From sets the sender and enables Logon. New Alert then clears the (bound) list
    /// and goes on to reset the sender.
    /// </summary>
    [Fact]
    public void SelectFromSetsTheSenderAndNewAlertClearsIt()
    {
      vWriteSenders(strAnn, "Bob Stone|sip:bob@contoso.com|bob|FABRIKAM");
      f = TestApp.fmOpen();
      frmSelectFrom fsf = CGlobal.objFrmSelectFrom;
      vAnswer(fsf, delegate
      {
        fsf.txtSender.SelectedIndex = 1;
        fsf.DialogResult = DialogResult.OK;
      });
      TestApp.vClick(f, "selectSenderToolStripMenuItem");

      Assert.Equal("sip:bob@contoso.com", CGlobal._strSenderUri);
      Assert.Equal("bob", CGlobal._strUserName);
      Assert.Equal("FABRIKAM", CGlobal._strUserDomain);
      Assert.True(TestApp.Field<ToolStripMenuItem>(f, "logonToolStripMenuItem").Enabled);

      TestApp.vClick(f, "newAlertToolStripMenuItem");
      Assert.Equal(-1, fsf.txtSender.SelectedIndex);
      Assert.Null(CGlobal._strSenderUri);
    }

    /// <summary>
    /// OK keeps the subject line that Send alert reads; New Alert clears it.
    /// </summary>
    [Fact]
    public void SubjectLineIsKeptAndNewAlertClearsIt()
    {
      f = TestApp.fmOpen();
      frmSubjectLine fsl = CGlobal.objFrmSubjectLine;
      vAnswer(fsl, delegate
      {
        fsl.txtSubjectLine.Text = "Server down";
        fsl.DialogResult = DialogResult.OK;
      });
      TestApp.vClick(f, "subjectLineToolStripMenuItem");
      Assert.Equal("Server down", fsl._strSubjectLine);
      Assert.Equal("Server down", fsl.txtSubjectLine.Text);

      TestApp.vClick(f, "newAlertToolStripMenuItem");
      Assert.Null(fsl._strSubjectLine);
      Assert.Equal("", fsl.txtSubjectLine.Text);
    }

    /// <summary>
    /// A script given at start adds a candidate ("3, DisplayName, Uri, UserName, UserDomain"),
    /// saves it and leaves a sender selected; the logon line ("0, password") answers the
    /// password dialog, and the logout line waits for that logon: no user at the keyboard.
    /// </summary>
    [Fact]
    public void ScriptedAddFromLogonAndLogout()
    {
      string strScript = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
      File.WriteAllText(strScript, "3\tDee Park\tsip:dee@contoso.com\tdee\tCONTOSO\n0\tsecret\n1\n");
      Environment.SetEnvironmentVariable("LYNC_STUB_SIGNED_IN_AS", null);
      typeof(Microsoft.Lync.Model.LyncClient).GetField("_objClient", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, null);
      CGlobal._objLync = null;
      int iLogLines = File.Exists(CTrace.strLogFName) ? File.ReadAllLines(CTrace.strLogFName).Length : 0;
      try
      {
        CTesting.strRunFilePath = strScript;
        CTesting.bTesting = true;
        f = TestApp.fmOpen();
        Assert.True(TestApp.bPump(() => !CTesting.bTesting));

        Assert.Equal(new[] { strAnn, "Dee Park|sip:dee@contoso.com|dee|CONTOSO" }, astrNames(CGlobal.dtSenders));
        Assert.Contains("sip:dee@contoso.com", File.ReadAllText(strXml));
        Assert.Equal("sip:ann@contoso.com", CGlobal.objFrmSelectFrom.txtSender.SelectedValue);
        string[] astrLog = File.ReadAllLines(CTrace.strLogFName).Skip(iLogLines).ToArray();
        Assert.Contains(astrLog, str => str.EndsWith("\tvLogon\tLogon completed."));
        Assert.StartsWith("SignedOut", CGlobal._objLync.strClientState());
      }
      finally
      {
        File.Delete(strScript);
      }
    }
  }
}
