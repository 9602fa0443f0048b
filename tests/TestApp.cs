using System;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using IMAlertsStudio;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace IMAlertsStudio.Tests
{
  /// <summary>
  /// Opens the main window as Program.Main does and drives it through its own menu items.
  /// </summary>
  static class TestApp
  {
    public static frmMain fmOpen()
    {
      CGlobal.objFrmSenders = new frmSenders();
      CGlobal.objFrmSelectFrom = new frmSelectFrom();
      CGlobal.objFrmSubjectLine = new frmSubjectLine();
      CGlobal.objFrmLogon = new frmLogon();
      frmMain f = new frmMain();
      f.Show();
      Application.DoEvents();
      return f;
    }

    public static T Field<T>(object o, string strName)
    {
      return (T)o.GetType().GetField(strName, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(o);
    }

    public static void vClick(frmMain f, string strItem)
    {
      Field<ToolStripMenuItem>(f, strItem).PerformClick();
    }

    /// <summary>
    /// Pumps messages until bDone holds or the time runs out; returns bDone's last answer.
    /// </summary>
    public static bool bPump(Func<bool> bDone, int iSeconds = 20)
    {
      DateTime dtEnd = DateTime.Now.AddSeconds(iSeconds);
      while (!bDone() && DateTime.Now < dtEnd)
      {
        Application.DoEvents();
        Thread.Sleep(20);
      }
      return bDone();
    }
  }
}
