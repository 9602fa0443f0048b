using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using IMAlertsStudio;
using Microsoft.Lync.Model;
using Xunit;

namespace IMAlertsStudio.Tests
{
  /// <summary>
  /// Logon, send and sign-out through the main window's menu items against the stand-in client.
  /// A timer answers the logon and sign-out dialogs as a user would.
  /// </summary>
  public class LyncTests : IDisposable
  {
    const string strSender = "sip:ann@contoso.com";
    readonly string strOutbox = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
    readonly Queue<string> qPasswords = new Queue<string>();
    readonly List<string> lDialogs = new List<string>();
    DialogResult drConfirm = DialogResult.No;
    frmMain f;
    Timer t;

    /// <summary>
    /// A new client process, whose settings come from the environment.
    /// </summary>
    void vStartClient(string strSignedInAs)
    {
      Environment.SetEnvironmentVariable("LYNC_STUB_SIGNED_IN_AS", strSignedInAs);
      Environment.SetEnvironmentVariable("LYNC_STUB_OUTBOX", strOutbox);
      typeof(LyncClient).GetField("_objClient", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
      CGlobal._objLync = null;
      CGlobal.bLyncWasShutdown = false;
      CGlobal._strInitLyncClientAccountUri = null;

      f = TestApp.fmOpen();
      // The sender as Select From leaves it.
      CGlobal.dtSenders = new DataTable();
      foreach (string strCol in new[] { "DisplayName", "Uri", "UserName", "UserDomain" })
      {
        CGlobal.dtSenders.Columns.Add(strCol, typeof(string));
      }
      CGlobal.dtSenders.Rows.Add("Ann Lee", strSender, "ann", "CONTOSO");
      CGlobal.objFrmSelectFrom.vBind();
      CGlobal.objFrmSelectFrom.txtSender.SelectedValue = strSender;
      TestApp.Field<ToolStripMenuItem>(f, "logonToolStripMenuItem").Enabled = true;

      t = new Timer();
      t.Interval = 50;
      t.Tick += delegate
      {
        foreach (Form frm in Application.OpenForms.Cast<Form>().ToList())
        {
          if (frm.Visible && frm is frmLogon && qPasswords.Count > 0)
          {
            lDialogs.Add("logon " + CGlobal.objFrmLogon.txtUri.Text);
            CGlobal.objFrmLogon.txtPassword.Text = qPasswords.Dequeue();
            frm.DialogResult = DialogResult.OK;
          }
          else if (frm.Visible && frm is frmConfirmSignOut)
          {
            lDialogs.Add("confirm");
            frm.DialogResult = drConfirm;
          }
          else if (frm.Visible && frm.Text.EndsWith(" - Recipients Missing."))
          {
            lDialogs.Add("missing");
            frm.DialogResult = DialogResult.OK;
          }
        }
      };
      t.Start();
    }

    /// <summary>
    /// Clicks Logon and waits for the logon thread and its retry.
    /// </summary>
    void vLogon()
    {
      TestApp.vClick(f, "logonToolStripMenuItem");
      Assert.True(TestApp.bPump(() => f.tLogon != null && !f.tLogon.IsAlive));
      Application.DoEvents();
    }

    bool bEnabled(string strItem)
    {
      return TestApp.Field<ToolStripMenuItem>(f, strItem).Enabled;
    }

    public void Dispose()
    {
      if (t != null)
      {
        t.Dispose();
      }
      // Dispose, not Close: closing the main window ends the process.
      if (f != null)
      {
        f.Dispose();
      }
      File.Delete(strOutbox);
      Environment.SetEnvironmentVariable("LYNC_STUB_SIGNED_IN_AS", null);
      Environment.SetEnvironmentVariable("LYNC_STUB_OUTBOX", null);
    }

    /// <summary>
    /// Logon asks for the sender's password and signs in; Send alert gives each recipient its
    /// own conversation: a recipient without a sip:user@domain address fails with the client's
    /// error and its description, the ones after it are still delivered, with subject,
    /// priority and the page's message; the results grid gets its rows on the window's thread.
    /// Send alert with no recipients says so and gives the Action menu back. Logout signs out.
    /// </summary>
    [Fact]
    public void LogonThenSendAlertThroughTheMenus()
    {
      vStartClient(null);
      qPasswords.Enqueue("secret");
      vLogon();
      Assert.Equal(new[] { "logon " + strSender }, lDialogs);
      Assert.True(bEnabled("logoutToolStripMenuItem"));
      Assert.True(bEnabled("sendMessageToolStripMenuItem"));
      Assert.StartsWith("SignedIn, account: " + strSender + ", UI suppression: on", CGlobal._objLync.strClientState());

      TestApp.vClick(f, "sendMessageToolStripMenuItem");
      Assert.True(TestApp.bPump(() => bEnabled("actionToolStripMenuItem")));
      Assert.Equal(new[] { "logon " + strSender, "missing" }, lDialogs);

      List<int> lThreads = new List<int>();
      DataGridView dgvResults = TestApp.Field<DataGridView>(f, "dgvResults");
      dgvResults.DataSourceChanged += delegate
      {
        ((DataTable)dgvResults.DataSource).RowChanged += delegate { lThreads.Add(System.Threading.Thread.CurrentThread.ManagedThreadId); };
      };
      CRecipients r = new CRecipients();
      r.Add(new CRecipient("CN=Dave", "dave", "Dave", "dave"));
      r.Add(new CRecipient("CN=Dan", "dan", "Dan", ""));
      r.Add(new CRecipient("CN=Bob", "bob", "Bob", "bob@contoso.com"));
      r.Add(new CRecipient("CN=Carol", "carol", "Carol", "sip:carol@contoso.com"));
      TestApp.Field<DataGridView>(f, "dgvRecipients").DataSource = r.GetRecipientsTable();
      CGlobal.objFrmSubjectLine.txtSubjectLine.Text = "Fire drill";
      TestApp.vClick(f, "urgentToolStripMenuItem");
      string strHtml = TestApp.Field<WebBrowser>(f, "wbCommunicator").Document.InvokeScript("GetEditorContents").ToString();

      TestApp.vClick(f, "sendMessageToolStripMenuItem");
      Assert.True(TestApp.bPump(() => bEnabled("actionToolStripMenuItem")));

      DataRow[] aRows = CGlobal.dtOutcome.Select();
      Assert.Equal(new object[] { "dave", 0x80070057u, CLync.strError(0x80070057) }, new[] { aRows[0]["Uri"], aRows[0]["Outcome"], aRows[0]["Outcome Description"] });
      Assert.Contains("sip:user@domain", CLync.strError(0x80070057));
      Assert.Equal(4, aRows.Length);
      Assert.Equal(Enumerable.Repeat(System.Threading.Thread.CurrentThread.ManagedThreadId, 4), lThreads);
      Assert.NotEqual(0u, aRows[1]["Outcome"]);
      Assert.Equal(CLync.strError((uint)aRows[1]["Outcome"]), aRows[1]["Outcome Description"]);
      Assert.Equal(new object[] { 0u, 0u }, new[] { aRows[2]["Outcome"], aRows[3]["Outcome"] });
      Assert.Equal("Delivered.", aRows[3]["Outcome Description"]);

      string strRecord = "From: " + strSender + "\n{0}\nSubject: Fire drill\nImportance: High\nContent-Type: text/html\n" + strHtml + "\n=== End\n";
      string strOut = File.ReadAllText(strOutbox).Replace("\r\n", "\n");
      Assert.Equal(2, strOut.Split(new[] { "=== Message " }, StringSplitOptions.RemoveEmptyEntries).Length);
      Assert.Contains(String.Format(strRecord, "To: sip:bob@contoso.com"), strOut);
      Assert.Contains(String.Format(strRecord, "To: sip:carol@contoso.com"), strOut);

      TestApp.vClick(f, "logoutToolStripMenuItem");
      Assert.StartsWith("SignedOut, account: none", CGlobal._objLync.strClientState());
      Assert.True(bEnabled("logonToolStripMenuItem"));
    }

    /// <summary>
    /// Logon with no sender chosen gives the window back; an empty password fails the sign-in,
    /// and the one retry asks again and signs in.
    /// </summary>
    [Fact]
    public void EmptyPasswordIsRefusedAndTheRetryAsksAgain()
    {
      vStartClient(null);
      CGlobal.objFrmSelectFrom.txtSender.SelectedValue = null;
      TestApp.vClick(f, "logonToolStripMenuItem");
      Assert.True(bEnabled("logonToolStripMenuItem") && bEnabled("recipientToolStripMenuItem"));
      Assert.True(TestApp.Field<TabControl>(f, "tcMain").Enabled);
      Assert.False(TestApp.Field<ToolStripProgressBar>(f, "spbMain").Visible);
      Assert.Null(f.tLogon);

      CGlobal.objFrmSelectFrom.txtSender.SelectedValue = strSender;
      qPasswords.Enqueue("");
      qPasswords.Enqueue("secret");
      vLogon();
      Assert.Equal(2, lDialogs.Count);
      Assert.True(bEnabled("logoutToolStripMenuItem"));
      Assert.StartsWith("SignedIn, account: " + strSender, CGlobal._objLync.strClientState());
    }

    /// <summary>
    /// A client signed in as another account: No keeps it and ends the logon without a retry or
    /// a password; Yes signs it out, records it for the restart at exit, and the restart signs
    /// it back in.
    /// </summary>
    [Fact]
    public void SignOutConfirmationNoKeepsTheAccountYesRecordsIt()
    {
      const string strOther = "sip:me@contoso.com";
      vStartClient(strOther);
      drConfirm = DialogResult.No;
      vLogon();
      Assert.Equal(new[] { "confirm" }, lDialogs);
      Assert.True(bEnabled("logonToolStripMenuItem"));
      Assert.False(bEnabled("logoutToolStripMenuItem"));
      Assert.StartsWith("SignedIn, account: " + strOther, CGlobal._objLync.strClientState());
      Assert.False(CGlobal.bLyncWasShutdown);

      drConfirm = DialogResult.Yes;
      qPasswords.Enqueue("secret");
      vLogon();
      Assert.Equal(new[] { "confirm", "confirm", "logon " + strSender }, lDialogs);
      Assert.True(bEnabled("logoutToolStripMenuItem"));
      Assert.True(CGlobal.bLyncWasShutdown);
      Assert.Equal(strOther, CGlobal._strInitLyncClientAccountUri);

      CLync.vDisableUISuppressionMode();
      CLync.RestartLyncClient();
      Assert.StartsWith("SignedIn, account: " + strOther + ", UI suppression: off", CGlobal._objLync.strClientState());
    }
  }
}
