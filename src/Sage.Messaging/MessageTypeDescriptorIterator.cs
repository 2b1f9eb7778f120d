/*
 * Walks the results of one XPath expression through two parallel views of the same descriptor. An
 * XPathNodeIterator supplies values and attributes, and an XmlNodeList supplies the XML text.
 * MoveNext advances both together, so the list index stays in step with the iterator's position.
 */
using System;
using System.Xml;
using System.Xml.XPath;
using System.Runtime.InteropServices;

namespace Sage.Messaging
{
	[GuidAttribute("01B63DCF-385E-4446-AA22-D8444DC17D58")]
    [ClassInterface(ClassInterfaceType.AutoDual)]
	public class MessageTypeDescriptorIterator : IMessageTypeDescriptorIterator
	{
		private MessageTypeDescriptorIterator()
		{
		}

		internal MessageTypeDescriptorIterator(XPathNodeIterator iter, XmlNodeList nodeList)
		{
			_nodeList = nodeList;
			_mtdIter = iter;
		}

		public bool MoveNext()
		{
			// The index starts at -1, so after the first MoveNext it points at list entry 0, the
			// node the iterator now stands on.
			_nodeIndex++;
			return _mtdIter.MoveNext();
		}

		public string Value
		{
			get
			{
				return _mtdIter.Current.Value;
			}
		}

		/// <summary>
		/// Looks up the attribute with no namespace on the current node.
		/// </summary>
		public string GetAttribute(string attrName)
		{
			return _mtdIter.Current.GetAttribute(attrName, "");
		}

		public string OuterXml
		{
			get
			{
				return _nodeList[VerifyIndex(_nodeIndex)].OuterXml;
			}
		}

		public string InnerXml
		{
			get
			{
				return _nodeList[VerifyIndex(_nodeIndex)].InnerXml;
			}
		}

		public string InnerText
		{
			get
			{
				return _nodeList[VerifyIndex(_nodeIndex)].InnerText;
			}
		}

        /// <summary>
        /// Before the first MoveNext, or after MoveNext has returned false, the index is -1 or
        /// equal to the count. The XML accessors then throw MessageTypeDescriptorParseException.
        /// </summary>
        private int VerifyIndex(int index)
		{
			if (index < 0 || index >= _nodeList.Count)
			{
                throw new MessageTypeDescriptorParseException("Error:  Iterator out of XmlNodeList array bounds.");
			}
			return index;
		}

		private XmlNodeList _nodeList;
		private XPathNodeIterator _mtdIter;
		private int _nodeIndex = -1;
	}
}
