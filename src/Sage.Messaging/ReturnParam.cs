using System;
using System.Runtime.InteropServices;
using System.Text;
using System.IO;
using System.Xml;
using System.Xml.XPath;
using Sage.Xml;

namespace Sage.Messaging
{
  /// <summary>
  /// A ReturnParam is a name, value pair
  /// used to convey a parameter back to 
  /// a subscriber with a response.
  /// </summary>
  [ClassInterface(ClassInterfaceType.AutoDispatch)]
  [ProgId("Solvinor.PlatformServices.Messaging.Utilities.ReturnParam")]
  [Guid("C98E328C-61AD-334C-8EF8-6FE05A39C172")]
  public class ReturnParam : IReturnParam
  {
    string _value;
    string _name;
    string _type;

    /// <summary>
    /// Constructor.
    /// </summary>
    public ReturnParam()
    {}
    /// <summary>
    /// Constructor.
    /// </summary>
    /// <param name="name">The name of the parameter.</param>
    /// <param name="val">
    /// The value of the parameter. 
    /// It is invalid to pass in null value.
    /// </param>
    /// <param name="type">The type of the parameter</param>
    /// <example>
    /// C# code to create a return param.
    /// <code>
    /// ReturnParam param = new ReturnParam("Last Name", "Simpson", "System.String");
    /// </code>
    /// </example>
    public ReturnParam(string name, string val, string type)
    {
      Name  = name;
      Value = val;
      Type  = type; 
    }//End Constructor

    /// <summary>
    /// The value of the parameter.
    /// </summary>
    public string Value
    {
      get
      {
        return _value;
      }
      set
      {
        // Stored escaped, and Xml embeds it as is. For example, "A&B" is held as "A&amp;B", and
        // text that is already escaped is escaped again.
        _value = XmlStringEscape.Escape(value);
      }
    }//End Value

    /// <summary>
    /// Returns the substring contained within<ReturnParam>
    /// tags
    /// </summary>
    public string Text
    {
      get
      {
        // InnerText undoes the escaping, so Text gives "A&B" where Value gives "A&amp;B".
        string s = string.Empty;
        try
        {
          XmlDocument doc = new XmlDocument();
          doc.XmlResolver = null;
          doc.Load(new StringReader(this.Xml));
          XmlNode node = doc.SelectSingleNode("//ReturnParam");
          if(node != null)
            s = node.InnerText;
        }
        catch(Exception e)
        {
          // Any load or parse failure is rethrown carrying only the original message.
          throw new MessageResponseParseException(e.Message);
        }
        return s;
      }
    }
    /// <summary>
    /// The name of the parameter.
    /// </summary>
    public string Name 
    {
      get
      {
        return _name;
      }
      set
      {
        _name = XmlStringEscape.Escape(value);
      }
    }//End Name

    /// <summary>
    /// The tpye of parameter.
    /// </summary>
    /// <example>
    /// The following represent valid type strings.
    /// <code>
    /// "System.String"
    /// "System.Double"
    /// "System.Integer"
    /// </code>
    /// </example>
    public string Type
    {
      get
      {
        return _type;
      }
      set
      {
        _type = XmlStringEscape.Escape(value);
      }
    }//End Type

    /// <summary>
    /// The XML representation of this object
    /// </summary>
    /// <example>
    /// Example of the xml string.
    /// <code>
    /// &lt;ReturnParam Name="Last Name" 
    ///   Type="System.String"&gt;
    ///   Simpson
    ///&lt;/ReturnParam"&gt;
    /// </code>
    /// </example>
    public string Xml
    {
      get
      {
        StringBuilder buff = new StringBuilder();
        // The placeholders are out of order on purpose: {2} is Type and {1} is Value.
        buff.AppendFormat("<ReturnParam Name=\"{0}\" Type=\"{2}\">{1}</ReturnParam>", Name, Value, Type);
        return buff.ToString(); 
      }
      set
      {
        XmlTextReader reader = new XmlTextReader(new StringReader(value));
        reader.XmlResolver = null;
        XPathDocument doc = new XPathDocument(reader);
        XPathNavigator navigator=doc.CreateNavigator();
        // Only the first ReturnParam element at any depth is read, and any further ones are
        // ignored.
        XPathNodeIterator it = navigator.Select("//ReturnParam");
        if(!it.MoveNext())
          throw new MessageResponseParseException("Error: Ill-formed Message Response. \nCannot find ReturnParam element.");
        // GetAttribute gives an empty string for a missing attribute, so no check is needed.
        Name  = it.Current.GetAttribute("Name", "");
        // Value is the element's unescaped text content. The setter escapes it again, which keeps
        // the stored form consistent.
        Value = it.Current.Value;
        Type  = it.Current.GetAttribute("Type", "");
      }
    }//End Xml
  }//End ReturnParam class
}//End Namespace
