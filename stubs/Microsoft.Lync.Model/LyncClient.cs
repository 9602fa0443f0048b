// Stand-in for the Lync 2010 client, reached through its SDK assembly Microsoft.Lync.Model. The
// real client is a host program that cannot be had here; this in-process client keeps its state
// (uninitialized, signed out, signed in, and as whom) and does its work on worker threads, as the
// real client's callbacks arrive. Only the members the program calls.
//
// Settings, read when the client is first got:
//   LYNC_STUB_SIGNED_IN_AS  a sip: URI the client starts signed in as (unset: uninitialized)
//   LYNC_STUB_OUTBOX        file each delivered message is appended to
//                           (default: lync-outbox.txt in the system temp folder)
// UI suppression is read from HKEY_CURRENT_USER\Software\Microsoft\Communicator UISuppressionMode.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Microsoft.Win32;

namespace Microsoft.Lync.Model
{
  public enum ClientState
  {
    Uninitialized,
    SignedOut,
    SigningIn,
    SignedIn,
    SigningOut
  }

  /// <summary>
  /// The client's failures carry a COM HRESULT in HResult, as the SDK's exceptions do.
  /// </summary>
  public class LyncClientException : Exception
  {
    internal const int E_ABORT = unchecked((int)0x80004004);
    internal const int E_UNEXPECTED = unchecked((int)0x8000FFFF);
    internal const int E_INVALIDARG = unchecked((int)0x80070057);
    internal const int E_LOGON_FAILURE = unchecked((int)0x8007052E);

    internal LyncClientException(string strMessage, int hr) : base(strMessage)
    {
      HResult = hr;
    }
  }

  /// <summary>
  /// One client per process, as there is one client program per desktop.
  /// </summary>
  public class LyncClient
  {
    static LyncClient _objClient;
    static readonly object objLock = new object();

    ClientState _iState;
    string _strSelfUri;
    // Accounts whose password the client keeps: they sign in without being asked.
    readonly List<string> _lSavedPasswords = new List<string>();
    internal readonly string _strOutbox;

    public static LyncClient GetClient()
    {
      lock (objLock)
      {
        if (_objClient == null)
        {
          _objClient = new LyncClient();
        }
        return _objClient;
      }
    }

    LyncClient()
    {
      string strSignedInAs = Environment.GetEnvironmentVariable("LYNC_STUB_SIGNED_IN_AS");
      if (String.IsNullOrEmpty(strSignedInAs))
      {
        _iState = ClientState.Uninitialized;
      }
      else
      {
        _iState = ClientState.SignedIn;
        _strSelfUri = strSignedInAs;
        _lSavedPasswords.Add(strSignedInAs.ToLowerInvariant());
      }
      _strOutbox = Environment.GetEnvironmentVariable("LYNC_STUB_OUTBOX");
      if (String.IsNullOrEmpty(_strOutbox))
      {
        _strOutbox = Path.Combine(Path.GetTempPath(), "lync-outbox.txt");
      }
      Self = new Self(this);
      ContactManager = new ContactManager();
      ConversationManager = new Microsoft.Lync.Model.Conversation.ConversationManager(this);
    }

    public ClientState State { get { return _iState; } }

    internal string strSelfUri { get { return _iState == ClientState.SignedIn ? _strSelfUri : null; } }

    /// <summary>
    /// Read at every call, so a change of the registry value shows at once.
    /// </summary>
    public bool InSuppressedMode
    {
      get
      {
        object o = Registry.GetValue(@"HKEY_CURRENT_USER\Software\Microsoft\Communicator", "UISuppressionMode", 0);
        return o is int && (int)o == 1;
      }
    }

    public Self Self { get; private set; }
    public ContactManager ContactManager { get; private set; }
    public Microsoft.Lync.Model.Conversation.ConversationManager ConversationManager { get; private set; }

    /// <summary>
    /// Raised on the client's thread, in UI suppression mode only, when a sign-in has no password.
    /// </summary>
    public event EventHandler<CredentialRequestedEventArgs> CredentialRequested;

    internal void vRequireState(ClientState iState)
    {
      if (_iState != iState)
      {
        throw new LyncClientException("The client is " + _iState + ", not " + iState + ".", LyncClientException.E_UNEXPECTED);
      }
    }

    /// <summary>
    /// Only a client in UI suppression mode is initialized by a program.
    /// </summary>
    public IAsyncResult BeginInitialize(AsyncCallback cb, object objState)
    {
      vRequireState(ClientState.Uninitialized);
      return StubAsyncResult.Start(delegate
      {
        if (!InSuppressedMode)
        {
          throw new LyncClientException("The client is not in UI suppression mode.", LyncClientException.E_UNEXPECTED);
        }
        _iState = ClientState.SignedOut;
      }, cb, objState);
    }

