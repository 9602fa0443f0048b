namespace IMAlertsStudio
{
  // SKELETON: filled by the Lync work (issue 5).
  public class CLync
  {
    public int hrInit(frmMain objFrmMain) { return 0; }
    public int hrSignIn(string strUri, string strUserName, string strUserDomain, string strPassword) { return 0; }
    public int hrSignOut(bool b1, bool b2) { return 0; }
    public CConversation StartIMConversation(string strUri, string strSubject, int iPri) { return new CConversation(); }
    public string strClientState() { return ""; }
    public static string strError(uint hr) { return ""; }
    public static void vDisableUISuppresionMode() { }
    public static void RestartLyncClient() { }
  }
}
