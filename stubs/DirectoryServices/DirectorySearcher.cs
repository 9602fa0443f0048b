// Stand-in for the directory (System.DirectoryServices over Active Directory): subtree searches
// over the entries of the LDIF file that LdifDirectory reads.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;

namespace System.DirectoryServices
{
  /// <summary>
  /// Searches the subtree under its root (the root included) with an LDAP filter. A null root is the
  /// domain's default naming context.
  /// </summary>
  public class DirectorySearcher : IDisposable
  {
    readonly DirectoryEntry _deRoot;

    public DirectorySearcher(DirectoryEntry searchRoot)
      : this(searchRoot, null)
    {
    }

    public DirectorySearcher(DirectoryEntry searchRoot, string filter)
    {
      _deRoot = searchRoot;
      Filter = filter ?? "(objectClass=*)";
      PropertiesToLoad = new StringCollection();
    }

    public string Filter { get; set; }

    /// <summary>
    /// The file has no size limit, so all pages come back in one answer.
    /// </summary>
    public int PageSize { get; set; }

    /// <summary>
    /// Empty loads every attribute; adspath always comes back.
    /// </summary>
    public StringCollection PropertiesToLoad { get; private set; }

    public SearchResult FindOne()
    {
      SearchResultCollection results = FindAll();
      return results.Count == 0 ? null : results.aResults[0];
    }

    public SearchResultCollection FindAll()
    {
      List<SearchResult> aResults = new List<SearchResult>();
      foreach (Dictionary<string, List<object>> dictValues in LdifDirectory.aSearch(_deRoot == null ? null : _deRoot.Path, Filter, PropertiesToLoad))
        aResults.Add(new SearchResult(new ResultPropertyCollection(dictValues)));
      return new SearchResultCollection(aResults);
    }

    public void Dispose()
    {
    }
  }

  public class SearchResult
  {
    internal SearchResult(ResultPropertyCollection objProperties)
    {
      Properties = objProperties;
    }

    public ResultPropertyCollection Properties { get; private set; }
  }

  public class SearchResultCollection : IEnumerable, IDisposable
  {
    internal readonly List<SearchResult> aResults;

    internal SearchResultCollection(List<SearchResult> aResults)
    {
      this.aResults = aResults;
    }

    public int Count
    {
      get { return aResults.Count; }
    }

    public IEnumerator GetEnumerator()
    {
      return aResults.GetEnumerator();
    }

    public void Dispose()
    {
    }
  }

  /// <summary>
  /// The attributes a search returned, under lower-case names, looked up case-insensitively.
  /// </summary>
  public class ResultPropertyCollection
  {
    readonly Dictionary<string, List<object>> _dictValues;

    internal ResultPropertyCollection(Dictionary<string, List<object>> dictValues)
    {
      _dictValues = dictValues;
    }

    public bool Contains(string propertyName)
    {
      return _dictValues.ContainsKey(propertyName);
    }

    public ICollection PropertyNames
    {
      get { return _dictValues.Keys; }
    }

    /// <summary>
    /// An attribute that did not come back gives an empty collection.
    /// </summary>
    public ResultPropertyValueCollection this[string name]
    {
      get
      {
        List<object> aValues;
        if (!_dictValues.TryGetValue(name, out aValues))
          aValues = new List<object>();
        return new ResultPropertyValueCollection(aValues);
      }
    }
  }

  public class ResultPropertyValueCollection : IEnumerable
  {
    readonly List<object> _aValues;

    internal ResultPropertyValueCollection(List<object> aValues)
    {
      _aValues = aValues;
    }

    public int Count
    {
      get { return _aValues.Count; }
    }

    public object this[int index]
    {
      get { return _aValues[index]; }
    }

    public IEnumerator GetEnumerator()
    {
      return _aValues.GetEnumerator();
    }
  }
}
