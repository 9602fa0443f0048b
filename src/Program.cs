using System;
using System.Windows.Forms;

namespace IMAlertsStudio
{
  static class Program
  {
    /// <summary>
    /// The start. An argument names a tab-separated action file that frmMain_Load replays.
    /// </summary>
    [STAThread]
    static void Main(string[] args)
    {
      if (args.Length > 0)
      {
        CTesting.bTesting = true;
        CTesting.strRunFilePath = args[0];
      }
      Application.EnableVisualStyles();
      Application.SetCompatibleTextRenderingDefault(false);

      CGlobal.objFrmSenders = new frmSenders();
      CGlobal.objFrmSelectFrom = new frmSelectFrom();
      CGlobal.objFrmSubjectLine = new frmSubjectLine();
      CGlobal.objFrmLogon = new frmLogon();

      Application.Run(new frmMain());
    }
  }
}
