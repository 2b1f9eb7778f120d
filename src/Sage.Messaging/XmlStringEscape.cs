/*
 * Escapes text for XML and quotes strings as XPath string literals.
 */
namespace Sage.Xml
{
	using System.Text;

	//helper to handle xml escape characters

	internal class XmlStringEscape
	{
		public static string Escape(string nodeValue)
		{
			StringBuilder sb = new StringBuilder(nodeValue);
			// Ampersands go first; otherwise the entities added after them would be escaped a
			// second time.
			sb.Replace("&", "&amp;" );
			sb.Replace("\"", "&quot;" );
			sb.Replace("'", "&apos;" );
			sb.Replace("<", "&lt;" );
			sb.Replace(">", "&gt;" );
			return sb.ToString();
		}

		public static string XPathLiteral(string value)
		{
			if(value.IndexOf('\'') < 0)
				return "'" + value + "'";
			if(value.IndexOf('"') < 0)
				return "\"" + value + "\"";
			// When both quote kinds occur, a'b"c becomes concat('a', "'", 'b"c').
			return "concat('" + value.Replace("'", "', \"'\", '") + "')";
		}
	}
}
