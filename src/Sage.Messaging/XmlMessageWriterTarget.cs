/*
 * Writes each received message to its own XML file and reports the outcome as response XML.
 * XmlMessageWriterTarget builds a file name in the application base directory from the message id,
 * a timestamp and a GUID. It rejects any name that resolves outside that directory, then hands the
 * file path to XmlMessageWriter. XmlMessageWriter emits a Message element holding the raw
 * descriptor and, for a non-null argument, an Argument element. Any exception during receipt is
 * turned into error response XML rather than thrown.
 */
namespace Sage.Messaging
{
  using System;
  using System.IO;
  using System.Xml;
  using System.Xml.Serialization;
  using System.Text;
  using System.Runtime.InteropServices;


  /// <summary>
  /// OK, this is a dirty little "tape it together" type of object,
  /// just created for testing and development. We're going to go ahead
  /// an check it in for now because it will be useful to have around.
  /// </summary>  
  [ComVisible(false)]
  public class XmlMessageWriterTarget : IMessageTargetWithReturn
  {
    #region IMessageTargetWithReturn Members

    public string ReceiveMessage(string xmlTypeDescriptor, object argument)
    {      
      try
      {
        MessageTypeDescriptorReader reader = new MessageTypeDescriptorReader(xmlTypeDescriptor);
        // The 32-hex-digit GUID keeps names distinct when the same message id arrives twice within
        // one second.
        string filePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, reader.MessageId + "_" + DateTime.Now.ToString("MM-dd-yy-HH-mm-ss") + "_" + Guid.NewGuid().ToString("N") + ".xml");
        // A message id holding ".." or separators could point elsewhere, so the path is normalised
        // and checked before writing.
        filePath = GetPathInBaseDirectory(filePath);
        IMessageWriter writer = new XmlMessageWriter();
        writer.SaveToStorageLocation(filePath, xmlTypeDescriptor, argument);
        SuccessResponse response = new SuccessResponse();
        return response.Xml;
      }
      catch(System.Exception e)
      {
        // Every failure, including path rejection and serialization errors, reaches the caller as
        // error XML.
        ErrorResponse response = new ErrorResponse(e);
        return response.Xml;
      }      
    }

    private static string GetPathInBaseDirectory(string filePath)
    {
      string baseDir = Path.GetFullPath(AppDomain.CurrentDomain.BaseDirectory);
      // Without the trailing separator a base of "C:\app" would also accept "C:\app2\x.xml" in the
      // prefix test below.
      if(!baseDir.EndsWith(Path.DirectorySeparatorChar.ToString()))
        baseDir += Path.DirectorySeparatorChar;
      string fullPath = Path.GetFullPath(filePath);
      // Comparison ignores case.
      if(!fullPath.StartsWith(baseDir, StringComparison.OrdinalIgnoreCase))
        throw new ArgumentException("Message id does not form a file name within the application directory.");
      return fullPath;
    }
    #endregion
  }

  /// <summary>
  /// Another simple little object used for testing at this point.
  /// Eventually, this type of XML serialization approach will become part of
  /// our infrastructure.
  /// </summary>
  [ClassInterface(ClassInterfaceType.AutoDispatch)]
  [ProgId("Solvinor.PlatformServices.Messaging.Utilities.XmlMessageWriter")]
  [Guid("BE53E513-3E85-40a3-A2BD-7F97F934BFA0")]
  public class XmlMessageWriter : IMessageWriter
  {
    public XmlMessageWriter()
    {

    }

    #region IMessageWriter Members

    /// <summary>
    /// The caller owns the writer; no document start or end is written and the writer is not
    /// closed.
    /// </summary>
    public void SaveToStorage(object storage, string messageTypeDescriptor, object arguments)
    {
      XmlTextWriter xmlWriter = storage as XmlTextWriter;

      if(xmlWriter == null)
      {
        string message = "XmlMessageWriter expects to save to an XmlTextWriter";
        throw new MessagingBaseException(message, new InvalidCastException(message));
      }

      this.WriteMessage(xmlWriter, messageTypeDescriptor, arguments);
    }

    public void SaveToStorageLocation(string storageLocation, string messageTypeDescriptor, object arguments)
    {
      // Creates or overwrites the file at the given path.
      XmlTextWriter xmlWriter = new XmlTextWriter(storageLocation, System.Text.Encoding.UTF8);
      try
      {
        xmlWriter.Formatting = Formatting.Indented;
        xmlWriter.WriteStartDocument();      
        this.WriteMessage(xmlWriter, messageTypeDescriptor, arguments);
        xmlWriter.WriteEndDocument();
        xmlWriter.Flush();
      }
      finally
      {
        // Runs even when writing fails, so the file handle is released.
        xmlWriter.Close();
      }
    }

    #endregion

    protected virtual void WriteMessage(XmlTextWriter tw, string xmlTypeDescriptor, object argument)
    {
      tw.WriteStartElement("Message");
      // Written unescaped, so the descriptor must already be a well-formed XML fragment.
      tw.WriteRaw(xmlTypeDescriptor);

      if(argument is string)
      {
        tw.WriteStartElement("Argument");
        tw.WriteAttributeString("SourceType", "string");
        tw.WriteRaw((string)argument);
        tw.WriteEndElement();
      }
      else if(argument != null)
      {
        // Rejects types without the serializable flag before XmlSerializer is tried.
        if(!argument.GetType().IsSerializable)
        {
          string message = "Cannot Serialize message argument.";
          throw new MessagingBaseException(message, new System.Runtime.Serialization.SerializationException(message));
        }

        tw.WriteStartElement("Argument");
        tw.WriteAttributeString("SourceType", "serialized");

        XmlSerializer serializer = new XmlSerializer(argument.GetType());
        serializer.Serialize(tw, argument);

        tw.WriteEndElement();            
      }

      tw.WriteEndElement();
    }
  }
}
