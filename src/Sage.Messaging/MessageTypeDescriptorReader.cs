/*
 * Read-only view of a message type descriptor given as XML text. Setting the text parses its
 * header fields through MessageTypeDescriptorImpl and drops any parsed navigator or document.
 * Those are rebuilt lazily, only when Select runs. Select evaluates one XPath expression against
 * both of them to build a MessageTypeDescriptorIterator.
 */
using System.Xml;
using System.Xml.XPath;
using System.IO;
using System.Runtime.InteropServices;

namespace Sage.Messaging
{
	[GuidAttribute("5F8430B2-1ACB-4ea6-9D66-11B349A4DEC8")]
	[ClassInterface(ClassInterfaceType.AutoDual)]
	[ProgId("Solvinor.PlatformServices.Messaging.Utilities.MessageTypeDescriptorReader")]
	public class MessageTypeDescriptorReader : IMessageTypeDescriptorReader
	{
		public MessageTypeDescriptorReader()
		{
		}

		public MessageTypeDescriptorReader(string mtd)
		{
			Initialize(mtd);
		}

		/// <summary>
		/// Resetting both caches here keeps Select from querying the previous descriptor after Xml
		/// is replaced.
		/// </summary>
		private void Initialize(string mtd)
		{
			_mtd = mtd;
			_mtdNav = null;
			_mtdDoc = null;
			_impl.ParseXml(mtd);
		}

		/// <summary>
		/// Parses with a null resolver so that no external resources are fetched.
		/// </summary>
		private XPathNavigator Navigator
		{
			get
			{
				if (_mtdNav == null)
				{
					XmlTextReader reader = new XmlTextReader(new StringReader(_mtd));
					reader.XmlResolver = null;
					_mtdNav = new XPathDocument(reader).CreateNavigator();
				}
				return _mtdNav;
			}
		}

		private XmlDocument Document
		{
			get
			{
				if (_mtdDoc == null)
				{
					_mtdDoc = new XmlDocument();
					_mtdDoc.XmlResolver = null;
					_mtdDoc.LoadXml(_mtd);
				}
				return _mtdDoc;
			}
		}

		public string MessageId 
		{
			get
			{
				return _impl.MessageId;
			}
		}
    
		public string LastSender
		{
			get
			{
				return _impl.LastSender;
			}
		}

		public string Originator
		{
			get
			{
				return _impl.Originator;
			}
		}

		public bool MustHaveTarget
		{
			get
			{
				return _impl.MustHaveTarget;
			}
		}

		public string OriginationTime
		{
			get
			{
				return _impl.OriginationTime;
			}
		}

		public string SentTime
		{
			get
			{
				return _impl.SentTime;
			}
		}

		public string ExtendedXml
		{
			get
			{
				return _impl.ExtendedXml;
			}
		}

		public string this[string attrName]
		{
			get
			{
				return _impl[attrName];
			}
		}

		public string Xml 
		{
			get
			{
				VerifyXmlSet();
				return _mtd; 
			}
			set
			{
				Initialize(value);
			}
		}

		public IMessageTypeDescriptorIterator Select(string xpathExpr)
		{
			VerifyXmlSet();
			// The expression is evaluated once in each view. The iterator pairs their results by
			// position, which depends on both returning nodes in the same order.
			return new MessageTypeDescriptorIterator(Navigator.Select(xpathExpr), Document.SelectNodes(xpathExpr));
		}

		/// <summary>
		/// Only an empty string counts as unset, and that is the default, so reading Xml or calling
		/// Select on a reader with no XML throws. The header properties do not run this check.
		/// </summary>
		private void VerifyXmlSet()
		{
			if (_mtd.Length == 0)
			{
                throw new MessageTypeDescriptorParseException("Error: Xml not set on MessageTypeDescriptorReader.");
			}
		}

		#region private variables
		XPathNavigator _mtdNav;
		XmlDocument _mtdDoc;
		MessageTypeDescriptorImpl _impl = new MessageTypeDescriptorImpl();
		string _mtd = string.Empty;
		#endregion
	}
}
