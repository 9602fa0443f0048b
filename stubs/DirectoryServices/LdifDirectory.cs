// Stand-in for the directory (Active Directory behind System.DirectoryServices): the entries live in
// an LDIF file, named by the environment variable IMALERTS_LDIF, by default directory.ldif beside
// this assembly.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;

namespace System.DirectoryServices
{
  /// <summary>
  /// The directory's work: binds by DN, subtree searches with LDAP filters, ranged reads of
  /// multi-valued attributes. The file is read again when it changes.
  /// </summary>
  static class LdifDirectory
  {
    class LdifEntry
    {
      public string strDn;
      public string strKey;
      public Dictionary<string, List<object>> dictValues = new Dictionary<string, List<object>>(StringComparer.OrdinalIgnoreCase);
    }

    // Values are typed as the directory's schema gives them; attributes not named here are strings.
    static readonly string[] astrIntegerAttributes = { "sAMAccountType" };
    static readonly string[] astrBinaryAttributes = { "objectSid" };

    static readonly object _objLock = new object();
    static string _strLoadedFName;
    static DateTime _dtLoadedWrite;
    static List<LdifEntry> _aEntries;

    /// <summary>
    /// The object's attributes, for DirectoryEntry. RootDSE answers defaultNamingContext.
    /// </summary>
    public static Dictionary<string, List<object>> dictBind(string strPath)
    {
      List<LdifEntry> aEntries = aLoad();
      string strDn = strDnOfPath(strPath);
      if (String.Equals(strDn, "RootDSE", StringComparison.OrdinalIgnoreCase))
      {
        // Only defaultNamingContext is answered here, whereas AD's rootDSE also publishes
        // attributes such as namingContexts, configurationNamingContext and schemaNamingContext,
        // which come back absent.
        Dictionary<string, List<object>> dictRootDse = new Dictionary<string, List<object>>(StringComparer.OrdinalIgnoreCase);
        dictRootDse["defaultNamingContext"] = new List<object> { objDefaultNamingContext(aEntries).strDn };
        return dictRootDse;
      }
      return new Dictionary<string, List<object>>(objFind(aEntries, strDn).dictValues, StringComparer.OrdinalIgnoreCase);
    }

    /// <summary>
    /// The matching entries in the subtree under the root, in file order, each with the attributes
    /// asked for (all when none are) under lower-case names, plus adspath.
    /// </summary>
    public static List<Dictionary<string, List<object>>> aSearch(string strRootPath, string strFilter, StringCollection aProperties)
    {
      List<LdifEntry> aEntries = aLoad();
      LdifEntry objRoot = strRootPath == null ? objDefaultNamingContext(aEntries) : objFind(aEntries, strDnOfPath(strRootPath));
      int i = 0;
      Func<LdifEntry, bool> fnMatch = fnParseFilter(strFilter, ref i);
      if (i != strFilter.Length)
        throw new ArgumentException("The (" + strFilter + ") search filter is invalid.");

      // Every match is returned with no size limit, whereas AD returns at most its MaxPageSize
      // (1000 by default) to a search that does not page.
      List<Dictionary<string, List<object>>> aResults = new List<Dictionary<string, List<object>>>();
      foreach (LdifEntry e in aEntries)
      {
        if ((e.strKey == objRoot.strKey || e.strKey.EndsWith("," + objRoot.strKey)) && fnMatch(e))
          aResults.Add(dictResult(e, aProperties));
      }
      return aResults;
    }

    static Dictionary<string, List<object>> dictResult(LdifEntry e, StringCollection aProperties)
    {
      Dictionary<string, List<object>> dictValues = new Dictionary<string, List<object>>(StringComparer.OrdinalIgnoreCase);
      if (aProperties.Count == 0)
      {
        foreach (KeyValuePair<string, List<object>> kv in e.dictValues)
          dictValues[kv.Key.ToLowerInvariant()] = kv.Value;
      }
      foreach (string strProperty in aProperties)
      {
        List<object> aValues;
        int iRange = strProperty.IndexOf(";range=", StringComparison.OrdinalIgnoreCase);
        if (iRange >= 0)
          vAddRange(dictValues, e, strProperty.Substring(0, iRange), strProperty.Substring(iRange + 7));
        else if (e.dictValues.TryGetValue(strProperty, out aValues))
          dictValues[strProperty.ToLowerInvariant()] = aValues;
      }
      dictValues["adspath"] = new List<object> { "LDAP://" + e.strDn };
      return dictValues;
    }

