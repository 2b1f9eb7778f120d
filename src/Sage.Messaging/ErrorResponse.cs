using System;
using System.Text;               // for StringBuilder
using System.Xml.XPath;          // for XpathNavigator, XPathNodeIterator
using System.Runtime.InteropServices;   // interop stuff
using Sage.Xml;             // for XmlStringEscape

namespace Sage.Messaging
{
    ///<summary>The class used by message targets to indicate an error condition.</summary>
    [Guid("901F6827-092D-357B-9D6A-921EFEA944D4")]
    [ClassInterface(ClassInterfaceType.None)]
    [ProgId("Solvinor.PlatformServices.Messaging.Utilities.ErrorResponse")]
    public class ErrorResponse : MessageResponse, IErrorResponse
    {
        // Data Members
        private string _message;
        private int _errorCode = 0;
        private ErrorResponseCollection _errors = null;

        ///<summary>
        /// Default constructor
        ///</summary>
        public ErrorResponse()
        {
        }

        ///<summary>
        /// Constructor used to build an ErrorResponse from an exception. The TargetId needs to be
        /// given and the Exception.
        ///</summary>
        ///<param name="targetId">The target's unique id.</param>
        ///<param name="e">The exception causing the error.</param>
        public ErrorResponse(string targetId, System.Exception e) : base(targetId)
        {
            // Message is escaped on assignment. Code changes only when the exception is an
            // ExternalException, so any other exception leaves Code at 0.
            ParseException(e);
        }

        ///<summary>
        /// Constructor used to build an ErrorResponse from an exception.
        ///</summary>
        ///<param name="e">The exception causing the error.</param>
        public ErrorResponse(System.Exception e)
        {
            ParseException(e);
        }

        /// <summary>
        /// Constructor used to build an ErrorResponse from a string catching.
        /// </summary>
        /// <param name="targetId">The target's unique id.</param>
        /// <param name="response">The string to parse.</param>
        public ErrorResponse(string targetId, string response) : base(targetId)
        {
            // Throws MessageResponseParseException when the XML has neither an Error nor an Errors
            // element under MessageResponse. TargetId is already set by the base constructor, so
            // the error text can name it.
            SetErrorProperties(GetNavigator(response));
        }

        ///<summary>The error code.</summary>
        public int Code
        {
            get
            {
                return _errorCode;
            }
            set
            {
                _errorCode = value;
            }
        }

        ///<summary>The message.</summary>
        public string Message
        {
            get
            {
                return _message;
            }
            set
            {
                // The stored value is already XML-escaped, so Xml and FormatResponse can put it
                // straight into an attribute.
                _message = XmlStringEscape.Escape(value);
            }
        }

        ///<summary>
        /// Used to add a nested ErrorResponse. 
        ///</summary>
        ///<param name="err">The err to add.</param>
        public void Add(IErrorResponse err)
        {
            InternalErrors.Add(err);
        }

        ///<summary>
        /// The nested collection of errors to this one. Could be empty.
        ///</summary>
        public IErrorResponses Errors 
        {
            get
            {
                // Created on first use, so Errors never returns null and callers can test Count
                // directly.
                if (_errors == null)
                {
                    _errors = new ErrorResponseCollection();
                }

                return _errors;
            }
        }

        ///<summary>Always returns true because this class represents an error.</summary>
        public override bool IsError
        {
            get
            {
                return true;
            }
        }

        ///<summary>Gets and sets the xml repsentation of this error.</summary>
        public override string Xml
        {
            get
            {
                string result = "";

                // With no nested errors this is the stored XML or the single Error form. With
                // nested errors the XML is always rebuilt, so any raw XML assigned earlier is not
                // returned.
                if (Errors.Count == 0)
                {
                    result = base.Xml;
                }
                else
                {
                    StringBuilder sb = new StringBuilder();
                    sb.AppendFormat("<MessageResponse TargetId='{0}' Status='failed'><Errors Code='{1}' Message='{2}'>{3}</Errors></MessageResponse>",
                                    TargetId,Code,Message,Errors.Xml);
                    result = sb.ToString();
                }

                return result;
            }
            set
            {
                // Order matters. TargetId is read first so parse errors can name it. The old
                // nested errors are dropped before parsing, because BuildErrorCollection only
                // appends. The raw XML is stored last, so a parse that throws leaves the previous
                // XML in place.
                XPathNavigator responseNav = GetNavigator(value);
                SetTargetIdFromXml(responseNav);
                _errors = null;
                SetErrorProperties(responseNav);
                base.Xml = value;
            }
        }

        protected override void FormatResponse()
        {
            StringBuilder sb = new StringBuilder();
            // Uses the same Error element shape that SetErrorProperties looks for first.
            sb.AppendFormat("<MessageResponse TargetId='{0}' Status='failed'><Error Code='{1}' Message='{2}' /></MessageResponse>",
                            TargetId, Code, Message);

            XmlResponse = sb.ToString();
        }

        private void ParseException(Exception e)
        {
            // Set error properties
            Message = e.Message;

            if (e is ExternalException)
            {
                Code = ((ExternalException)e).ErrorCode;
            }
        }

        private ErrorResponseCollection InternalErrors
        {
            get
            {
                // Errors only ever creates an ErrorResponseCollection, so this cast holds.
                return (ErrorResponseCollection) Errors;
            }
        }

        /// <summary>
        /// Parses the xml to see if the response is an ErrorResponse. Throws an exception
        /// if the format is not correct.
        /// </summary>
        private void SetErrorProperties(XPathNavigator responseNav)
        {
            // A direct Error element takes precedence, and in that case any Errors element is not
            // read. GetAttribute returns an empty string for a missing attribute, so a missing
            // Code makes Convert.ToInt32 throw FormatException.
            XPathNodeIterator responseIt = responseNav.Select("//MessageResponse/Error");

            if (responseIt.MoveNext())
            {
                Code = Convert.ToInt32(responseIt.Current.GetAttribute("Code", ""));
                Message = responseIt.Current.GetAttribute("Message", ""); 
            }
            else
            {
                responseIt = responseNav.Select("//MessageResponse/Errors");
                
                if (responseIt.MoveNext() == false)
                {
                    StringBuilder err = new StringBuilder();
                    err.AppendFormat("Error: Ill-formed Message Response Error from target: {0}.\r\nCannot find MessageResponse element with Error or Errors element", TargetId);
                    throw new MessageResponseParseException(err.ToString());
                }
                // nested errors
                Code = Convert.ToInt32(responseIt.Current.GetAttribute("Code", ""));
                Message = responseIt.Current.GetAttribute("Message", "");

                // Each nested Error becomes a flat ErrorResponse appended to this one, in document
                // order.
                BuildErrorCollection(responseNav);
            }
        }

        private void BuildErrorCollection(XPathNavigator responseNav)
        {
            XPathNodeIterator nodeIt = responseNav.Select("//MessageResponse/Errors/Error");

            while (nodeIt.MoveNext())
            {
                ErrorResponse err = new ErrorResponse();
                string targetId = nodeIt.Current.GetAttribute("TargetId","");
                // As above, a nested Error without a Code attribute throws FormatException.
                int code = Convert.ToInt32(nodeIt.Current.GetAttribute("Code", ""));
                string msg = nodeIt.Current.GetAttribute("Message", "");
                

                err.TargetId = targetId;
                err.Code = code;
                err.Message = msg;


                Add(err);
            }
        }
    }
}
