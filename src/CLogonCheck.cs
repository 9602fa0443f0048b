/*
 * Checks a user name, domain and password by asking Windows for an interactive logon through
 * LogonUserA, and turns a failure into readable text. AreCredentialsValid puts the machine name in
 * place of an empty domain, calls LogonUserA, and on failure reads the last Win32 error and gets
 * its system message from strGetErrorMessage. The logon token is closed in a finally block, so it
 * is released on success, failure or exception. Exceptions are logged through CTrace and then
 * rethrown.
 */
using System;
using System.Security.Permissions;
using System.Runtime.InteropServices;


namespace IMAlertsStudio
{
  //We use static methods, no need for instances.
  public static class CLogonCheck
  {
    public const int LOGON32_LOGON_INTERACTIVE = 2; //'Logon actions will result in interaction with a desktop.

    public const int LOGON32_PROVIDER_DEFAULT = 0;  //Use the standard logon provider
    private const uint FORMAT_MESSAGE_ALLOCATE_BUFFER = 0x00000100;
    private const uint FORMAT_MESSAGE_IGNORE_INSERTS = 0x00000200;
    private const uint FORMAT_MESSAGE_FROM_SYSTEM = 0x00001000;

    [DllImport("kernel32.dll", SetLastError = true, ExactSpelling = false)]
    static extern IntPtr LocalFree(IntPtr hMem);

    [DllImport("kernel32.dll", CallingConvention = CallingConvention.StdCall)]
    static extern uint FormatMessage([In] uint dwFlags, IntPtr lpSource, [In] uint
    dwMessageId, [In] uint dwLanguageId, out IntPtr lpBuffer, [In] uint nSize, IntPtr Arguments);

    [DllImport("advapi32.dll", SetLastError = true)]
    public static extern Int32 LogonUserA(String lpszUserName,
                                          String lpszDomain,
                                          String lpszPassword,
                                          int dwLogonType,
                                          int dwLogonProvider,
                                          ref IntPtr phToken);


    [DllImport("advapi32.dll", CharSet = System.Runtime.InteropServices.CharSet.Auto, SetLastError = true)]
    public static extern Int32 DuplicateToken(IntPtr hToken,
                                              int impersonationLevel,
                                              ref IntPtr hNewToken);

    [DllImport("advapi32.dll", CharSet = CharSet.Auto, SetLastError = true)]
    public static extern bool RevertToSelf();

    [DllImport("kernel32.dll", CharSet = System.Runtime.InteropServices.CharSet.Auto)]
    public static extern bool CloseHandle(IntPtr handle);

    static void vLog(CTrace.eType iType, string strFunction, string strDescription)
    {
      CTrace.vLogMaster(iType, "LogonCheck", strFunction, strDescription);
    }

    public static bool AreCredentialsValid(string sUsername, string sDomain,
    string sPassword, out string strMoreInformation)
    {
      string strFunction = "AreCredentialsValid";
      int returnValue;
      IntPtr userHandle = IntPtr.Zero;

      // Only the empty string is replaced here; a null domain goes to LogonUserA unchanged.
      if (sDomain == "") //Use local computer name if empty.
        sDomain = Environment.MachineName;

      strMoreInformation = null;

      try
      {

        //1. Check credentials.
        returnValue = LogonUserA(sUsername, sDomain, sPassword, LOGON32_LOGON_INTERACTIVE, LOGON32_PROVIDER_DEFAULT, ref userHandle);
        // LogonUserA returns nonzero on success. GetLastWin32Error can be read because the import
        // sets SetLastError.
        if (returnValue == 0) //If = 0, error, get LastError.
        {
          int hr = Marshal.GetLastWin32Error();
          // If strGetErrorMessage finds no text it returns null, and the message then holds only
          // the numeric code.
          strMoreInformation = "Invalid credentials.\r\n" + hr + " " + strGetErrorMessage(hr) + "\r\n";
          return false;
        }
      }
      catch(Exception x)
      {
        // The out message is set even though the caller gets the exception.
        strMoreInformation="Exception. More information:"+x.Message;
        vLog(CTrace.eType.Exception, strFunction, "Failed to check credentials. More information:" + x);
        throw x;
      }
      finally
      {
        // Release handles.
        if (userHandle != IntPtr.Zero)
          CloseHandle(userHandle); //User handle
      }
      return true;
    }

    static string strGetErrorMessage(int hr)
    {
      IntPtr lpMsgBuf = IntPtr.Zero;
      // With no CharSet given, the ANSI FormatMessageA is bound. ALLOCATE_BUFFER makes the system
      // allocate lpMsgBuf, so nSize 0 is only a minimum. IGNORE_INSERTS keeps placeholders
      // literal, since no arguments are passed. Language 0 lets the system pick.
      uint dwChars = FormatMessage(FORMAT_MESSAGE_ALLOCATE_BUFFER | FORMAT_MESSAGE_FROM_SYSTEM
        | FORMAT_MESSAGE_IGNORE_INSERTS,
        IntPtr.Zero, (uint)hr, 0, out lpMsgBuf, 0, IntPtr.Zero);
      // A zero count means no text for this code; no buffer was allocated, so nothing needs
      // freeing.
      if (dwChars == 0)
      {
        return null;
      }

      // Read as ANSI to match the ANSI entry point the import binds to.
      string sRet = Marshal.PtrToStringAnsi(lpMsgBuf);
      // The string has already been copied into managed memory, so the system buffer can be
      // released.
      lpMsgBuf = LocalFree(lpMsgBuf);
      return sRet;
    }
  }

}
