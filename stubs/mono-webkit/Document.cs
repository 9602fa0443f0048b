// Stand-in for the browser engine behind Mono's System.Windows.Forms.WebBrowser: the loaded page.
// It keeps the page's elements that have an id and runs the page's script with Jint over them.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using Jint;
using Jint.Native;
using Jint.Runtime.Interop;
using Mono.WebBrowser.DOM;

namespace Mono.WebKit
{
  /// <summary>
  /// A loaded page: its elements with an id, and a script engine whose `document` finds them
  /// and whose `Option` makes options for a select.
  /// </summary>
  internal class Document : IDocument
  {
    private readonly string _strHtml;
    private readonly Dictionary<string, Element> _dElements = new Dictionary<string, Element>();
    private readonly Engine _engine = new Engine();

    /// <summary>
    /// Reads the page of a file URL and collects the elements that have an id.
    /// </summary>
    public Document(string strUrl)
    {
      _strHtml = File.ReadAllText(new Uri(strUrl).LocalPath);
      // The id test also fires on attributes ending in id, such as data-id, and takes only ids
      // made of word characters and hyphens; a later element with the same id replaces an earlier
      // one, whereas a browser's getElementById finds the first.
      foreach (Match m in Regex.Matches(_strHtml, @"<(\w+)\b[^>]*?\bid\s*=\s*[""']?([\w-]+)[^>]*>", RegexOptions.IgnoreCase))
      {
        string strTag = m.Groups[1].Value.ToLowerInvariant();
        int iStart = m.Index + m.Length;
        _dElements[m.Groups[2].Value] = new Element(strTag, _strHtml.Substring(iStart, iEndOfContent(strTag, iStart) - iStart));
      }
      _engine.SetValue("document", new ScriptDocument(this));
      _engine.SetValue("Option", TypeReference.CreateTypeReference(_engine, typeof(Option)));
    }

    /// <summary>
    /// Where the content opened at iStart ends: before the close tag that matches, counting
    /// nested elements of the same tag.
    /// </summary>
    private int iEndOfContent(string strTag, int iStart)
    {
      int iDepth = 1;
      Regex re = new Regex(@"<(/?)" + strTag + @"\b[^>]*>", RegexOptions.IgnoreCase);
      for (Match m = re.Match(_strHtml, iStart); m.Success; m = m.NextMatch())
      {
        iDepth += m.Groups[1].Value.Length == 0 ? 1 : -1;
        if (iDepth == 0)
        {
          return m.Index;
        }
      }
      // An element with no close tag, such as input or img, gets the rest of the page as its
      // content, as does any unclosed element, whereas a browser gives void elements no content.
      return _strHtml.Length;
    }

    /// <summary>
    /// Runs the page's script blocks in order.
    /// </summary>
    public void vRunScripts()
    {
      // Only inline script bodies run: a script with a src attribute runs its empty body, and type
      // attributes are not checked, unlike a browser, which loads src files and skips non-script
      // types.
      foreach (Match m in Regex.Matches(_strHtml, @"<script\b[^>]*>(.*?)</script>", RegexOptions.IgnoreCase | RegexOptions.Singleline))
      {
        _engine.Execute(m.Groups[1].Value);
      }
    }

    internal Element elGet(string strId)
    {
      Element el;
      return _dElements.TryGetValue(strId, out el) ? el : null;
    }

    /// <summary>
    /// Runs script and returns its value as a string (null when it has none). Mono's HtmlDocument
    /// sends a call as eval ('Name("text",3)'); with the text pasted in unescaped; that call is
    /// run directly, its backslashes, line breaks and inner quotes escaped first.
    /// </summary>
    public string InvokeScript(string script)
    {
      Match m = Regex.Match(script, @"^\s*eval\s*\('(.*)'\);?\s*$", RegexOptions.Singleline);
      if (m.Success)
      {
        script = m.Groups[1].Value.Replace("\\", "\\\\").Replace("\r", "\\r").Replace("\n", "\\n");
        // A quote that neither opens nor closes an argument is part of the text.
        script = Regex.Replace(script, @"(?<![(,])""(?![,)])", "\\\"");
      }
      JsValue v = _engine.Execute(script).GetCompletionValue();
      return v.IsUndefined() || v.IsNull() ? null : v.ToString();
    }

