using System;
using System.Windows.Forms;
using Microsoft.Lync.Model;
using Microsoft.Lync.Model.Conversation;
using Microsoft.Win32;

namespace IMAlertsStudio
{
  /// <summary>
  /// Drives the Lync client through its SDK: UI suppression, sign-in as the sender, one
  /// conversation per recipient. Each asynchronous call waits on a CAsyncOutcome that its
  /// callback completes; the callbacks run on the client's threads.
  /// </summary>
  public class CLync
  {
    const string strCommunicatorKey = @"Software\Microsoft\Communicator";

    LyncClient _objClient;
    frmMain _objFrmMain;
    string _strSignInUri;
    string _strDomainAndUsername;

    static void vLog(CTrace.eType iType, string strFunction, string strDescription)
    {
      CTrace.vLogMaster(iType, "Lync", strFunction, strDescription);
    }

    /// <summary>
    /// Starts a client call and blocks until its callback has run the matching End call.
    /// Returns 0, the HRESULT of the client's exception, or 500 for any other exception.
    /// </summary>
    internal static int hrCall(string strCall, Func<AsyncCallback, CAsyncOutcome, IAsyncResult> fBegin, Action<IAsyncResult> fEnd)
    {
      CAsyncOutcome objOutcome = new CAsyncOutcome(strCall);
      fBegin(delegate (IAsyncResult ar)
      {
        CAsyncOutcome o = (CAsyncOutcome)ar.AsyncState;
        try
        {
          fEnd(ar);
          o._hr = 0;
        }
        catch (LyncClientException ex)
        {
          o._hr = ex.HResult;
          vLog(CTrace.eType.Failure, strCall, ex.Message);
        }
        catch (Exception ex)
        {
          o._hr = 500;
          vLog(CTrace.eType.Exception, strCall, "Exception. " + ex);
        }
        o.evtCompleted.Set();
      }, objOutcome);
      objOutcome.evtCompleted.WaitOne();
      vLog(CTrace.eType.Information, strCall, "Outcome: 0x" + objOutcome._hr.ToString("X8"));
      return objOutcome._hr;
    }

    static void vSetUISuppressionMode(int iMode)
    {
      try
      {
        using (RegistryKey key = Registry.CurrentUser.CreateSubKey(strCommunicatorKey))
        {
          key.SetValue("UISuppressionMode", iMode, RegistryValueKind.DWord);
        }
      }
      catch (Exception ex)
      {
        vLog(CTrace.eType.Exception, "vSetUISuppressionMode", "Exception. " + ex);
      }
    }

