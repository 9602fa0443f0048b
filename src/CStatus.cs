/*
 * Writes a snapshot of shared state to the log, one entry per item, all under the function name
 * vLogStatus. It only reads CGlobal, the client wrapper and the directory roots, and its null
 * checks let it run before logon or lookup.
 */
namespace IMAlertsStudio
{
  /// <summary>
  /// Help > Log Status: writes the program's current state to the log.
  /// </summary>
  static class CStatus
  {
    static void vLog(CTrace.eType iType, string strFunction, string strDescription)
    {
      CTrace.vLogMaster(iType, "Status", strFunction, strDescription);
    }

    public static void vLogStatus()
    {
      const string strFunction = "vLogStatus";
      // The padded labels right-align, so the colons line up in the log.
      vLog(CTrace.eType.Information, strFunction, "     Sender Uri: " + CGlobal._strSenderUri);
      vLog(CTrace.eType.Information, strFunction, "Sender UserName: " + CGlobal._strUserName);
      vLog(CTrace.eType.Information, strFunction, "  Sender Domain: " + CGlobal._strUserDomain);
      // Logs 0 while the recipients table has not been created.
      vLog(CTrace.eType.Information, strFunction, "     Recipients: " + (CGlobal.dtRecipients == null ? 0 : CGlobal.dtRecipients.Rows.Count));
      vLog(CTrace.eType.Information, strFunction, "    Lync client: " + (CGlobal._objLync == null ? "not started" : CGlobal._objLync.strClientState()));
      vLog(CTrace.eType.Information, strFunction, "        IM root: " + (CActiveDirectory._deImRoot == null ? "not set" : CActiveDirectory._deImRoot.Path));
      vLog(CTrace.eType.Information, strFunction, "      Mail root: " + (CActiveDirectory._deExRoot == null ? "not set" : CActiveDirectory._deExRoot.Path));
    }
  }
}