    /// <summary>
    /// A request for attr;range=lo-hi answers the slice under that name while values remain past
    /// hi; the slice that reaches the last value comes back as attr;range=lo-*.
    /// </summary>
    static void vAddRange(Dictionary<string, List<object>> dictValues, LdifEntry e, string strAttribute, string strRange)
    {
      List<object> aAll;
      if (!e.dictValues.TryGetValue(strAttribute, out aAll))
        return;
      string[] astrBounds = strRange.Split('-');
      int iLow = int.Parse(astrBounds[0]);
      if (iLow >= aAll.Count)
        return;
      // The slice is as wide as asked, while AD caps each slice at its MaxValRange limit, so
      // attr;range=0-* stops short of a long list there but holds every value here.
      int iHigh = astrBounds[1] == "*" ? aAll.Count - 1 : Math.Min(int.Parse(astrBounds[1]), aAll.Count - 1);
      string strHigh = iHigh == aAll.Count - 1 ? "*" : iHigh.ToString();
      dictValues[(strAttribute + ";range=" + iLow + "-" + strHigh).ToLowerInvariant()] = aAll.GetRange(iLow, iHigh - iLow + 1);
    }

    /// <summary>
    /// Parses one parenthesized filter from position i: (&...), (|...), (!...), (attr=*) or
    /// (attr=value) with \XX escapes; equality ignores case.
    /// </summary>
    static Func<LdifEntry, bool> fnParseFilter(string strFilter, ref int i)
    {
      if (i >= strFilter.Length || strFilter[i] != '(')
        throw new ArgumentException("The (" + strFilter + ") search filter is invalid.");
      i++;
      Func<LdifEntry, bool> fn;
      char c = i < strFilter.Length ? strFilter[i] : ')';
      if (c == '&' || c == '|')
      {
        i++;
        List<Func<LdifEntry, bool>> aParts = new List<Func<LdifEntry, bool>>();
        while (i < strFilter.Length && strFilter[i] == '(')
          aParts.Add(fnParseFilter(strFilter, ref i));
        if (c == '&')
          fn = e => aParts.All(f => f(e));
        else
          fn = e => aParts.Any(f => f(e));
      }
      else if (c == '!')
      {
        i++;
        Func<LdifEntry, bool> fnNot = fnParseFilter(strFilter, ref i);
        fn = e => !fnNot(e);
      }
      else
      {
        int iEnd = strFilter.IndexOf(')', i);
        string strItem = iEnd < 0 ? "" : strFilter.Substring(i, iEnd - i);
        int iEquals = strItem.IndexOf('=');
        // Approximate, ordering, extensible and substring items are not used by the program.
        if (iEquals <= 0 || "~<>:".IndexOf(strItem[iEquals - 1]) >= 0 || (strItem.Substring(iEquals + 1) != "*" && strItem.IndexOf('*') >= 0))
          throw new ArgumentException("The (" + strFilter + ") search filter is invalid.");
        string strAttribute = strItem.Substring(0, iEquals);
        string strValue = strItem.Substring(iEquals + 1);
        i = iEnd;
        if (strValue == "*")
          fn = e => e.dictValues.ContainsKey(strAttribute);
        else
        {
          byte[] abValue = abUnescape(strValue, strFilter);
          fn = e => bEquals(e, strAttribute, abValue);
        }
      }
      if (i >= strFilter.Length || strFilter[i] != ')')
        throw new ArgumentException("The (" + strFilter + ") search filter is invalid.");
      i++;
      return fn;
    }