    static bool bSameUri(string strUri1, string strUri2)
    {
      return String.Equals(strUri1, strUri2, StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Puts the client in UI suppression mode. A client signed in as another account than the
    /// sender is signed out only if the user agrees (-1 when not). An uninitialized client is
    /// initialized.
    /// </summary>
    public int hrInit(frmMain objFrmMain)
    {
      const string strFunction = "hrInit";
      int hr = 0;
      try
      {
        _objFrmMain = objFrmMain;
        vSetUISuppressionMode(1);
        _objClient = LyncClient.GetClient();
        vLog(CTrace.eType.Information, strFunction, "Client: " + strClientState());

        if (_objClient.State == ClientState.SignedIn && !bSameUri(_objClient.Self.Contact.Uri, CGlobal._strSenderUri))
        {
          DialogResult dr = (DialogResult)objFrmMain.Invoke(new frmMain.___ShowConfirmSignOut(objFrmMain.ShowSignoutConfirmation));
          if (dr != DialogResult.Yes)
          {
            vLog(CTrace.eType.Information, strFunction, "The user keeps the client's account signed in.");
            return -1;
          }
          hr = hrSignOut(true, false);
          if (hr != 0)
          {
            return hr;
          }
        }

        if (_objClient.State == ClientState.Uninitialized)
        {
          LyncClient c = _objClient;
          hr = hrCall("BeginInitialize", (cb, o) => c.BeginInitialize(cb, o), c.EndInitialize);
        }
      }
      catch (Exception ex)
      {
        hr = 500;
        vLog(CTrace.eType.Exception, strFunction, "Exception. " + ex);
      }
      return hr;
    }

    /// <summary>
    /// Signs in as strUri. Without a password the client may ask for credentials, which the
    /// logon dialog gives; Cancel there fails the sign-in.
    /// </summary>
    public int hrSignIn(string strUri, string strUserName, string strUserDomain, string strPassword)
    {
      const string strFunction = "hrSignIn";
      int hr = 0;
      try
      {
        if (_objClient.State == ClientState.SignedIn && bSameUri(_objClient.Self.Contact.Uri, strUri))
        {
          vLog(CTrace.eType.Information, strFunction, "Already signed in as " + strUri);
          return 0;
        }
        _strSignInUri = strUri;
        _strDomainAndUsername = String.IsNullOrEmpty(strUserDomain) ? strUserName : strUserDomain + "\\" + strUserName;
        LyncClient c = _objClient;
        c.CredentialRequested += vCredentialRequested;
        try
        {
          hr = hrCall("BeginSignIn", (cb, o) => c.BeginSignIn(strUri, _strDomainAndUsername, strPassword, cb, o), c.EndSignIn);
        }
        finally
        {
          c.CredentialRequested -= vCredentialRequested;
        }
      }
      catch (Exception ex)
      {
        hr = 500;
        vLog(CTrace.eType.Exception, strFunction, "Exception. " + ex);
      }
      return hr;
    }

    /// <summary>
    /// Runs on the client's thread: shows the logon dialog on the UI thread and hands its answer
    /// to the client.
    /// </summary>
    void vCredentialRequested(object sender, CredentialRequestedEventArgs e)
    {
      try
      {
        object[] aArgs = new object[] { _strSignInUri, DialogResult.None, null, false };
        _objFrmMain.Invoke(new frmMain.___vShowLogonDialog(_objFrmMain.vShowLogonDialog), aArgs);
        if ((DialogResult)aArgs[1] == DialogResult.OK)
        {
          e.Submit(_strDomainAndUsername, (string)aArgs[2], (bool)aArgs[3]);
        }
        else
        {
          vLog(CTrace.eType.Information, "vCredentialRequested", "The user cancelled the logon dialog.");
          e.Cancel();
        }
      }
      catch (Exception ex)
      {
        vLog(CTrace.eType.Exception, "vCredentialRequested", "Exception. " + ex);
        e.Cancel();
      }
    }

    /// <summary>
    /// Signs the client out if it is signed in. With bRecordAccount the account is kept, once,
    /// as the one to restart the client with at exit. The second argument is not read.
    /// </summary>
    public int hrSignOut(bool bRecordAccount, bool b2)
    {
      const string strFunction = "hrSignOut";
      int hr = 0;
      try
      {
        if (_objClient == null || _objClient.State != ClientState.SignedIn)
        {
          vLog(CTrace.eType.Information, strFunction, "Not signed in.");
          return 0;
        }
        string strAccount = _objClient.Self.Contact.Uri;
        LyncClient c = _objClient;
        hr = hrCall("BeginSignOut", (cb, o) => c.BeginSignOut(cb, o), c.EndSignOut);
        if (hr == 0 && bRecordAccount && !CGlobal.bLyncWasShutdown)
        {
          CGlobal._strInitLyncClientAccountUri = strAccount;
          CGlobal.bLyncWasShutdown = true;
          vLog(CTrace.eType.Information, strFunction, "Signed out the client's account " + strAccount);
        }
      }
      catch (Exception ex)
      {
        hr = 500;
        vLog(CTrace.eType.Exception, strFunction, "Exception. " + ex);
      }
      return hr;
    }

    /// <summary>
    /// A conversation with strUri as its participant, its subject and importance set (priority 2
    /// is urgent: high importance). Throws when the client cannot start it.
    /// </summary>
    public CConversation StartIMConversation(string strUri, string strSubject, int iPri)
    {
      try
      {
        Conversation c = _objClient.ConversationManager.AddConversation();
        c.AddParticipant(_objClient.ContactManager.GetContactByUri(strUri));
        hrCall("BeginSetProperty Subject", (cb, o) => c.BeginSetProperty(ConversationProperty.Subject, strSubject, cb, o), c.EndSetProperty);
        ConversationImportance iImportance = iPri == 2 ? ConversationImportance.High : ConversationImportance.Normal;
        hrCall("BeginSetProperty Importance", (cb, o) => c.BeginSetProperty(ConversationProperty.Importance, iImportance, cb, o), c.EndSetProperty);
        return new CConversation(c);
      }
      catch (Exception ex)
      {
        vLog(CTrace.eType.Exception, "StartIMConversation", "Exception. " + ex);
        throw;
      }
    }

    /// <summary>
    /// The client's state, account and UI suppression, for the status log.
    /// </summary>
    public string strClientState()
    {
      if (_objClient == null)
      {
        return "not used yet";
      }
      Contact objSelf = _objClient.Self.Contact;
      return _objClient.State + ", account: " + (objSelf == null ? "none" : objSelf.Uri)
        + ", UI suppression: " + (_objClient.InSuppressedMode ? "on" : "off");
    }

    /// <summary>
    /// The description shown beside an outcome in Results.
    /// </summary>
    public static string strError(uint hr)
    {
      switch (hr)
      {
        case 0: return "Delivered.";
        case 500: return "Exception: the conversation could not be started or the message not sent.";
        case 0x80004004: return "Cancelled: no credentials were given.";
        case 0x8000FFFF: return "The client is not in a state that allows this (not signed in?).";
        case 0x80070057: return "Invalid recipient: the address is not a sip:user@domain URI.";
        case 0x8007052E: return "Logon failure: wrong user name or password.";
        default: return "Failed with error 0x" + hr.ToString("X8") + ".";
      }
    }

    public static void vDisableUISuppressionMode()
    {
      vSetUISuppressionMode(0);
    }

    /// <summary>
    /// At exit: signs the client back in as the account logon signed out.
    /// </summary>
    public static void RestartLyncClient()
    {
      const string strFunction = "RestartLyncClient";
      try
      {
        LyncClient c = LyncClient.GetClient();
        if (c.State == ClientState.SignedIn)
        {
          hrCall("BeginSignOut", (cb, o) => c.BeginSignOut(cb, o), c.EndSignOut);
        }
        int hr = hrCall("BeginSignIn", (cb, o) => c.BeginSignIn(CGlobal._strInitLyncClientAccountUri, null, null, cb, o), c.EndSignIn);
        vLog(hr == 0 ? CTrace.eType.Information : CTrace.eType.Failure, strFunction, (hr == 0 ? "Signed in again as " : "Failed to sign in again as ")
          + CGlobal._strInitLyncClientAccountUri + (hr == 0 ? "" : ": " + strError((uint)hr)));
      }
      catch (Exception ex)
      {
        vLog(CTrace.eType.Exception, strFunction, "Exception. " + ex);
      }
    }
  }
}
