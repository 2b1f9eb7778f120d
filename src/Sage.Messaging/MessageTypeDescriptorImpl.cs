/*
 * Holds a message type descriptor: six fixed attributes plus any extra named attributes and raw
 * inner XML. The Xml getter writes them as a single MessageTypeDescriptor element, and the Xml
 * setter sends the text through ParseXml, which resets the fixed attributes other than MessageId,
 * clears the extra ones and fills everything back from the element's attributes. Most values are
 * stored already XML-escaped, so getters return escaped text and serialization writes them as they
 * are.
 */
using System;
using System.Xml;
using System.Text;
using System.Collections.Specialized;
using Sage.Xml;

namespace Sage.Messaging
{
	[System.Runtime.InteropServices.ComVisible(false)]
	internal class MessageTypeDescriptorImpl
	{
		/// <summary>
		/// Extra attributes, with values stored escaped. Keys enumerate in insertion order, which
		/// sets their output order, and a NameValueCollection compares keys case-insensitively by
		/// default.
		/// </summary>
		private NameValueCollection _extendedAttributes = new NameValueCollection();

		private string _msgId;
		private string _mustHave;
		private string _sender;
		private string _orig;
		private string _origTime;
		private string _sentTime;
		private string _extendedXml;

		internal string this[string attrName]
		{
			get{ return _extendedAttributes[attrName]; }

			// Rejects the six built-in names so an extra attribute cannot shadow one of them;
			// setting an existing name replaces its value.
			set
			{
				VerifyAttributeName(attrName);
				_extendedAttributes[attrName] = XmlStringEscape.Escape(value);
			}
		}		

		internal string MessageId
		{
			// Throws when the id is unset or empty, so reading Xml fails on a descriptor without
			// an id. The id is stored raw and escaped only when written.
			get
			{
				if(null == _msgId || String.Empty == _msgId)
					throw new MessageTypeDescriptorParseException("Error: Ill-formed Message Type Descriptor.  Cannot find MessageId attribute.");
				
				return _msgId;
			}
			set{ _msgId = value; }
		}

		internal string LastSender
		{
			get{ return _sender; }
			set{ _sender = XmlStringEscape.Escape(value); }
		}

		internal string Originator
		{
			get{ return _orig; }
			set{ _orig = XmlStringEscape.Escape(value); }
		}

		internal bool MustHaveTarget
		{
			// Only the exact lowercase "true" reads as true. Null, "True" or "1" read as false,
			// yet a parsed raw value is still written back unchanged.
			get{ return( "true" == _mustHave) ? true:false; }
			set{ _mustHave = value ? "true":"false"; }
		}

		internal string OriginationTime
		{
			get{ return _origTime; }
			set{ _origTime = XmlStringEscape.Escape(value); }
		}

		internal string SentTime
		{
			get{ return _sentTime; }
			set{ _sentTime = XmlStringEscape.Escape(value); }
		}

		internal string ExtendedXml
		{
			get{ return _extendedXml; }
			set{ _extendedXml = value; }
		}

		internal string Xml
		{
			get
			{
				StringBuilder xml = new StringBuilder();
				// Example: with MessageId M1, Originator A and extra Region=EU, the result is
				// <MessageTypeDescriptor MessageId='M1' Originator='A' Region='EU' />.
				xml.AppendFormat("<MessageTypeDescriptor MessageId='{0}' ", XmlStringEscape.Escape(MessageId));

				FormatXml("LastSender='{0}' ", LastSender, ref xml);
				FormatXml("Originator='{0}' ", Originator, ref xml);
				FormatXml("MustHaveTarget='{0}' ", _mustHave, ref xml);
				FormatXml("OriginationTime='{0}' ", OriginationTime, ref xml);
				FormatXml("SentTime='{0}' ", SentTime, ref xml);

				foreach(string attrName in _extendedAttributes.Keys)
				{
					// The name is written unescaped; the value was escaped when it was set.
					FormatXml("{0}=", attrName, ref xml);
					xml.AppendFormat("'{0}' ", _extendedAttributes[attrName]);
				}

				// No inner XML gives a self-closing element; otherwise ExtendedXml is placed
				// verbatim between the tags.
				if(ExtendedXml == null || ExtendedXml == String.Empty)
					xml.Append("/>");
				else
				{
					xml.Append(">");
					xml.Append(ExtendedXml);
					xml.Append("</MessageTypeDescriptor>");
				}

				return xml.ToString();
			}
			set{ ParseXml(value);}
		}

		internal void ParseXml(string xml)
		{		
			System.Xml.XmlDocument doc = new XmlDocument();
			// Stops the document from fetching external DTDs or entities while loading.
			doc.XmlResolver = null;
			doc.LoadXml(xml);
				
			// Takes the first MessageTypeDescriptor anywhere in the document, not only the root.
			System.Xml.XmlNode msgTypeDescNode = doc.SelectSingleNode("//MessageTypeDescriptor");
			if(null == msgTypeDescNode)
				throw new MessageTypeDescriptorParseException("Error: Ill-formed Message Type Descriptor.  Cannot find MessageTypeDescriptor element.");
			bool msgIdExists = false;
			// Resets state so a re-parse keeps nothing from earlier input. _msgId is not cleared
			// here, but input without a MessageId still throws below.
			_extendedAttributes.Clear();
			_sender = _orig = _mustHave = _origTime = _sentTime = null;

			for(int i=0; i < msgTypeDescNode.Attributes.Count; i++)
			{
				System.Xml.XmlAttribute attr = msgTypeDescNode.Attributes[i];
			
				switch(attr.Name)
				{
					case "MessageId":			
						MessageId = attr.Value;
						msgIdExists = true;					
						break;
										
					case "LastSender":
						LastSender = attr.Value;
						break;

					case "Originator":
						Originator = attr.Value;
						break;

					case "MustHaveTarget":
						_mustHave = attr.Value;
						break;

					case "OriginationTime":
						OriginationTime = attr.Value;
						break;

					case "SentTime":
						SentTime = attr.Value;
						break;

					default:
						// Unrecognised attributes become extra attributes and are escaped on the
						// way in.
						this[attr.Name] = attr.Value;
						break;			
				}
			}

			if(!msgIdExists)
				throw new MessageTypeDescriptorParseException("Error.  MessageTypeDescriptor must have MessageId attribute.");
			
			// Child markup is kept raw. An element without children yields an empty string, which
			// Xml later renders as self-closing.
			ExtendedXml = msgTypeDescNode.InnerXml;		
		}


		private void FormatXml(string format, string prop, ref StringBuilder dest)
		{
			if(prop == null || prop == String.Empty)
				return;

			dest.AppendFormat(format, prop);
		}

				
		private void VerifyAttributeName(string attrName)
		{				
			// An exact, case-sensitive match against the built-in names.
			switch(attrName)
			{
				case "MessageId":
				case "LastSender":
				case "Originator":
				case "MustHaveTarget":
				case "OriginationTime":
				case "SentTime":
					string err = String.Format("Error with custom attribute: {0}.  Attribute already exists.", attrName);
					throw new MessageTypeDescriptorParseException(err);
			
			}
		}
	}
}
