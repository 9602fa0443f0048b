using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using IMAlertsStudio;
using Xunit;

namespace IMAlertsStudio.Tests
{
  /// <summary>
  /// Action > Add Recipients against the sample directory (stubs/DirectoryServices/directory.ldif).
  /// </summary>
  public class LookupTests
  {
    const string strStaff = ",OU=Staff,DC=contoso,DC=com";
    const string strLegacyAnn = "/o=Contoso/ou=Exchange Administrative Group (FYDIBOHF23SPDLT)/cn=Recipients/cn=alee";

    /// <summary>
    /// Looks the targets up as frmMain does and gives the rows as "DN|Uri|SamAccountName|DisplayName".
    /// </summary>
    static List<string> aLookup(params string[] astrTargets)
    {
      CLookup lp = new CLookup();
      foreach (string strTarget in astrTargets)
      {
        lp.vStartLookup(strTarget);
      }
      Thread t = new Thread(lp.vWaitForLookupsToFinish);
      t.Start();
      t.Join();
      DataTable dt;
      lp.vGetLookupTable(out dt);
      return aRows(dt);
    }

    static List<string> aRows(DataTable dt)
    {
      return dt.Rows.Cast<DataRow>().Select(r => String.Join("|", r.ItemArray)).ToList();
    }

    static string strRow(string strCn, string strSip, string strSam)
    {
      return "CN=" + strCn + strStaff + "|" + strSip + "|" + strSam + "|" + strCn;
    }

    static IEnumerable<Control> aControls(Control c)
    {
      return c.Controls.Cast<Control>().SelectMany(x => new[] { x }.Concat(aControls(x)));
    }

    /// <summary>
    /// The menu item's file dialog is answered with a target file; the lines are looked up, the
    /// group expanded, the unknown name dropped, and the rows land in the Addressing grid.
    /// </summary>
    [Fact]
    public void AddRecipientsFillsTheAddressingGridFromAFile()
    {
      string strFile = Path.Combine(Path.GetTempPath(), "LookupTests-targets.txt");
      File.WriteAllLines(strFile, new[] { "sip:ann.lee@contoso.com", "Alerts Team", "Nobody Here" });
      frmMain f = null;
      System.Windows.Forms.Timer tm = new System.Windows.Forms.Timer { Interval = 200 };
      try
      {
        f = TestApp.fmOpen();
        // The dialog runs its own modal loop; this timer ticks inside it.
        tm.Tick += (s, e) =>
        {
          Form fmDialog = Application.OpenForms.Cast<Form>().FirstOrDefault(x => x.Text.EndsWith(" - Open File"));
          if (fmDialog == null)
          {
            return;
          }
          tm.Stop();
          ComboBox cbName = aControls(fmDialog).OfType<ComboBox>().First(c => c.GetType() == typeof(ComboBox) && c.DropDownStyle == ComboBoxStyle.DropDown);
          cbName.Text = strFile;
          aControls(fmDialog).OfType<Button>().First(b => b.Text.Replace("&", "") == "Open").PerformClick();
        };
        tm.Start();
        TestApp.vClick(f, "addMultipleToolStripMenuItem");

        DataTable dt = TestApp.Field<DataGridView>(f, "dgvRecipients").DataSource as DataTable;
        Assert.NotNull(dt);
        Assert.Equal(new[]
        {
          strRow("Ann Lee", "sip:ann.lee@contoso.com", "alee"),
          strRow("Frank Hill", "sip:frank.hill@contoso.com", "fhill"),
          strRow("Grace Kim", "sip:grace.kim@contoso.com", "gkim"),
        }, aRows(dt));
        Assert.True(TestApp.Field<ToolStripMenuItem>(f, "logonToolStripMenuItem").Enabled);
        Assert.Equal("tpAddressing", TestApp.Field<TabControl>(f, "tcMain").SelectedTab.Name);
      }
      finally
      {
        tm.Dispose();
        // Dispose, not Close: closing the main window ends the process.
        if (f != null)
        {
          f.Dispose();
        }
        File.Delete(strFile);
      }
    }

    /// <summary>
    /// Each kind of target finds its user: mail, SIP address (here not the mail address), legacy
    /// DN (its parentheses escaped in the filter), DN with or without LDAP:// in any case, display
    /// name and account name.
    /// </summary>
    [Fact]
    public void EachTargetKindResolvesItsUser()
    {
      Assert.Equal(new[]
      {
        strRow("Ben Ortiz", "sip:ben.ortiz@contoso.com", "bortiz"),
        strRow("Carla Diaz", "sip:carla@contoso.com", "cdiaz"),
        strRow("Ann Lee", "sip:ann.lee@contoso.com", "alee"),
        strRow("Grace Kim", "sip:grace.kim@contoso.com", "gkim"),
        strRow("Frank Hill", "sip:frank.hill@contoso.com", "fhill"),
        strRow("Carla Diaz", "sip:carla@contoso.com", "cdiaz"),
        strRow("Ben Ortiz", "sip:ben.ortiz@contoso.com", "bortiz"),
      }, aLookup(
        "ben.ortiz@contoso.com",
        "sip:carla@contoso.com",
        strLegacyAnn,
        "cn=grace kim,ou=staff,dc=contoso,dc=com",
        "LDAP://CN=Frank Hill" + strStaff,
        "Carla Diaz",
        "bortiz"));
    }

    /// <summary>
    /// A group is expanded through its nested group: every member with a SIP address once, in
    /// the grid's column order; the member without one (Dan Wu) is left out.
    /// </summary>
    [Fact]
    public void GroupExpandsNestedMembersOnce()
    {
      Assert.Equal(new[]
      {
        strRow("Frank Hill", "sip:frank.hill@contoso.com", "fhill"),
        strRow("Grace Kim", "sip:grace.kim@contoso.com", "gkim"),
      }, aLookup("alerts.team@contoso.com"));
    }

    /// <summary>
    /// A name shared by two users and a name nobody has give no row, and the targets after them
    /// are still looked up. The shared name, like a missing target, fails with no list.
    /// </summary>
    [Fact]
    public void AmbiguousAndUnknownNamesGiveNothing()
    {
      Assert.Equal(new[] { strRow("Sam Taylor", "sip:sam.taylor@contoso.com", "staylor") },
        aLookup("Sam Taylor", "Nobody Here", "staylor"));
      foreach (string strTarget in new[] { "Sam Taylor", null })
      {
        List<CRecipient> aRecipients;
        Assert.NotEqual(0, CSingleTarget.hrGetSingleTarget(strTarget, out aRecipients));
        Assert.Null(aRecipients);
      }
    }

    /// <summary>
    /// Filter characters in a target are matched literally: a name with parentheses finds its
    /// user, while '*' and an injected clause that would match alee find nobody.
    /// </summary>
    [Fact]
    public void FilterCharactersInATargetMatchLiterally()
    {
      Assert.Equal(new[] { strRow("Eve Park (Contractor)", "sip:eve.park@contoso.com", "epark") },
        aLookup("Eve Park (Contractor)", "*", "alee)(!(objectClass=*)"));
    }
  }
}
