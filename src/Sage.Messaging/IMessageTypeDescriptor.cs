/*
 * Declares a writable builder and a read-only reader for message type descriptor xml, plus an
 * iterator over XPath selections. Both expose the same standard fields, an indexer for other
 * attributes and ExtendedXml. The reader's only setter is Xml, which gives it the descriptor to
 * read.
 */
namespace Sage.Messaging
{
	/// <summary>
	/// Builds the xml of a message type descriptor.
	/// </summary>
	public interface IMessageTypeDescriptor
	{
		string MessageId
		{
			get;
			set;
		}

		string LastSender
		{
			get;
			set;
		}

		string Originator
		{
			get;
			set;
		}

		bool MustHaveTarget
		{
			get;
			set;
		}

		/// <summary>
		/// Both times are strings, so their format rests with the implementation.
		/// </summary>
		string OriginationTime
		{
			get;
			set;
		}

		string SentTime
		{
			get;
			set;
		}

		string Xml
		{
			get;
			set;
		}

		string this[string attrName]
		{
			get;
			set;
		}

		string ExtendedXml
		{
			get;
			set;
		}
	}

	/// <summary>
	/// Reads the xml of a message type descriptor.
	/// </summary>
	public interface IMessageTypeDescriptorReader
	{
		string MessageId
		{
			get;
		}

		string LastSender
		{
			get;
		}

		string Originator
		{
			get;
		}

		bool MustHaveTarget
		{
			get;
		}

		string OriginationTime
		{
			get;
		}

		string SentTime
		{
			get;
		}

		string ExtendedXml
		{
			get;
		}

		string this[string attrName]
		{
			get;
		}

		string Xml
		{
			get;
			set;
		}

		/// <summary>
		/// Takes an XPath expression and returns an iterator with MoveNext and per-node accessors
		/// for value, attributes and xml.
		/// </summary>
		IMessageTypeDescriptorIterator Select(string xpathExpr);
	}

	public interface IMessageTypeDescriptorIterator
	{
		bool MoveNext();

		string Value
		{
			get;
		}

		string GetAttribute(string attrName);

		string OuterXml
		{
			get;
		}

		string InnerXml
		{
			get;
		}

		string InnerText
		{
			get;
		}
	}
}
