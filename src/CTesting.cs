using System;
using System.IO;
using System.Windows.Forms;
using System.Collections;

namespace IMAlertsStudio
{
  /// <summary>
  /// Replays a tab-separated script against the main window, one action per line, with the
  /// remaining fields queued for the handler to read.
  /// </summary>
  class CTesting
  {
    public static bool bTesting = false;
    public static string strRunFilePath=null;
    public static eTest iTest;
    static Queue qArgs = new Queue();

    static void vLog(CTrace.eType iType, string strFunction, string strDescription)
    {
      try
      {
        CTrace.vLogMaster(iType, "Testing", strFunction, strDescription);
      }
      catch { /* */ }
    }

    [STAThread]
    public static void vTest()
    {
      try
      {
        string[] strlines = File.ReadAllLines(strRunFilePath);
        foreach (string s in strlines)
        {
          string[] args = s.Split('\t');
          frmMain f = CGlobal.objFrmMain;
          // Field 0 is cast to both frmMain.eDo and eTest, so the two enums must keep the same
          // numeric order.
          frmMain.eDo i=(frmMain.eDo)(int.Parse(args[0]));
          iTest = (eTest)(int.Parse(args[0]));
          // Arguments left unread by the previous action are dropped here, so each action sees
          // only its own fields.
          qArgs.Clear();
          for (int j=1; j<args.Length; j++)
            qArgs.Enqueue(args[j]);

          // Sync call for now.
          f.Invoke(new frmMain.___vDo(f.vDo), i);
          // A logon goes on in its own thread and may ask for this line's fields, so the next
          // line waits for it (and for its retry).
          System.Threading.Thread tLogon;
          while ((tLogon = f.tLogon) != null && tLogon.IsAlive)
            tLogon.Join();
        }

        // A failure on any line skips this, so bTesting stays true after an aborted run.
        bTesting = false;
      }
      catch (Exception x)
      {
        vLog(CTrace.eType.Exception, "vTest", "Exception. " + x);
        // Do not bother notifying user.
      }
    }

    /// <summary>
    /// Returns null when the queue is empty, because Dequeue throws on an empty queue and the
    /// exception is caught.
    /// </summary>
    public static string GetArg()
    {
      try
      {
        // No contents check.
        return (string)qArgs.Dequeue();
      }
      catch (Exception x)
      {
        vLog(CTrace.eType.Exception, "GetArg", "Exception. " + x);
        return null;
      }
    }

    public enum eTest
    {
      logon,
      logout,
      addSingleFrom,
      addFrom,
      selectFrom,
      addRecipients,
      sendAlert,
      exit
    };
  }
}
