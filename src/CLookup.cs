using System;
using System.Collections.Generic;
using System.Data;
using System.Threading;

namespace IMAlertsStudio
{
  /// <summary>
  /// Resolves a batch of targets to recipients off the UI thread. CActiveDirectory's state is static
  /// and shared, so targets are looked up one at a time, across all instances.
  /// </summary>
  public class CLookup
  {
    static readonly object _objDirectoryLock = new object();

    readonly object _objLock = new object();
    readonly Queue<string> _aTargets = new Queue<string>();
    readonly CRecipients _objRecipients = new CRecipients();
    Thread _thWorker;

    static void vLog(CTrace.eType iType, string strFunction, string strDescription)
    {
      CTrace.vLogMaster(iType, "Lookup", strFunction, strDescription);
    }

    /// <summary>
    /// Queues the target and starts a worker when none is running.
    /// </summary>
    public void vStartLookup(string strTarget)
    {
      lock (_objLock)
      {
        _aTargets.Enqueue(strTarget);
        if (_thWorker == null)
        {
          _thWorker = new Thread(vWorker);
          _thWorker.IsBackground = true;
          _thWorker.Start();
        }
      }
    }

    /// <summary>
    /// Blocks until every queued target has been looked up.
    /// </summary>
    public void vWaitForLookupsToFinish()
    {
      while (true)
      {
        Thread th;
        lock (_objLock)
          th = _thWorker;
        if (th == null)
          return;
        th.Join();
      }
    }

    /// <summary>
    /// The recipients found so far: columns DN, Uri, SamAccountName, DisplayName.
    /// </summary>
    public void vGetLookupTable(out DataTable dt)
    {
      dt = _objRecipients.GetRecipientsTable();
    }

    /// <summary>
    /// Takes targets from the queue until it is empty, then clears _thWorker and ends.
    /// </summary>
    void vWorker()
    {
      while (true)
      {
        string strTarget;
        lock (_objLock)
        {
          if (_aTargets.Count == 0)
          {
            _thWorker = null;
            return;
          }
          strTarget = _aTargets.Dequeue();
        }
        lock (_objDirectoryLock)
          vLookup(strTarget);
      }
    }

    /// <summary>
    /// Sets the directory roots if they are not set yet, resolves the target and adds what it
    /// yields to the table.
    /// </summary>
    void vLookup(string strTarget)
    {
      const string strFunction = "vLookup";
      try
      {
        if (CActiveDirectory._deExRoot == null)
        {
          int hrRoot = CActiveDirectory.hrGetImAdExConfigContainer();
          if (hrRoot != 0)
            vLog(CTrace.eType.Failure, strFunction, "Directory roots not found. Outcome: " + hrRoot);
        }

        List<CRecipient> aRecipients;
        int hr = CSingleTarget.hrGetSingleTarget(strTarget, out aRecipients);
        int cRecipients = 0;
        if (aRecipients != null)
        {
          foreach (CRecipient r in aRecipients)
          {
            _objRecipients.Add(r);
            cRecipients++;
          }
        }
        vLog(cRecipients > 0 ? CTrace.eType.Information : CTrace.eType.Failure, strFunction,
          "Target: " + strTarget + " Outcome: " + hr + " Recipients: " + cRecipients);
      }
      catch (Exception ex)
      {
        vLog(CTrace.eType.Exception, strFunction, "Target: " + strTarget + " Exception. " + ex);
      }
    }
  }
}
