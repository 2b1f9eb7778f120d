/*
 * Mutable message type descriptor that holds no data of its own. Every property, the attribute
 * indexer and Xml are passed through to a single MessageTypeDescriptorImpl instance. The
 * IXmlExtender view maps InnerXml onto ExtendedXml.
 */
using System;
using System.Xml;
using System.Xml.XPath;
using System.Runtime.InteropServices;

namespace Sage.Messaging
{
	[ClassInterface(ClassInterfaceType.AutoDual)]
	[Guid("D3A7DF4B-9D70-3482-A805-E807FBCC568D")]
	[ProgId("Solvinor.PlatformServices.Messaging.Utilities.MessageTypeDescriptor")]
	public class MessageTypeDescriptor: IMessageTypeDescriptor, IXmlExtender
	{
		public MessageTypeDescriptor()
		{
		}
  
		/// <summary>
		/// Sets only the id. All other fields keep whatever MessageTypeDescriptorImpl starts with.
		/// </summary>
		public MessageTypeDescriptor(string messageId)
		{
			_impl.MessageId = messageId;
		}

		public string MessageId
		{
			get
			{
				return _impl.MessageId;
			}
			set
			{
				_impl.MessageId = value;
			}
		}
		
		public string LastSender
		{
			get
			{
				return _impl.LastSender;
			}
			set
			{
				_impl.LastSender = value;
			}
		}

		public string Originator
		{
			get
			{
				return _impl.Originator;
			}
			set
			{
				_impl.Originator = value;
			}
		}

		public bool MustHaveTarget
		{
			get
			{
				return _impl.MustHaveTarget;
			}
			set
			{
				_impl.MustHaveTarget = value;
			}
		}

		public string OriginationTime
		{
			get
			{
				return _impl.OriginationTime;
			}
			set
			{
				_impl.OriginationTime = value;
			}
		}
		
		public string SentTime
		{
			get
			{
				return _impl.SentTime;
			}
			set
			{
				_impl.SentTime = value;
			}
		}

		public string Xml 
		{
			get
			{
				return _impl.Xml;
			}
			set
			{
				_impl.Xml = value;
			}
		}

		public string this[string attrName]
		{
			get
			{
				return _impl[attrName];
			}
			set
			{
				_impl[attrName] = value;
			}
		}

		public string ExtendedXml
		{
			get
			{
				return _impl.ExtendedXml;
			}
			set
			{
				_impl.ExtendedXml = value;
			}
		}

		#region IXmlExtender Members

		/// <summary>
		/// Reads and writes the same value as ExtendedXml.
		/// </summary>
		string IXmlExtender.InnerXml
		{
			get
			{
				return ExtendedXml;
			}
			set
			{
				ExtendedXml = value;
			}
		}

		#endregion

		private MessageTypeDescriptorImpl _impl = new MessageTypeDescriptorImpl();
	}
}