    static byte[] abUnescape(string strValue, string strFilter)
    {
      List<byte> ab = new List<byte>();
      for (int i = 0; i < strValue.Length; i++)
      {
        if (strValue[i] == '\\')
        {
          byte b;
          if (i + 2 >= strValue.Length || !byte.TryParse(strValue.Substring(i + 1, 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out b))
            throw new ArgumentException("The (" + strFilter + ") search filter is invalid.");
          ab.Add(b);
          i += 2;
        }
        else
          ab.AddRange(Encoding.UTF8.GetBytes(strValue[i].ToString()));
      }
      return ab.ToArray();
    }

    static bool bEquals(LdifEntry e, string strAttribute, byte[] abValue)
    {
      List<object> aValues;
      if (!e.dictValues.TryGetValue(strAttribute, out aValues))
        return false;
      string strValue = Encoding.UTF8.GetString(abValue);
      foreach (object v in aValues)
      {
        byte[] ab = v as byte[];
        if (ab != null ? ab.SequenceEqual(abValue) : String.Equals(v.ToString(), strValue, StringComparison.OrdinalIgnoreCase))
          return true;
      }
      return false;
    }

    static string strDnOfPath(string strPath)
    {
      if (strPath == null)
        throw new COMException("The specified directory service attribute or value does not exist.", unchecked((int)0x8007200A));
      return strPath.StartsWith("LDAP://", StringComparison.OrdinalIgnoreCase) ? strPath.Substring(7) : strPath;
    }

    /// <summary>
    /// DNs compare without case and without spaces around the separators.
    /// </summary>
    static string strKeyOfDn(string strDn)
    {
      return Regex.Replace(strDn.Trim(), @"\s*([,=])\s*", "$1").ToLowerInvariant();
    }

    static LdifEntry objFind(List<LdifEntry> aEntries, string strDn)
    {
      string strKey = strKeyOfDn(strDn);
      LdifEntry e = aEntries.FirstOrDefault(x => x.strKey == strKey);
      if (e == null)
        throw new COMException("There is no such object on the server.", unchecked((int)0x80072030));
      return e;
    }

    /// <summary>
    /// The domain: the first entry whose DN is made of dc= parts only.
    /// </summary>
    static LdifEntry objDefaultNamingContext(List<LdifEntry> aEntries)
    {
      LdifEntry e = aEntries.FirstOrDefault(x => x.strKey.Split(',').All(p => p.StartsWith("dc=")));
      if (e == null)
        throw new COMException("The specified domain either does not exist or could not be contacted.", unchecked((int)0x8007054B));
      return e;
    }

    static List<LdifEntry> aLoad()
    {
      string strFName = Environment.GetEnvironmentVariable("IMALERTS_LDIF");
      if (String.IsNullOrEmpty(strFName))
        strFName = Path.Combine(Path.GetDirectoryName(typeof(LdifDirectory).Assembly.Location), "directory.ldif");
      lock (_objLock)
      {
        if (!File.Exists(strFName))
          throw new COMException("The server is not operational. (" + strFName + ")", unchecked((int)0x8007203A));
        DateTime dtWrite = File.GetLastWriteTimeUtc(strFName);
        if (_aEntries == null || strFName != _strLoadedFName || dtWrite != _dtLoadedWrite)
        {
          _aEntries = aParse(File.ReadAllLines(strFName));
          _strLoadedFName = strFName;
          _dtLoadedWrite = dtWrite;
        }
        return _aEntries;
      }
    }

    /// <summary>
    /// LDIF content records: "attr: value" or "attr:: base64", continued on lines that start with a
    /// space, records apart by blank lines, # comments. Each entry gets distinguishedName as in AD.
    /// </summary>
    static List<LdifEntry> aParse(string[] astrLines)
    {
      List<string> aLines = new List<string>();
      foreach (string strLine in astrLines)
      {
        if (strLine.StartsWith(" ") && aLines.Count > 0 && aLines[aLines.Count - 1].Length > 0)
          aLines[aLines.Count - 1] += strLine.Substring(1);
        else
          aLines.Add(strLine);
      }

      List<LdifEntry> aEntries = new List<LdifEntry>();
      LdifEntry e = null;
      foreach (string strLine in aLines)
      {
        if (strLine.Trim().Length == 0)
        {
          e = null;
          continue;
        }
        int iColon = strLine.IndexOf(':');
        if (strLine.StartsWith("#") || iColon <= 0)
          continue;
        string strAttribute = strLine.Substring(0, iColon);
        object objValue;
        if (iColon + 1 < strLine.Length && strLine[iColon + 1] == ':')
        {
          byte[] ab = Convert.FromBase64String(strLine.Substring(iColon + 2).Trim());
          objValue = astrBinaryAttributes.Contains(strAttribute, StringComparer.OrdinalIgnoreCase) ? (object)ab : Encoding.UTF8.GetString(ab);
        }
        else
          objValue = strLine.Substring(iColon + 1).TrimStart(' ');

        if (String.Equals(strAttribute, "dn", StringComparison.OrdinalIgnoreCase))
        {
          e = new LdifEntry { strDn = (string)objValue, strKey = strKeyOfDn((string)objValue) };
          e.dictValues["distinguishedName"] = new List<object> { e.strDn };
          aEntries.Add(e);
          continue;
        }
        if (e == null)
          continue;
        if (astrIntegerAttributes.Contains(strAttribute, StringComparer.OrdinalIgnoreCase))
          objValue = int.Parse((string)objValue);
        List<object> aValues;
        if (!e.dictValues.TryGetValue(strAttribute, out aValues))
          e.dictValues[strAttribute] = aValues = new List<object>();
        aValues.Add(objValue);
      }
      return aEntries;
    }
  }
}
