/*
 * Tests the trace log: a filter file that objLoadFilter reads decides which lines vLogMaster
 * writes, parallel writers keep every line, and the Log Status menu item writes its state lines.
 * The log path and filter are static CTrace state, so the tests that change them put the old
 * values back in finally.
 */
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using IMAlertsStudio;
using Xunit;

namespace IMAlertsStudio.Tests
{
  public class TraceTests
  {
    static string[] astrLog()
    {
      // A log not yet written counts as empty, so counts start at zero.
      return File.Exists(CTrace.strLogFName) ? File.ReadAllLines(CTrace.strLogFName) : new string[0];
    }

    [Fact]
    public void FilterKeepsIncludedDropsExcludedAndMatchingDescriptions()
    {
      string strDir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
      Directory.CreateDirectory(strDir);
      string strFilter = Path.Combine(strDir, "TraceFilter.txt");
      File.WriteAllLines(strFilter, new[] {
        "# test", "DefaultInclude\tfalse", "Include\tkept", "Include\tnoisy", "Exclude\tdropped",
        "Filter\tnoisy\t^Already", "Filter\tnoisy\tdone$" });
      string strOldLog = CTrace.strLogFName;
      CTraceFilterSettings objOld = CTrace._objFilter;
      try
      {
        // The "sub" folder does not exist yet, so the checks below pass only if the logger creates
        // it.
        CTrace.strLogFName = Path.Combine(strDir, "sub", "test.log");
        CTrace._objFilter = CTrace.objLoadFilter(strFilter);
        CTrace.vLogMaster(CTrace.eType.Information, "M", "kept", "one");
        CTrace.vLogMaster(CTrace.eType.Information, "M", "dropped", "two");
        CTrace.vLogMaster(CTrace.eType.Information, "M", "other", "three");
        CTrace.vLogMaster(CTrace.eType.Information, "M", null, "four");
        CTrace.vLogMaster(CTrace.eType.Information, "M", "noisy", "Already a member");
        CTrace.vLogMaster(CTrace.eType.Information, "M", "noisy", "lookup done");
        CTrace.vLogMaster(CTrace.eType.Failure, "M", "noisy", "five");

        // Of the seven lines, only "kept/one" and "noisy/five" remain: "dropped" is excluded,
        // "other" and the null category fall to DefaultInclude false, and the two noisy
        // descriptions match the ^Already and done$ patterns.
        string[] astr = astrLog();
        Assert.Equal(2, astr.Length);
        Assert.EndsWith("\tInformation\tM\tkept\tone", astr[0]);
        Assert.EndsWith("\tFailure\tM\tnoisy\tfive", astr[1]);

        // Without a settings file everything is logged.
        CTrace._objFilter = CTrace.objLoadFilter(Path.Combine(strDir, "missing.txt"));
        // The null-category line, dropped above, is now written, so the count goes from two to
        // three.
        CTrace.vLogMaster(CTrace.eType.Information, "M", null, "six");
        Assert.Equal(3, astrLog().Length);
      }
      finally
      {
        CTrace.strLogFName = strOldLog;
        CTrace._objFilter = objOld;
      }
    }

    [Fact]
    public void WorkersLoggingAtOnceLoseNoLines()
    {
      string strOldLog = CTrace.strLogFName;
      try
      {
        // A fresh random folder means the file holds only this test's lines: 4 threads × 100 lines
        // = 400.
        CTrace.strLogFName = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName(), "threads.log");
        Thread[] at = Enumerable.Range(0, 4).Select(i => new Thread(() =>
        {
          for (int j = 0; j < 100; j++)
            CTrace.vLogMaster(CTrace.eType.Information, "T", "worker", "line " + j);
        })).ToArray();
        foreach (Thread t in at) t.Start();
        foreach (Thread t in at) t.Join();
        Assert.Equal(400, astrLog().Count(s => s.Contains("\tworker\tline ")));
      }
      finally
      {
        CTrace.strLogFName = strOldLog;
      }
    }

    /// <summary>
    /// Help > Log Status writes the state to the log, then asks whether to open the file.
    /// </summary>
    [Fact]
    public void LogStatusWritesTheStateLines()
    {
      frmMain f = TestApp.fmOpen();
      System.Windows.Forms.Timer tmr = new System.Windows.Forms.Timer();
      try
      {
        // This test writes to the shared real log, so only the lines added after this count are
        // checked.
        int iBefore = astrLog().Length;
        CGlobal._strSenderUri = "sip:ann@contoso.com";
        tmr.Interval = 100;
        // Answering No closes the "Logging Completed." prompt so the click returns without opening
        // the file; the main window itself is skipped.
        tmr.Tick += (o, e) =>
        {
          foreach (Form fm in Application.OpenForms)
          {
            if (fm != f && fm.Visible && fm.Text == "Logging Completed.")
              fm.DialogResult = DialogResult.No;
          }
        };
        tmr.Start();
        TestApp.vClick(f, "logStatusToolStripMenuItem");
        string[] astr = astrLog().Skip(iBefore).Where(s => s.Contains("\tStatus\tvLogStatus\t")).ToArray();
        Assert.Contains(astr, s => s.EndsWith("Sender Uri: sip:ann@contoso.com"));
        Assert.Equal(7, astr.Length);
      }
      finally
      {
        tmr.Dispose();
        // Dispose rather than Close, since closing the main window ends the process.
        f.Dispose();
      }
    }
  }
}
