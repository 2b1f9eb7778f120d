/*
 * Holds one named, typed return value and converts it to and from a single ReturnParam XML
 * element. Each property setter passes its value through XmlNodeValue.ReplaceTokens.
 */
using System;
using System.IO;
using System.Xml;
using System.Xml.XPath;
using System.Text;

namespace Solvinor.PlatformServices.Messaging.Utilities
{
	[System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.None)]
    public class ReturnParam : IReturnParam
	{
		public ReturnParam ()
		{
		}

		public ReturnParam (string name, string val, string type)
		{
			Name = name;
			Value = val;
			Type = type;
		}

		#region IReturnParam Members

		public string Value 
		{
			get	{ return _value; }
			set { _value = XmlNodeValue.ReplaceTokens(value); }
		}

		public string Name
		{
			get { return _name; }
			set { _name = XmlNodeValue.ReplaceTokens(value); }
		}

		public string Type 
		{
			get {return _type;}
			set	{_type = XmlNodeValue.ReplaceTokens(value);}
		}
	
		public string Xml
		{
			get { 
				StringBuilder sb = new StringBuilder();
				// Example: name A, value 1 and type int give <ReturnParam Name="A" Value="1"
				// Type="int" />.
				sb.AppendFormat("<ReturnParam Name=\"{0}\" Value=\"{1}\" Type=\"{2}\" />", Name, Value, Type);
				return sb.ToString();
			}
			
			set	{
					XPathDocument xDoc = new XPathDocument (XmlReader.Create (new StringReader (value)));
					XPathNavigator xNav = xDoc.CreateNavigator();
					// Only the first ReturnParam element anywhere in the text is read. A missing
					// attribute comes back from GetAttribute as an empty string, and that empty
					// string is stored.
					XPathNodeIterator xNodeIter = xNav.Select ("//ReturnParam");
					if (!xNodeIter.MoveNext ())
					{
						throw new MessageResponseParseException ("Error: Ill-formed Message Response. \nCannot find ReturnParam element.");
					}
					Name = xNodeIter.Current.GetAttribute("Name", "");
					Value =xNodeIter.Current.GetAttribute("Value", "");
					Type = xNodeIter.Current.GetAttribute("Type", "");
				}
		}
		
		#endregion

		#region Data
		private string _value;
		private string _name;
		private string _type;
		#endregion

	}
}
