using System.Threading;

namespace IMAlertsStudio
{
  // An instance of this class will coordinate between the MainForm
  // asynchronous event handlers.  The caller blocks while waiting
  // for the event handler to set the outcome and signal that it is
  // completed.  The class is uncomplicated, it takes note of the
  // last asynchronous call and the HRESULT outcome of that call.
  // Notice this object does not take care of threading issues.
  // (because the operations are synchronous)
  public class CAsyncOutcome
  {
    /// <summary>
    /// The caller blocks on evtCompleted. The handler must set _hr before calling Set so the
    /// waiting caller reads the final value. The event is created unsignaled and stays signaled
    /// once set, until it is reset.
    /// </summary>
    public object _objState;
    public int _hr;
    public ManualResetEvent evtCompleted = new ManualResetEvent(false);

    public CAsyncOutcome(object obj)
    {
      _objState = obj;
    }
  }
}
