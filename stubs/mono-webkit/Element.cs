// Stand-in for the browser engine behind Mono's System.Windows.Forms.WebBrowser: page elements as
// the page's script sees them (markup; a select's options and selection). Nothing is rendered.
using System.Collections.Generic;
using System.Text;

namespace Mono.WebKit
{
  /// <summary>
  /// An element of the page that has an id.
  /// </summary>
  public class Element
  {
    private readonly string _strTag;
    private readonly string _strInnerHtml;
    private readonly OptionList _options;
    internal int _iSelectedIndex = -1;

    internal Element(string strTag, string strInnerHtml)
    {
      _strTag = strTag;
      _strInnerHtml = strInnerHtml;
      _options = new OptionList(this);
    }

    /// <summary>
    /// The inner markup: the page's own, or for a select the markup of its options.
    /// </summary>
    public string InnerHTML
    {
      get
      {
        if (_strTag != "select")
        {
          return _strInnerHtml;
        }
        StringBuilder sb = new StringBuilder();
        foreach (Option o in _options._aOptions)
        {
          sb.Append("<option value=\"" + o.Value.Replace("&", "&amp;").Replace("\"", "&quot;") + "\">");
          sb.Append(o.Text.Replace("&", "&amp;").Replace("<", "&lt;").Replace(">", "&gt;") + "</option>");
        }
        return sb.ToString();
      }
    }

    public OptionList Options { get { return _options; } }

    /// <summary>
    /// The selected option of a select; -1 when none. A value out of range selects none.
    /// </summary>
    public int SelectedIndex
    {
      get { return _iSelectedIndex; }
      set { _iSelectedIndex = value >= 0 && value < _options._aOptions.Count ? value : -1; }
    }
  }

  /// <summary>
  /// A select's options, kept in step with its selection as browsers do.
  /// </summary>
  public class OptionList
  {
    private readonly Element _select;
    internal readonly List<Option> _aOptions = new List<Option>();

    internal OptionList(Element select)
    {
      _select = select;
    }

    /// <summary>
    /// The number of options; setting it lower removes options from the end.
    /// </summary>
    public int Length
    {
      get { return _aOptions.Count; }
      set
      {
        if (value < _aOptions.Count)
        {
          _aOptions.RemoveRange(value, _aOptions.Count - value);
        }
        if (_select._iSelectedIndex >= _aOptions.Count)
        {
          _select._iSelectedIndex = _aOptions.Count > 0 ? 0 : -1;
        }
      }
    }

    /// <summary>
    /// Appends an option; the first one added to an empty list becomes selected.
    /// </summary>
    public void Add(Option o)
    {
      _aOptions.Add(o);
      if (_select._iSelectedIndex < 0)
      {
        _select._iSelectedIndex = 0;
      }
    }
  }

  /// <summary>
  /// An option as made by the page script's `new Option(text, value)`.
  /// </summary>
  public class Option
  {
    public Option(string text, string value)
    {
      Text = text;
      Value = value;
    }

    public string Text { get; private set; }
    public string Value { get; private set; }
  }
}
