namespace IMAlertsStudio
{
  // SKELETON: filled by the Lync work (issue 5).
  public class CConversation
  {
    public uint hrSendMessage(string strHtml) { return 0; }
    public void End() { }
  }
}
