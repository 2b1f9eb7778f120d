/*
 * Keeps an ordered list of return parameters and converts the whole list to and from a
 * ReturnParams XML block built from each item's own Xml.
 */
using System;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.XPath;
using System.Collections;

namespace Solvinor.PlatformServices.Messaging.Utilities
{
	[System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.None)]
	public class ReturnParams : IReturnParams
	{
		ArrayList _returnParams = new ArrayList();

		public ReturnParams()
		{
		}

		#region IReturnParams Members

		public System.Collections.IEnumerator GetEnumerator ()
		{
			return _returnParams.GetEnumerator();
		}

		/// <summary>
		/// Indexes the list directly, so an index outside 0 to Count-1 throws
		/// ArgumentOutOfRangeException from ArrayList.
		/// </summary>
		public IReturnParam Item (int index)
		{
			return ((IReturnParam)_returnParams[index]);
		}

		public void Add (IReturnParam retParam)
		{
			_returnParams.Add(retParam);
		}

		public int Count 
		{
			get { return _returnParams.Count; }
		}

		public string Xml
		{
			get	
			{ 
				StringBuilder xmlBuilder = new StringBuilder();
				// An empty list gives an empty string, not an empty ReturnParams element.
				if (Count > 0)
				{
					xmlBuilder.Append("<ReturnParams>");
					foreach(IReturnParam retParam in _returnParams)
					{
						xmlBuilder.Append(retParam.Xml);
					}
					xmlBuilder.Append("</ReturnParams>");
				}
				return xmlBuilder.ToString(); 
			}
			set	
			{ 
				// The old items are cleared before parsing, so the list is left empty if the text
				// fails to parse. Every ReturnParam element at any depth is added, in document
				// order.
				_returnParams.Clear();
					
				XPathDocument xDoc = new XPathDocument (XmlReader.Create (new StringReader (value)));
				XPathNavigator xNav = xDoc.CreateNavigator();
				XPathNodeIterator xNodeIter = xNav.Select ("//ReturnParam");
				
				while (xNodeIter.MoveNext ())
				{
					_returnParams.Add(new ReturnParam (xNodeIter.Current.GetAttribute("Name", ""), xNodeIter.Current.GetAttribute("Value", ""), xNodeIter.Current.GetAttribute("Type", "")));
				}
			}
		}

		#endregion
	}
}
