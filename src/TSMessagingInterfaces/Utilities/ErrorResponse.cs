/*
 * Represents a failed response from one message target, holding an integer code and a message. It
 * is filled either from an exception, which supplies the code only for ExternalException, or by
 * parsing response text for its MessageResponse/Error element. FormatResponse writes the target
 * id, code and message back into the failed-status template.
 */
using System;
using System.IO;
using System.Text;
using System.Runtime.InteropServices;
using System.Xml;
using System.Xml.XPath;

namespace Solvinor.PlatformServices.Messaging.Utilities
{
	[System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.None)]
	public class ErrorResponse : MessageResponse, IErrorResponse
	{
		/// <summary>
		/// Placeholders are {0} target id, {1} code and {2} message, and Status is always failed.
		/// </summary>
		const	string	_format = "<MessageResponse TargetId=\"{0}\" Status=\"failed\"><Error Code=\"{1}\" Message=\"{2}\" /></MessageResponse>";

		private int _errorCode = 0;
		private string _message;

		public ErrorResponse ()
		{
		}

		public ErrorResponse (string targetId, System.Exception e) : base(targetId)
		{
			Message = e.Message;

			// Other exception types leave Code at its default of 0.
			if (e is ExternalException)
			{
				Code = ((ExternalException) e).ErrorCode;
			}
		}

		public ErrorResponse(string targetId, string response) : base (targetId, response)
		{
			SetErrorProperties (response);
		}
		
		#region IErrorResponse Members
		public int Code
		{
			get	{ return _errorCode; }
			set	{ _errorCode = value; }
		}

		public string Message
		{
			get	{ return _message; }
			set { _message = XmlNodeValue.ReplaceTokens(value); }
		}

		public override bool IsError 
		{
			get {return true;}
		}

		public override string Xml 
		{
			get { return base.Xml; }
			set	
			{
				SetTargetId(value);
				SetErrorProperties(value);
				// Target id and error fields are read before the base class receives the text, so
				// text without an Error element throws before base.Xml changes.
				base.Xml = value;
           	}
		}
   
		#endregion

		#region MessageResponse Members
		protected override void FormatResponse ()
		{
			StringBuilder sb = new StringBuilder();
			sb.AppendFormat (_format, TargetId, Code, Message);
			XmlResponse = sb.ToString();
		}

		#endregion

		private void SetErrorProperties (string xml)
		{
			XPathDocument xDoc = new XPathDocument (XmlReader.Create (new StringReader (xml)));
			XPathNavigator xNav = xDoc.CreateNavigator();
			XPathNodeIterator xNodeIter = xNav.Select ("//MessageResponse/Error");

			// If no Error element sits under any MessageResponse, the text is not an error
			// response and parsing stops with MessageResponseParseException.
			if (!xNodeIter.MoveNext ())
			{
				StringBuilder sb = new StringBuilder ();
				sb.AppendFormat ("Error: Ill-formed Message Response Error from target: {0}.\nCannot find MessageResponse element with Error element", TargetId);
				throw new MessageResponseParseException (sb.ToString());
			}
			// Code is parsed before Message is set, so a missing or non-numeric Code attribute
			// throws from Convert.ToInt32 and leaves Message unchanged.
			Code = Convert.ToInt32(xNodeIter.Current.GetAttribute("Code", ""));
			Message = xNodeIter.Current.GetAttribute("Message", "");
		}
		
	}
}
