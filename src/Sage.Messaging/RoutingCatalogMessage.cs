/*
 * Represents one routing catalog entry: a message id and its target components. It is exposed to
 * COM through explicit interface members and to remoting with a lease that does not expire. It can
 * be built empty or read from a catalog XML node, and it can be written back as a MessageTarget
 * element.
 */
using System;
using System.Text;
using System.Xml;

namespace Sage.Messaging
{
	[System.Runtime.InteropServices.ProgId("Solvinor.PlatformServices.Messaging.RoutingCatalog.RoutingCatalogMessage")]
	[System.Runtime.InteropServices.Guid("DBBAF1DB-85F1-3F92-96B6-1EAB1969F86B")]
	[System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.None)]
	public class RoutingCatalogMessage : MarshalByRefObject, IRoutingCatalogMessage
	{
		private string _messageId;
		private IRoutingCatalogTargets _targets = new RoutingCatalogTargets();

		public RoutingCatalogMessage()
		{
		}

		public RoutingCatalogMessage(XmlNode msgNode)
		{
			XmlAttribute attr = msgNode.Attributes["MessageId"];

			// A node without a MessageId attribute yields an entry with a null id and no targets.
			if(null != attr)
			{	
				_messageId = attr.Value;
				StringBuilder xpath = new StringBuilder();
				// A leading // searches the whole owner document, not just msgNode. XPathLiteral
				// quotes the id so that apostrophes in it cannot end the literal early.
				xpath.AppendFormat("//MessageTarget[@MessageId={0}]/*/TargetComponent", Sage.Xml.XmlStringEscape.XPathLiteral(_messageId));

				XmlNodeList targets = msgNode.SelectNodes(xpath.ToString());
				
				if(null != targets)
				{
					foreach(XmlNode targetNode in targets)
					{						
						_targets.Add(new RoutingCatalogTarget(targetNode as XmlElement));
					}
				}
			}
		}


		public override object InitializeLifetimeService()
		{
			// A null lease keeps the remoted object alive until its domain unloads.
			return null;
		}


		#region IRoutingCatalogMessage Members
		

		string IRoutingCatalogMessage.MessageId
		{
			get{ return _messageId; }
			set{ _messageId = value; }
		}


		IRoutingCatalogTargets IRoutingCatalogMessage.RoutingCatalogTargets
		{
			get{ return _targets; }
			set{ _targets = value; }
		}


		string IRoutingCatalogMessage.Xml
		{
			get
			{
				StringBuilder xml = new StringBuilder();
				// The target collection supplies its own XML for the element body.
				xml.AppendFormat("<MessageTarget MessageId='{0}'>{1}</MessageTarget>", Sage.Xml.XmlStringEscape.Escape(_messageId), _targets.Xml);

				return xml.ToString();
			}
		}

		#endregion
	}
}
