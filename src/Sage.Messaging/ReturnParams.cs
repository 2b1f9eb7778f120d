using System;
using System.Runtime.InteropServices;
using System.Text;
using System.IO;
using System.Collections;
using System.Xml;
using System.Xml.XPath;
using Sage.Messaging;
namespace Sage.Messaging
{
  /// <summary>
  /// ReturnParams are used when
  /// sending responses back from servers.
  /// </summary>
  [ClassInterface(ClassInterfaceType.AutoDispatch)]
  [ProgId("Solvinor.PlatformServices.Messaging.Utilities.ReturnParams")]
  [Guid("F3184793-F457-3893-881B-F806CE1C4ACB")]
  public class ReturnParams : IReturnParams
  {
    private ArrayList _returnParams = new ArrayList();
    /// <summary>
    /// Constructor.
    /// </summary>
    public ReturnParams()
    {}
    /// <summary>
    /// Enumerator for the list of ReturnParam objects.
    /// </summary>
    /// <returns>An enumerator.</returns>
    public IEnumerator GetEnumerator()
    {
      return _returnParams.GetEnumerator();
    }
    /// <summary>
    /// Return a ReturnParam at input index. 
    /// </summary>
    /// <param name="index">Index for the ReturnParam</param>
    /// <returns>The ReturnParam at the input index</returns>
    public IReturnParam Item(int index)
    {
      // An index outside 0..Count-1 throws ArgumentOutOfRangeException from the ArrayList.
      return (IReturnParam)_returnParams[index];
    }
    /// <summary>
    /// Returns the ReturnParam which as input name.
    /// </summary>
    /// <param name="name">
    /// Name of the ReturnParam to look for.
    /// </param>
    /// <returns>
    /// The ReturnParam with the input name, if found. Null otherwise.
    /// </returns>
    public IReturnParam Find(string name)
    {
      IReturnParam foundParam = null;
      foreach( IReturnParam param in _returnParams)
      {
        // Names are stored escaped, so the search name must be escaped the same way before this
        // exact, case-sensitive comparison. With duplicate names, the first one added wins.
        if(param.Name == Sage.Xml.XmlStringEscape.Escape(name))
        {
          foundParam = param;
          break;
        }
      }
      return foundParam;
    }
    /// <summary>
    /// Add a ReturnParam to the end of the list.
    /// </summary>
    /// <param name="retParam">
    /// The NameType object to add.
    /// </param>
    public void Add(IReturnParam retParam)
    {
      _returnParams.Add(retParam);
    }
    /// <summary>
    /// Number of ReturnParams in the list.
    /// </summary>
    public int Count
    {
      get
      {
        return _returnParams.Count;
      }
    }
    /// <summary>
    /// The xml representation of all the ReturnParams.
    /// </summary>
    public string Xml
    {
      get
      { 
        // An empty list gives an empty string, not an empty ReturnParams element.
        string msg = string.Empty;
        if(Count > 0)
        {
          StringBuilder buff = new StringBuilder("<ReturnParams>");
          foreach( IReturnParam param in _returnParams)
            buff.Append(param.Xml);
          buff.Append("</ReturnParams>");
          msg = buff.ToString();
        }
        return msg;
      }
      set
      {
        // The list is cleared before parsing, so a value that fails to parse leaves it empty.
        _returnParams.Clear();
        XmlTextReader reader  = new XmlTextReader(new StringReader(value));
        reader.XmlResolver    = null;
        XPathDocument doc     = new XPathDocument(reader);
        XPathNavigator navigator=doc.CreateNavigator();
        // Every ReturnParam at any depth is collected in document order, whether or not it sits
        // inside a ReturnParams element.
        XPathNodeIterator it  = navigator.Select("//ReturnParam");
        while(it.MoveNext())
        {
          _returnParams.Add(
                            new ReturnParam(
                            it.Current.GetAttribute("Name", ""),
                            it.Current.Value,
                            it.Current.GetAttribute("Type", "")));
        }
      }
    }
  }
}