    /// <summary>
    /// This member and every one below it throw NotImplementedException, unlike a real document, so
    /// the IDocument and INode API, GetElementById included, cannot be used; page elements are
    /// reached only through the script's document.getElementById.
    /// </summary>
    public IAttribute CreateAttribute(string name) { throw new NotImplementedException(); }
    public IElement CreateElement(string tagName) { throw new NotImplementedException(); }
    public IElement GetElement(int x, int y) { throw new NotImplementedException(); }
    public IElement GetElementById(string id) { throw new NotImplementedException(); }
    public IElementCollection GetElementsByTagName(string id) { throw new NotImplementedException(); }
    public void Write(string text) { throw new NotImplementedException(); }
    public IElement Active { get { throw new NotImplementedException(); } }
    public string ActiveLinkColor { get { throw new NotImplementedException(); } set { throw new NotImplementedException(); } }
    public IElementCollection Anchors { get { throw new NotImplementedException(); } }
    public IElementCollection Applets { get { throw new NotImplementedException(); } }
    public string BackColor { get { throw new NotImplementedException(); } set { throw new NotImplementedException(); } }
    public string Background { get { throw new NotImplementedException(); } set { throw new NotImplementedException(); } }
    public IElement Body { get { throw new NotImplementedException(); } }
    public string Charset { get { throw new NotImplementedException(); } set { throw new NotImplementedException(); } }
    public string Cookie { get { throw new NotImplementedException(); } set { throw new NotImplementedException(); } }
    public IDocumentType DocType { get { throw new NotImplementedException(); } }
    public IElement DocumentElement { get { throw new NotImplementedException(); } }
    public string Domain { get { throw new NotImplementedException(); } }
    public string ForeColor { get { throw new NotImplementedException(); } set { throw new NotImplementedException(); } }
    public IElementCollection Forms { get { throw new NotImplementedException(); } }
    public IElementCollection Images { get { throw new NotImplementedException(); } }
    public IDOMImplementation Implementation { get { throw new NotImplementedException(); } }
    public string LinkColor { get { throw new NotImplementedException(); } set { throw new NotImplementedException(); } }
    public IElementCollection Links { get { throw new NotImplementedException(); } }
    public IStylesheetList Stylesheets { get { throw new NotImplementedException(); } }
    public string Title { get { throw new NotImplementedException(); } set { throw new NotImplementedException(); } }
    public string VisitedLinkColor { get { throw new NotImplementedException(); } set { throw new NotImplementedException(); } }
    public string Url { get { throw new NotImplementedException(); } }
    public IWindow Window { get { throw new NotImplementedException(); } }
    public event EventHandler LoadStopped { add { throw new NotImplementedException(); } remove { throw new NotImplementedException(); } }

    // INode
    public INode AppendChild(INode child) { throw new NotImplementedException(); }
    public void AttachEventHandler(string eventName, Delegate handler) { throw new NotImplementedException(); }
    public void AttachEventHandler(string eventName, EventHandler handler) { throw new NotImplementedException(); }
    public void DetachEventHandler(string eventName, Delegate handler) { throw new NotImplementedException(); }
    public void DetachEventHandler(string eventName, EventHandler handler) { throw new NotImplementedException(); }
    public void FireEvent(string eventName) { throw new NotImplementedException(); }
    public INode InsertBefore(INode newChild, INode refChild) { throw new NotImplementedException(); }
    public INode RemoveChild(INode child) { throw new NotImplementedException(); }
    public INode ReplaceChild(INode newChild, INode oldChild) { throw new NotImplementedException(); }
    public IntPtr AccessibleObject { get { throw new NotImplementedException(); } }
    public IAttributeCollection Attributes { get { throw new NotImplementedException(); } }
    public INodeList ChildNodes { get { throw new NotImplementedException(); } }
    public INode FirstChild { get { throw new NotImplementedException(); } }
    public INode LastChild { get { throw new NotImplementedException(); } }
    public string LocalName { get { throw new NotImplementedException(); } }
    public INode Next { get { throw new NotImplementedException(); } }
    public IDocument Owner { get { throw new NotImplementedException(); } }
    public INode Parent { get { throw new NotImplementedException(); } }
    public INode Previous { get { throw new NotImplementedException(); } }
    public NodeType Type { get { throw new NotImplementedException(); } }
    public string Value { get { throw new NotImplementedException(); } set { throw new NotImplementedException(); } }
    public event NodeEventHandler Click { add { throw new NotImplementedException(); } remove { throw new NotImplementedException(); } }
    public event NodeEventHandler DoubleClick { add { throw new NotImplementedException(); } remove { throw new NotImplementedException(); } }
    public event NodeEventHandler KeyDown { add { throw new NotImplementedException(); } remove { throw new NotImplementedException(); } }
    public event NodeEventHandler KeyPress { add { throw new NotImplementedException(); } remove { throw new NotImplementedException(); } }
    public event NodeEventHandler KeyUp { add { throw new NotImplementedException(); } remove { throw new NotImplementedException(); } }
    public event NodeEventHandler MouseDown { add { throw new NotImplementedException(); } remove { throw new NotImplementedException(); } }
    public event NodeEventHandler MouseEnter { add { throw new NotImplementedException(); } remove { throw new NotImplementedException(); } }
    public event NodeEventHandler MouseLeave { add { throw new NotImplementedException(); } remove { throw new NotImplementedException(); } }
    public event NodeEventHandler MouseMove { add { throw new NotImplementedException(); } remove { throw new NotImplementedException(); } }
    public event NodeEventHandler MouseOver { add { throw new NotImplementedException(); } remove { throw new NotImplementedException(); } }
    public event NodeEventHandler MouseUp { add { throw new NotImplementedException(); } remove { throw new NotImplementedException(); } }
    public event NodeEventHandler OnBlur { add { throw new NotImplementedException(); } remove { throw new NotImplementedException(); } }
    public event NodeEventHandler OnFocus { add { throw new NotImplementedException(); } remove { throw new NotImplementedException(); } }
  }

  /// <summary>
  /// The page script's `document`: finds the page's elements by id.
  /// </summary>
  public class ScriptDocument
  {
    private readonly Document _doc;

    internal ScriptDocument(Document doc)
    {
      _doc = doc;
    }

    public Element getElementById(string strId)
    {
      return _doc.elGet(strId);
    }
  }
}