    public void EndInitialize(IAsyncResult ar)
    {
      StubAsyncResult.End(ar);
    }

    /// <summary>
    /// Without a password, a kept one is used, or else the credentials are asked for. An empty
    /// password is refused.
    /// </summary>
    public IAsyncResult BeginSignIn(string strUserUri, string strDomainAndUsername, string strPassword, AsyncCallback cb, object objState)
    {
      vRequireState(ClientState.SignedOut);
      _iState = ClientState.SigningIn;
      return StubAsyncResult.Start(delegate
      {
        try
        {
          bool bSave = false;
          if (strPassword == null && !_lSavedPasswords.Contains(strUserUri.ToLowerInvariant()))
          {
            CredentialRequestedEventArgs e = new CredentialRequestedEventArgs();
            EventHandler<CredentialRequestedEventArgs> handler = CredentialRequested;
            if (InSuppressedMode && handler != null)
            {
              handler(this, e);
            }
            if (!e._bSubmitted)
            {
              throw new LyncClientException("No credentials were given.", LyncClientException.E_ABORT);
            }
            strPassword = e._strPassword;
            bSave = e._bSavePassword;
          }
          if (strPassword != null && strPassword.Length == 0)
          {
            throw new LyncClientException("Logon failure: the password is empty.", LyncClientException.E_LOGON_FAILURE);
          }
          if (bSave)
          {
            _lSavedPasswords.Add(strUserUri.ToLowerInvariant());
          }
          _strSelfUri = strUserUri;
          _iState = ClientState.SignedIn;
        }
        catch
        {
          _iState = ClientState.SignedOut;
          throw;
        }
      }, cb, objState);
    }

    public void EndSignIn(IAsyncResult ar)
    {
      StubAsyncResult.End(ar);
    }

    public IAsyncResult BeginSignOut(AsyncCallback cb, object objState)
    {
      vRequireState(ClientState.SignedIn);
      _iState = ClientState.SigningOut;
      return StubAsyncResult.Start(delegate
      {
        _strSelfUri = null;
        _iState = ClientState.SignedOut;
      }, cb, objState);
    }

    public void EndSignOut(IAsyncResult ar)
    {
      StubAsyncResult.End(ar);
    }
  }

  public class CredentialRequestedEventArgs : EventArgs
  {
    internal bool _bSubmitted;
    internal string _strPassword;
    internal bool _bSavePassword;

    internal CredentialRequestedEventArgs() { }

    public void Submit(string strDomainAndUsername, string strPassword, bool bSavePassword)
    {
      _bSubmitted = true;
      _strPassword = strPassword ?? "";
      _bSavePassword = bSavePassword;
    }

    public void Cancel()
    {
      _bSubmitted = false;
    }
  }

  public class Contact
  {
    internal Contact(string strUri)
    {
      Uri = strUri;
    }

    public string Uri { get; private set; }
  }

  public class ContactManager
  {
    internal ContactManager() { }

    public Contact GetContactByUri(string strUri)
    {
      return new Contact(strUri);
    }
  }

  /// <summary>
  /// The signed-in user; Contact is null while nobody is signed in.
  /// </summary>
  public class Self
  {
    readonly LyncClient _objClient;

    internal Self(LyncClient objClient)
    {
      _objClient = objClient;
    }

    public Contact Contact
    {
      get
      {
        string strUri = _objClient.strSelfUri;
        return strUri == null ? null : new Contact(strUri);
      }
    }
  }

  /// <summary>
  /// Runs an operation on a worker thread, then calls back; End rethrows the operation's failure.
  /// </summary>
  internal class StubAsyncResult : IAsyncResult
  {
    readonly ManualResetEvent _evtDone = new ManualResetEvent(false);
    Exception _ex;

    StubAsyncResult(object objState)
    {
      AsyncState = objState;
    }

    public object AsyncState { get; private set; }
    public WaitHandle AsyncWaitHandle { get { return _evtDone; } }
    public bool CompletedSynchronously { get { return false; } }
    public bool IsCompleted { get; private set; }

    internal static IAsyncResult Start(Action fWork, AsyncCallback cb, object objState)
    {
      StubAsyncResult ar = new StubAsyncResult(objState);
      ThreadPool.QueueUserWorkItem(delegate
      {
        try
        {
          fWork();
        }
        catch (Exception ex)
        {
          ar._ex = ex;
        }
        ar.IsCompleted = true;
        ar._evtDone.Set();
        if (cb != null)
        {
          cb(ar);
        }
      });
      return ar;
    }

    internal static void End(IAsyncResult ar)
    {
      StubAsyncResult objResult = (StubAsyncResult)ar;
      objResult._evtDone.WaitOne();
      if (objResult._ex != null)
      {
        throw objResult._ex;
      }
    }
  }
}
