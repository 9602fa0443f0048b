using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using System.Threading;

namespace IMAlertsStudio
{
  /// <summary>
  /// Appends one timestamped line per entry to the log file. Entries pass the filter read from
  /// TraceFilter.txt beside the exe; without that file everything is logged.
  /// </summary>
  public static class CTrace
  {
    public enum eType
    {
      FunctionEntry,
      FunctionExit,
      BlockEntry,
      BlockExit,
      Variable,
      OutputVariable,
      Information,
      Failure,
      Exception
    };

    public static string strLogFName = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Contoso Labs", "IMAlertsStudio", "IMAlertsStudio.log");

    internal static CTraceFilterSettings _objFilter = objLoadFilter(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "TraceFilter.txt"));

    static readonly object objLock = new object();

    public static void vLogMaster(eType iType, string strModule, string strFunction, string strDescription)
    {
      if (!bInclude(_objFilter, strFunction, strDescription))
        return;

      string strLine = String.Format("{0:yyyy-MM-dd HH:mm:ss.fff}\t{1}\t{2}\t{3}\t{4}\t{5}",
        DateTime.Now, Thread.CurrentThread.ManagedThreadId, iType, strModule, strFunction, strDescription);
      // Workers log too, so writes are serialized.
      lock (objLock)
      {
        Directory.CreateDirectory(Path.GetDirectoryName(strLogFName));
        File.AppendAllText(strLogFName, strLine + Environment.NewLine);
      }
    }

    /// <summary>
    /// Excluded functions are dropped, included ones kept, the rest follow bDefaultInclude. A kept
    /// entry is still dropped when its description matches one of its function's filters.
    /// </summary>
    static bool bInclude(CTraceFilterSettings objFilter, string strFunction, string strDescription)
    {
      string strKey = strFunction ?? "";
      bool bKeep;
      if (objFilter.lFunctionsExcluded.Contains(strKey))
        bKeep = false;
      else if (objFilter.lFunctionsIncluded.Contains(strKey))
        bKeep = true;
      else
        bKeep = objFilter.bDefaultInclude;

      string[] astrPatterns;
      if (bKeep && objFilter.lDescriptionFilters.TryGetValue(strKey, out astrPatterns))
      {
        foreach (string strPattern in astrPatterns)
        {
          if (Regex.IsMatch(strDescription ?? "", strPattern))
            return false;
        }
      }
      return bKeep;
    }

    /// <summary>
    /// One setting a line, tab-separated: DefaultInclude true|false, Include function,
    /// Exclude function, Filter function pattern. Lines starting with # are comments.
    /// </summary>
    internal static CTraceFilterSettings objLoadFilter(string strFName)
    {
      CTraceFilterSettings objFilter = new CTraceFilterSettings();
      objFilter.bDefaultInclude = true;
      objFilter.lFunctionsIncluded = new List<string>();
      objFilter.lFunctionsExcluded = new List<string>();
      objFilter.lDescriptionFilters = new Dictionary<string, string[]>();
      if (!File.Exists(strFName))
        return objFilter;

      foreach (string strLine in File.ReadAllLines(strFName))
      {
        if (strLine.Trim().Length == 0 || strLine.StartsWith("#"))
          continue;
        string[] astr = strLine.Split('\t');
        switch (astr[0])
        {
          case "DefaultInclude": objFilter.bDefaultInclude = bool.Parse(astr[1]); break;
          case "Include": objFilter.lFunctionsIncluded.Add(astr[1]); break;
          case "Exclude": objFilter.lFunctionsExcluded.Add(astr[1]); break;
          case "Filter":
            {
              string[] astrOld;
              List<string> l = new List<string>();
              if (objFilter.lDescriptionFilters.TryGetValue(astr[1], out astrOld))
                l.AddRange(astrOld);
              l.Add(astr[2]);
              objFilter.lDescriptionFilters[astr[1]] = l.ToArray();
            }
            break;
        }
      }
      return objFilter;
    }
  }
}
