using System.Collections.Generic;
using System.Data;

namespace IMAlertsStudio
{
  /// <summary>
  /// State shared by the main window, its dialogs and the worker threads. The dialogs are
  /// created once by Program.Main, before the main window loads.
  /// </summary>
  public static class CGlobal
  {
    public static frmMain objFrmMain;
    public static frmSenders objFrmSenders;
    public static frmSelectFrom objFrmSelectFrom;
    public static frmSubjectLine objFrmSubjectLine;
    public static frmLogon objFrmLogon;

    public static CLync _objLync;

    public static DataTable dtSenders;
    public static DataTable dtRecipients;
    public static DataTable dtOutcome;
    public static List<CSender> aSenders;

    public static string _strSenderUri;
    public static string _strUserName;
    public static string _strUserDomain;
    public static string _strHtmlMessage;
    public static string _strSubjectLine;
    public static int _iPri;

    /// <summary>
    /// Set when logon signed out the account the client was using, so exit can offer to sign
    /// it back in.
    /// </summary>
    public static bool bLyncWasShutdown = false;
    public static string _strInitLyncClientAccountUri;
  }
}
