// Stand-in for the directory (System.DirectoryServices over Active Directory): an object bound by
// its ADsPath, answered from the entries of the LDIF file that LdifDirectory reads.
using System;
using System.Collections.Generic;

namespace System.DirectoryServices
{
  /// <summary>
  /// An object named by "LDAP://" plus a DN (the prefix may be left off), or LDAP://RootDSE. The bind
  /// happens on the first read of Properties; an object that is not there throws as a failed bind does.
  /// </summary>
  public class DirectoryEntry : IDisposable
  {
    PropertyCollection _objProperties;

    public DirectoryEntry(string path)
    {
      Path = path;
    }

    /// <summary>
    /// The file asks for no credentials, so they are taken and not used.
    /// </summary>
    public DirectoryEntry(string path, string username, string password)
      : this(path)
    {
    }

    public string Path { get; set; }

    public PropertyCollection Properties
    {
      get
      {
        if (_objProperties == null)
          _objProperties = new PropertyCollection(LdifDirectory.dictBind(Path));
        return _objProperties;
      }
    }

    /// <summary>
    /// Binds again and reloads the object's attributes.
    /// </summary>
    public void RefreshCache(string[] propertyNames)
    {
      _objProperties = new PropertyCollection(LdifDirectory.dictBind(Path));
    }

    public void Dispose()
    {
    }
  }

  /// <summary>
  /// The attributes of a bound object, by case-insensitive name.
  /// </summary>
  public class PropertyCollection
  {
    readonly Dictionary<string, List<object>> _dictValues;

    internal PropertyCollection(Dictionary<string, List<object>> dictValues)
    {
      _dictValues = dictValues;
    }

    public bool Contains(string propertyName)
    {
      return _dictValues.ContainsKey(propertyName);
    }

    /// <summary>
    /// A missing attribute gives an empty collection.
    /// </summary>
    public PropertyValueCollection this[string propertyName]
    {
      get
      {
        List<object> aValues;
        if (!_dictValues.TryGetValue(propertyName, out aValues))
          aValues = new List<object>();
        return new PropertyValueCollection(aValues);
      }
    }
  }

  public class PropertyValueCollection
  {
    readonly List<object> _aValues;

    internal PropertyValueCollection(List<object> aValues)
    {
      _aValues = aValues;
    }

    public int Count
    {
      get { return _aValues.Count; }
    }

    /// <summary>
    /// Null with no value, the value itself with one, an object[] with several.
    /// </summary>
    public object Value
    {
      get
      {
        if (_aValues.Count == 0)
          return null;
        if (_aValues.Count == 1)
          return _aValues[0];
        return _aValues.ToArray();
      }
    }

    public object this[int index]
    {
      get { return _aValues[index]; }
    }
  }
}
