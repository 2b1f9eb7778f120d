using System.Text;
using System.Text.RegularExpressions;
using System.Collections;          // for ArrayList
using System.Xml.XPath;            // for XPathNavigator, XPathNodeIterator, XPathDocument
using System.IO;                   // for StringReader
using System.Runtime.InteropServices; // interop stuff

using Sage.Xml; // for XmlStringEscape;

namespace Sage.Messaging
{
    /// <summary>
    /// Base class for message responses from message targets.
    /// </summary>
    [ComVisible(false)]
    public abstract class MessageResponse : IMessageResponse
    {
        // Data members
        private string _targetId;
		private string _xmlResponse;

        public abstract bool IsError
        {
            get;
        }

        protected abstract void FormatResponse();

        /// <summary>
        /// Classmethod that creates the correct type of response(s)
        /// from the targetId and the xml from a single target.
        /// </summary>
        /// <exception cref="MessageResponseParseException">Throw if response cannot be parsed.</exception>
        /// <param name="targetId">The message target's identification.</param>
        /// <param name="response">The xml arg sent from a MessageTarget.</param>
        /// <returns>IMessageResponse</returns>
        public static MessageResponse Create(string targetId, string response)
        {
            // A null or empty response counts as success and is not parsed.
            if (response == null || response == string.Empty)
            {
                return new SuccessResponse(targetId);
            }

            // Malformed XML throws XmlException here, before any check below.
            XPathDocument xd = new XPathDocument(new StringReader(response));
            XPathNavigator responseNav = xd.CreateNavigator();

            // First, get the targetId to make sure it all makes sense.
            XPathNodeIterator responseIt = responseNav.Select("//MessageResponse/@TargetId");
            // The TargetId attribute must be present even if it is empty. Only a non-empty value
            // replaces the targetId argument.
            if (responseIt.MoveNext() == false)
            {
                throw new MessageResponseParseException("Error: Ill-formed Message Response from target: Cannot find MessageResponse element with TargetId attribute");
            }
            if (responseIt.Current.Value != null && responseIt.Current.Value != string.Empty)
            {
                targetId = responseIt.Current.Value;
            }

            // Always need to find the status. If we cannot someting is wrong.
            responseIt = responseNav.Select("//MessageResponse/@Status");
            if (!responseIt.MoveNext())
            {
                StringBuilder err = new StringBuilder();
                err.AppendFormat("Error: Ill-formed Message Response from target: {0}.\nCannot find MessageResponse element with Status attribute", targetId);
                throw new MessageResponseParseException(err.ToString());
            }

            // Now, determine if it is an successful or error response
            if (responseIt.Current.Value == "failed")
            {
                // The whole response is passed on, and ErrorResponse parses it again.
                return new ErrorResponse(targetId,response);
            }
            else if (responseIt.Current.Value == "succeeded")
            {
                return new SuccessResponse(targetId,response);
            }
            else
            {
                StringBuilder err = new StringBuilder();
                err.AppendFormat("Error: Ill-formed Message Response from target: {0}.\nCannot find MessageResponse element with correct Status attribute",targetId);
                throw new MessageResponseParseException(err.ToString());
            }
        }

        /// <summary>
        /// A classmethod inidicating if a xml string contains a collection of MessageResponse
        /// or just a MessageResponse.
        /// </summary>
        /// <param name="response">The string to parse.</param>
        /// <returns>True if it's a collection.</returns>
        public static bool IsMessageResponseCollection(string response)
        {
            if (response == null || response.Length == 0)
            {
                return false;
            }
            
            // Plain text match on the exact tag "<MessageResponses>". A tag with attributes or
            // extra whitespace is not recognised.
            return Regex.IsMatch(response,"<MessageResponses>");
        }

        /// <summary>
        /// The constructor requires a targetId.
        /// </summary>
        /// <param name="targetId">A message target's identification.</param>
        public MessageResponse(string targetId)
        {
            // Stored escaped, so the getter returns the escaped form.
            _targetId = XmlStringEscape.Escape(targetId);
        }

        /// <summary>
        /// Default constructor for deserialization.
        /// </summary>
        protected MessageResponse()
        {
        }

        ///<summary>The message target's identification.</summary>
        public string TargetId
        {
            get
            { 
                return _targetId; 
            }
            set 
            { 
                _targetId = XmlStringEscape.Escape(value);
            }
        }

        /// <summary>
        /// Get the raw xml result as returned by a message target.
        /// </summary>
        public virtual string Xml
        {
            get
            {
                return XmlResponse;
            }
            set
            {
                XmlResponse = value;
            }
        }

        /// <summary>
        /// Get the string representation of the response.
        /// </summary>
        /// <returns>The string of the xml result as returned by a message target.</returns>
        /// <remarks>Format: <MessageResponse TargetId="targetId1">...xml result for targetId1...</MessageResponse>.</remarks>
        public override string ToString()
        {
            // This returns XmlResponse, not the virtual Xml property. For an ErrorResponse with
            // nested errors it therefore gives the stored or single-Error form.
            return XmlResponse;
        }

        protected void SetTargetIdFromXml(XPathNavigator responseNav)
        {
            XPathNodeIterator nodeIt = responseNav.Select("//MessageResponse/@TargetId");
            if (nodeIt.MoveNext() == false)
            {
                throw new MessageResponseParseException("Error: Ill-formed Message Response.\nCannot find MessageResponse element with TargetId attribute");
            }
            // Assigned through the setter, so the value is escaped. The first MessageResponse
            // anywhere in the document is used.
            TargetId = nodeIt.Current.Value;
        }

        protected XPathNavigator GetNavigator(string xml)
        {
            XPathDocument xd = new XPathDocument(new StringReader(xml));
            return xd.CreateNavigator();
        }

        protected string XmlResponse
        {
            get
            {
                // Formatted lazily on first read, and an empty string counts as unset. Once
                // cached, later changes to Code or Message are not reflected.
                if (_xmlResponse == null || _xmlResponse == string.Empty)
                {
                    FormatResponse();
                }

                return _xmlResponse;
            }
            set
            {
                _xmlResponse = value;
            }
        }
    }
}
