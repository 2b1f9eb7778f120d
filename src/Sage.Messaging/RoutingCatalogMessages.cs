/*
 * Holds an ordered list of routing catalog messages, filled either by Add or by parsing a catalog
 * XML string in which every MessageTarget element becomes one RoutingCatalogMessage. Lookups match
 * on MessageId, and Xml rebuilds a MessageTargets document by joining each message's own Xml,
 * giving "<MessageTargets></MessageTargets>" when the list is empty.
 */
using System;
using System.Xml;
using System.Collections;
using System.Text;

namespace Sage.Messaging
{
	[System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.None)]
	[System.Runtime.InteropServices.ProgId("Solvinor.PlatformServices.Messaging.RoutingCatalog.RoutingCatalogMessages")]
	[System.Runtime.InteropServices.Guid("D720E4F9-71D3-3599-8772-B2B43BEBE4D0")]
	public class RoutingCatalogMessages : MarshalByRefObject, IRoutingCatalogMessages
	{
		private ArrayList _messages = new ArrayList();

		public RoutingCatalogMessages()
		{
		}


		public RoutingCatalogMessages(string catalog)
		{
			BuildCollection(catalog);
		}


		/// <summary>
		/// Returning null gives the remoted instance an infinite lease, so it is not disconnected
		/// while a client still holds it.
		/// </summary>
		public override object InitializeLifetimeService()
		{
			return null;
		}

		
		#region IRoutingCatalogMessages Members 

		IEnumerator IRoutingCatalogMessages.GetEnumerator()
		{
			return _messages.GetEnumerator();	
		}

		void IRoutingCatalogMessages.Add(IRoutingCatalogMessage catMsg)
		{
			_messages.Add(catMsg);			
		}


		void IRoutingCatalogMessages.Remove(string messageId)
		{
			// Matches are gathered first and removed afterwards because removing from _messages
			// inside its own foreach would throw. Every message with the id is removed, and an
			// unknown id changes nothing.
			ArrayList list = null;

			foreach(IRoutingCatalogMessage msg in _messages)
				if(msg.MessageId == messageId)
				{
					if(null == list)
						list = new ArrayList();
					
					list.Add(msg);
				}

			if(null != list)
			{
				if(list.Count > 0)
				{
					foreach(object o in list)
						_messages.Remove(o);

					list.Clear();				
				}
			}
		}


		int IRoutingCatalogMessages.Count
		{
			get{ return _messages.Count; }
		}


		/// <summary>
		/// Returns the first message whose MessageId equals the argument, or null when none does.
		/// </summary>
		IRoutingCatalogMessage IRoutingCatalogMessages.Find(string messageId)
		{
			foreach(IRoutingCatalogMessage msg in _messages)
				if(msg.MessageId == messageId)
					return msg;

			return null;
		}
				
		IRoutingCatalogMessage IRoutingCatalogMessages.Item(int index)
		{
			return (IRoutingCatalogMessage) _messages[index];
		}


		string IRoutingCatalogMessages.Xml
		{
			get
			{
				StringBuilder xml = new StringBuilder();
				xml.Append("<MessageTargets>");
			
				foreach(IRoutingCatalogMessage msg in _messages)
					xml.Append(msg.Xml);
			
				xml.Append("</MessageTargets>");

				return xml.ToString();
			}
		}

		#endregion


		private void BuildCollection(string catalog)
		{			
			XmlDocument doc = new XmlDocument();
			// With no resolver, LoadXml does not fetch external DTDs or entities referenced by the
			// catalog text.
			doc.XmlResolver = null;
			doc.LoadXml(catalog);

			// The // search finds MessageTarget elements at any depth, and they are added in
			// document order.
			System.Xml.XmlNodeList msgNodes = doc.SelectNodes("//MessageTarget");

			if(null != msgNodes)
			{
				foreach(System.Xml.XmlNode msgNode in msgNodes)
				{
					RoutingCatalogMessage msg = new RoutingCatalogMessage(msgNode);
					_messages.Add(msg);
				}
			}
		}
	}
}
