/*
 * Forms the base for a target's reply: it holds a target id and the reply XML, and turns raw reply
 * text into a success or error object by reading the Status attribute. When no XML is stored,
 * reading Xml or ToString asks the subclass to build a default through FormatResponse. Every
 * assignment of the target id passes it through XmlNodeValue.ReplaceTokens.
 */
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.XPath;

namespace Solvinor.PlatformServices.Messaging.Utilities
{
	[System.Runtime.InteropServices.ComVisible(false)]
	public abstract class MessageResponse : IMessageResponse
	{
		private string _targetId;
		private string _xmlResponse;

		public static MessageResponse Create (string targetId, string response)
		{
			// A null or empty reply counts as a success with no return values. Otherwise only the
			// first Status attribute on any MessageResponse element decides the result. Example:
			// <MessageResponse TargetId="A" Status="failed" /> gives an ErrorResponse, while
			// "Failed" or "ok" throws, because the comparison is exact.
			if (response == null || string.Empty == response)
			{ 
				return new SuccessResponse (targetId);
			}
			else
			{ 
				// Text that is not well-formed XML makes the reader throw an XmlException here,
				// before any Status check.
				XPathDocument xDoc = new XPathDocument (XmlReader.Create (new StringReader (response)));
				XPathNavigator xNav = xDoc.CreateNavigator ();
				XPathNodeIterator xNodeIter = xNav.Select ("//MessageResponse/@Status");
				if (!xNodeIter.MoveNext ())
				{
					StringBuilder sb = new StringBuilder ();
					sb.AppendFormat ("Error: Ill-formed Message Response from target: {0}.\nCannot find MessageResponse element with Status attribute", targetId);
					throw new MessageResponseParseException (sb.ToString());
				}
				else
				{
					if (xNodeIter.Current.Value == "failed") 
					{
						return new ErrorResponse(targetId, response);
					}
					else if (xNodeIter.Current.Value == "succeeded")
					{
						return new SuccessResponse(targetId, response);
					}
					else
					{
						StringBuilder sb = new StringBuilder ();
						sb.AppendFormat ("Error: Ill-formed Message Response from target: {0}.\nCannot find MessageResponse element with correct Status attribute", targetId);
						throw new MessageResponseParseException (sb.ToString());
					}
				}
			}
		}

		public MessageResponse(string targetId)
		{
			_targetId = XmlNodeValue.ReplaceTokens(targetId);
		}

		public MessageResponse(string targetId, string response)
		{
			_targetId = XmlNodeValue.ReplaceTokens(targetId);
			_xmlResponse = response;
		}

		protected MessageResponse()
		{
		}
		#region IMessageResponse Members
		
		public string TargetId
		{
			get	{ return _targetId; }
			set	{ _targetId = XmlNodeValue.ReplaceTokens(value); }
		}

		protected string XmlResponse
		{
			get
			{ 
				// Empty text counts as unset, so the subclass formats a default on each read until
				// non-empty text is stored.
				if (_xmlResponse == null || _xmlResponse == string.Empty) 
				{
					FormatResponse();
				}
				return _xmlResponse; 
			}
			set	{ _xmlResponse = value; }
		}
	
		public virtual string Xml
		{
			get	{ return XmlResponse; }
			set	{ XmlResponse = value; }
		}
		#endregion

		public override string ToString()
		{
			return (XmlResponse);
		}

		protected abstract void FormatResponse();

		public abstract bool IsError {get;}
		
		protected void SetTargetId (string xml)
		{
			// Reads the first TargetId attribute on any MessageResponse element and stores it
			// through the TargetId setter.
			XPathDocument xDoc = new XPathDocument (XmlReader.Create (new StringReader (xml)));
			XPathNavigator xNav = xDoc.CreateNavigator ();
			XPathNodeIterator xNodeIter = xNav.Select ("//MessageResponse/@TargetId");
			if (!xNodeIter.MoveNext ())
			{
				throw new MessageResponseParseException ("Error: Ill-formed Message Response.\nCannot find MessageResponse element with TargetId attribute");
			}
			TargetId = xNodeIter.Current.Value;
		}
	}
}
