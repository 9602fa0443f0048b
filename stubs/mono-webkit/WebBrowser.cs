// Stand-in for the browser engine behind Mono's System.Windows.Forms.WebBrowser: Mono loads it
// when MONO_BROWSER_ENGINE=webkit. It renders nothing; it loads a local page and runs its script.
using System;
using System.Threading;
using Mono.WebBrowser;
using Mono.WebBrowser.DOM;

namespace Mono.WebKit
{
  /// <summary>
  /// The engine Mono's WebBrowser control drives: navigation loads the page into a Document.
  /// </summary>
  public class WebBrowser : IWebBrowser
  {
    private Document _doc;
    private string _strUrl;
    private readonly Navigation _nav;

    public WebBrowser()
    {
      _nav = new Navigation(this);
    }

    /// <summary>
    /// Starts loading a file URL. Like a real engine it returns at once; the page is read and its
    /// script run later on the caller's (UI) thread, then LoadFinished is raised.
    /// </summary>
    internal void vGo(string strUrl)
    {
      _doc = null;
      _strUrl = strUrl;
      // Sets the control's ReadyState back to Loading, so a second navigation is waited for too.
      LoadStarted?.Invoke(this, new LoadStartedEventArgs(strUrl, ""));
      SynchronizationContext ctx = SynchronizationContext.Current;
      ctx.Post(o => vFinishLoad(strUrl), null);
    }

    private void vFinishLoad(string strUrl)
    {
      // An exception thrown here would be swallowed by the message loop, and the caller's
      // wait for ReadyState Complete would never end: report it and finish the load anyway.
      try
      {
        Document doc = new Document(strUrl);
        _doc = doc;
        doc.vRunScripts();
      }
      catch (System.Exception ex)
      {
        Console.Error.WriteLine("mono-webkit: loading " + strUrl + " failed: " + ex);
      }
      LoadFinished?.Invoke(this, new LoadFinishedEventArgs(strUrl));
    }

    /// <summary>
    /// Mono's control asks for this whenever it is enabled or disabled, and forgets its document
    /// until the load finishes. A local page has not expired: it is kept as it is, with what the
    /// user typed, and the load is finished at once.
    /// </summary>
    internal void vReloadIfExpired()
    {
      if (_doc != null)
      {
        LoadFinished?.Invoke(this, new LoadFinishedEventArgs(_strUrl));
      }
    }

    public bool Load(IntPtr handle, int width, int height) { return true; }
    public void Resize(int width, int height) { }
    public void Activate() { }
    public void Deactivate() { }
    public void FocusOut() { }
    public void Shutdown() { }

    public IDocument Document { get { return _doc; } }
    public INavigation Navigation { get { return _nav; } }

    public event LoadStartedEventHandler LoadStarted;
    public event LoadFinishedEventHandler LoadFinished;

    // Subscribed by the control, never raised by this engine.
    public event NodeEventHandler MouseClick { add { } remove { } }
    public event EventHandler Focus { add { } remove { } }
    public event CreateNewWindowEventHandler CreateNewWindow { add { } remove { } }
    public event LoadCommitedEventHandler LoadCommited { add { } remove { } }
    public event ProgressChangedEventHandler ProgressChanged { add { } remove { } }
    public event AlertEventHandler Alert { add { } remove { } }
    public event StatusChangedEventHandler StatusChanged { add { } remove { } }
    public event SecurityChangedEventHandler SecurityChanged { add { } remove { } }
    public event ContextMenuEventHandler ContextMenuShown { add { } remove { } }

    public void ExecuteScript(string script) { throw new NotImplementedException(); }
    public void FocusIn(FocusOption focus) { throw new NotImplementedException(); }
    public void Render(byte[] data) { throw new NotImplementedException(); }
    public void Render(string html) { throw new NotImplementedException(); }
    public void Render(string html, string uri, string contentType) { throw new NotImplementedException(); }
    public bool Initialized { get { throw new NotImplementedException(); } }
    public bool Offline { get { throw new NotImplementedException(); } set { throw new NotImplementedException(); } }
    public IWindow Window { get { throw new NotImplementedException(); } }
    public event NodeEventHandler KeyDown { add { throw new NotImplementedException(); } remove { throw new NotImplementedException(); } }
    public event NodeEventHandler KeyPress { add { throw new NotImplementedException(); } remove { throw new NotImplementedException(); } }
    public event NodeEventHandler KeyUp { add { throw new NotImplementedException(); } remove { throw new NotImplementedException(); } }
    public event NodeEventHandler MouseDoubleClick { add { throw new NotImplementedException(); } remove { throw new NotImplementedException(); } }
    public event NodeEventHandler MouseDown { add { throw new NotImplementedException(); } remove { throw new NotImplementedException(); } }
    public event NodeEventHandler MouseEnter { add { throw new NotImplementedException(); } remove { throw new NotImplementedException(); } }
    public event NodeEventHandler MouseLeave { add { throw new NotImplementedException(); } remove { throw new NotImplementedException(); } }
    public event NodeEventHandler MouseMove { add { throw new NotImplementedException(); } remove { throw new NotImplementedException(); } }
    public event NodeEventHandler MouseUp { add { throw new NotImplementedException(); } remove { throw new NotImplementedException(); } }
    public event NavigationRequestedEventHandler NavigationRequested { add { throw new NotImplementedException(); } remove { throw new NotImplementedException(); } }
  }

  /// <summary>
  /// Navigation of one browser: going to a URL, and reloading if expired.
  /// </summary>
  internal class Navigation : INavigation
  {
    private readonly WebBrowser _browser;

    public Navigation(WebBrowser browser)
    {
      _browser = browser;
    }

    public void Go(string url) { _browser.vGo(url); }

    /// <summary>
    /// Reload if expired (ReloadOption.None), the only kind the control asks for here.
    /// </summary>
    public void Reload(ReloadOption option)
    {
      if (option != ReloadOption.None)
      {
        throw new NotImplementedException();
      }
      _browser.vReloadIfExpired();
    }

    public bool Back() { throw new NotImplementedException(); }
    public bool Forward() { throw new NotImplementedException(); }
    public void Go(int index) { throw new NotImplementedException(); }
    public void Go(int index, bool relative) { throw new NotImplementedException(); }
    public void Go(string url, LoadFlags flags) { throw new NotImplementedException(); }
    public void Home() { throw new NotImplementedException(); }
    public void Reload() { throw new NotImplementedException(); }
    public void Stop() { throw new NotImplementedException(); }
    public bool CanGoBack { get { throw new NotImplementedException(); } }
    public bool CanGoForward { get { throw new NotImplementedException(); } }
    public int HistoryCount { get { throw new NotImplementedException(); } }
  }
}
