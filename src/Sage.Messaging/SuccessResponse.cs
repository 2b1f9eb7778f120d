namespace Sage.Messaging
{
  using System.Runtime.InteropServices;
  using System.Text;
  using System.Xml.XPath;
  using System.Xml;
  using System.IO;
  using Sage.Messaging;

  /// <summary>
  /// Represents a valid response from the message system.
  /// </summary>
  [Guid("FF78BCCD-1BDE-3174-9FC2-D9A7342680E2")]
  [ProgId("Solvinor.PlatformServices.Messaging.Utilities.SuccessResponse")]
  [ClassInterface(ClassInterfaceType.AutoDispatch)]
  public class SuccessResponse : MessageResponse, ISuccessResponse
  {
    #region instance variables
    /// <summary>
    /// Used only by FormatResponse. It is the form with no return parameters.
    /// </summary>
    private const string _format = "<MessageResponse TargetId=\"{0}\" " +
                                     "Status=\"succeeded\" " +
                                     "/>";
    IReturnParams _returnParams      = null;
    #endregion
    #region Constructors
    /// <summary>
    /// Constructor.
    /// </summary>
    public SuccessResponse()
    {}
    /// <summary>
    /// Constructor.
    /// </summary>
    /// <param name="targetId">
    /// The id of the receiver that sent this response.
    /// </param>
    public SuccessResponse(string targetId) : base( targetId)
    {}
    /// <summary>
    /// Constructor.
    /// </summary>
    /// <param name="targetId">
    /// The id of the receiver that sent this response.
    /// </param>
    /// <param name="response">
    /// A xml string with the return parameter definitions. 
    /// It is invalid to pass in an empty or null string.
    /// </param>
    public SuccessResponse(string targetId, string response) : base( targetId)
    {
      BuildReturnParamsCollection(response);
    }
    #endregion

    #region properties
    /// <summary>
    /// Return parameters for this response.
    /// </summary>
    public IReturnParams ReturnParams
    {
      get
      {
        // Created lazily so the getter never returns null. An empty collection made here still
        // makes Xml fall back to base.Xml.
        if(_returnParams == null)
          _returnParams = new ReturnParams();
        return _returnParams;
      }
      set
      {
        _returnParams = value;
      }
    }
        /// <summary>
    /// check if the response is an error.
    /// </summary>
    public override bool IsError
    {
      get
      {
        return false;
      }
    }
    /// <summary>
    /// The XML representation of this object.
    /// </summary>
    /// <example>
    /// Format of XML is below.
    /// <code>
    ///&lt;MessageResponse TargetId="TEST TARGET ID STRING"
    ///  Status="succedded" 
    ///&gt;
    ///  ReturnParam
    ///&lt;MessageResponse&gt;
    /// </code>
    /// </example>
    public override string Xml
    {
      get
      {
        // Return parameters are written inline only when at least one exists. Otherwise the stored
        // base XML is used.
        if(_returnParams != null && _returnParams.Count > 0)
        {
          StringBuilder sb = new StringBuilder();
          sb.AppendFormat("<MessageResponse TargetId=\"{0}\" Status=\"succeeded\">", 
                          TargetId);
    
          sb.Append(_returnParams.Xml);
          sb.Append("</MessageResponse>");
          return sb.ToString();
        }
        else
        {
          return base.Xml;
        }
      }
      set
      {
        // The target id is taken from the new XML first. BuildReturnParamsCollection then replaces
        // the parameters and stores the raw string in base.Xml.
        XPathNavigator navigator = GetNavigator(value);
        SetTargetIdFromXml(navigator);
        
        BuildReturnParamsCollection(value);
      }
    }
    #endregion
    /// <summary>
    /// OVER-RIDDEN method
    /// Format the response in MessageResponse XML.
    /// </summary>
    protected override void FormatResponse()
    {
      StringBuilder sb = new StringBuilder();
      sb.AppendFormat(_format, TargetId);
      XmlResponse = sb.ToString();
    }
    protected void BuildReturnParamsCollection(string response)
    {
      // Discards any collection assigned through the ReturnParams setter.
      _returnParams = new ReturnParams();
      XmlDocument doc = new XmlDocument();
      doc.XmlResolver = null;
      doc.Load(new StringReader(response));
      XmlNodeList list = doc.SelectNodes("//ReturnParam");
      foreach( XmlNode node in list)
      {
        // GetNamedItem gives null when an attribute is absent, so every ReturnParam here must
        // carry both Name and Type. The ReturnParams.Xml setter instead defaults missing
        // attributes to empty strings.
        _returnParams.Add(new ReturnParam(node.Attributes.GetNamedItem("Name").Value, node.InnerText, node.Attributes.GetNamedItem("Type").Value));
      }
      // The raw response is kept as given, not rebuilt from the parsed parameters.
      base.Xml = response;
    }
  }
}
