using System.Net;

namespace IMAlertsStudio
{
  /// <summary>
  /// A sender candidate read from Senders.xml.
  /// </summary>
  public class CSender
  {
    public string _strUri;
    public string _strDisplayName;
    public NetworkCredential _nc;
  }
}
