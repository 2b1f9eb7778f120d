/*
 * Keeps a routing catalog that maps message ids to target components, stores it as an XML file,
 * and turns it into target proxies when a message is dispatched. The catalog exists in one of
 * three forms that are never current at once: a raw XML string, an object model of messages and
 * targets, and a parsed XmlDocument used for XPath lookups. Switching to one form clears the
 * others, so no stale copy is read. GetTargetProxies gathers proxies from three sources in a fixed
 * order: running instances registered for the message, universal targets that receive every
 * message, and catalog targets matched by message id and an optional XPath filter. Proxies for
 * cached catalog targets are shared across calls and disposed with the catalog.
 */
using System;
using System.Collections;
using System.IO;
using System.Text;
using System.Runtime.InteropServices;
using System.Xml;
using Sage.Messaging;
using System.Text.RegularExpressions;
namespace Sage.Messaging
{
	[ClassInterface(ClassInterfaceType.AutoDual)]
	[Guid("8420AB37-FC13-3549-8D99-800692639F82")]
	[ProgId("Solvinor.PlatformServices.Messaging.RoutingCatalog.MessageRoutingCatalog")]
	public class MessageRoutingCatalog : MarshalByRefObject, IRoutingCatalog, IRoutingCatalogPersist, ITargetCache, IRemoteServerInfo, IRoutingCatalogImpl, IDisposable
	{
		/// <summary>
		/// Only sets the default file path. Nothing is read until the Xml or CatalogDoc accessors
		/// first need it.
		/// </summary>
		public MessageRoutingCatalog()
		{
			SetDefaultCatalogName();
		}

		/// <summary>
		/// Loads at once. If no file exists at that path, one with an empty MessageTargets root is
		/// created first.
		/// </summary>
		public MessageRoutingCatalog(string catalogFileName)
		{
			FileName = catalogFileName;
			((IRoutingCatalogPersist) this).Load();
		}
		
		/// <summary>
		/// Starts from the given object model. Xml is serialized from that model, and the default
		/// file is not read while the model is in place.
		/// </summary>
		public MessageRoutingCatalog(IRoutingCatalogMessages routingCatMsgs)
		{
			SetDefaultCatalogName();
			_catalogMessages = routingCatMsgs;
		}
		
		/// <summary>
		/// Disposes the factory cache first and the cached catalog, running-instance and universal
		/// proxies after it. The proxy tables themselves are not cleared.
		/// </summary>
		public void Dispose()
		{
			_cachedMessageTargetFactories.Dispose();
			DisposeCachedTargets();
		}

		// remove lease default lifetime = 5 minutes
		public override System.Object InitializeLifetimeService()
		{
			return null;
		}

		#region IRoutingCatalogPersist Members
		void IRoutingCatalogPersist.Create()
		{
			((IRoutingCatalogPersist) this).CreateFile(FileName);
		}

		/// <summary>
		/// Overwrites any existing file with an XML declaration and an empty MessageTargets root.
		/// This is the smallest catalog that CatalogDoc and the object model can be built from.
		/// </summary>
		void IRoutingCatalogPersist.CreateFile(string fileName)
		{
			StreamWriter sw = File.CreateText(fileName);
			sw.Write("<?xml version='1.0'  encoding='utf-8' ?><MessageTargets />");
			sw.Flush();
			sw.Close();
		}

		void IRoutingCatalogPersist.Load()
		{
			((IRoutingCatalogPersist) this).LoadFrom(FileName);
		}

		/// <summary>
		/// Reading goes through the Xml setter, so any object model or parsed document built from
		/// earlier content is discarded. A missing file is created empty first, so a first run
		/// yields a catalog with no targets instead of a read error.
		/// </summary>
		void IRoutingCatalogPersist.LoadFrom(string fileName)
		{
			if (!File.Exists(fileName))
			{
				((IRoutingCatalogPersist) this).CreateFile(fileName);
			}

			StreamReader sr = File.OpenText(fileName);
			Xml = sr.ReadToEnd();
			sr.Close();
		}

		/// <summary>
		/// Writes the Xml text as it is, including the declaration that the Xml getter prepends
		/// when it serializes the object model. The target path is the one set by the constructor
		/// or the FileName property.
		/// </summary>
		void IRoutingCatalogPersist.Save()
		{
			XmlTextWriter writer = new XmlTextWriter(FileName, UTF8Encoding.UTF8);
			writer.WriteRaw(Xml);
			writer.Close();
		}

		/// <summary>
		/// Same as Save but to an explicit path. FileName stays unchanged.
		/// </summary>
		void IRoutingCatalogPersist.SaveTo(string fileName)
		{
			XmlTextWriter writer = new XmlTextWriter(fileName, UTF8Encoding.UTF8);
			writer.WriteRaw(Xml);
			writer.Close();
		}

		string IRoutingCatalogPersist.FileName
		{
			get
			{
				return FileName;
			}
			set
			{
				FileName = value;
			}
		}
		#endregion
		#region IRoutingCatalog Members
		IRoutingCatalogMessages IRoutingCatalog.RoutingCatalogMessages
		{
			get
			{
				return RoutingCatalogMessages;
			}
			set
			{
				RoutingCatalogMessages = value;
			}
		}

		/// <summary>
		/// Merges by id at two levels. An incoming message with an unknown MessageId is added
		/// whole. For a known message, only targets whose TargetId is absent are added. Existing
		/// targets are never replaced or updated, so a target present in both catalogs keeps its
		/// current settings. Going through RoutingCatalogMessages also drops the cached XML string
		/// and document, so later reads reflect the merge.
		/// </summary>
		void IRoutingCatalog.MergeCatalog(IRoutingCatalog routingCatalog)
		{
			foreach (IRoutingCatalogMessage incomingCatMsg in routingCatalog.RoutingCatalogMessages)
			{
				IRoutingCatalogMessage curCatalogMsg = 
					RoutingCatalogMessages.Find(incomingCatMsg.MessageId);
				if (curCatalogMsg != null)
				{
					IRoutingCatalogTargets curTargets =
						curCatalogMsg.RoutingCatalogTargets;
					IRoutingCatalogTargets incomingTargets =
						incomingCatMsg.RoutingCatalogTargets;
					// iterate over the incoming targets and see which ones the current catalog is missing
					foreach(IRoutingCatalogTarget incomingTarget in incomingTargets)
					{
						IRoutingCatalogTarget curTarget =
							curTargets.Find(incomingTarget.TargetId);
						if (curTarget == null)
						{
							curTargets.Add(incomingTarget);
						}
					}
				}
				else
				{
					RoutingCatalogMessages.Add(incomingCatMsg);
				}
			}
		}

		string IRoutingCatalog.Xml
		{
			get
			{
				return Xml;
			}
		}
		#endregion
		#region IRemoteServerInfo Members
		/// <summary>
		/// Setting the server rewrites the URI of every target that is both remote and managed; all
		/// other targets keep their URI. RoutingCatalogMessages clears the cached XML and document,
		/// so a later Save writes the rewritten URIs.
		/// </summary>
		string IRemoteServerInfo.ServerName
		{
			set
			{
				_serverName = value;
				IRoutingCatalogMessages catMsgs = RoutingCatalogMessages;
				foreach (IRoutingCatalogMessage catMsg in catMsgs)
				{
					foreach (IRoutingCatalogTarget catTarget in catMsg.RoutingCatalogTargets)
					{
						if (catTarget.Location == "remote" &&
							catTarget.ExecutionEnvironment == "managed")
						{
							catTarget.URI = ReplaceServerNameInUri(catTarget.URI, _serverName);
						}
					}
				}
			}
			get
			{
				return _serverName;
			}
		}
		#endregion
		#region IRoutingCatalogImpl Members
		/// <summary>
		/// Builds an XPath query for the TargetComponent elements one level below the MessageTarget
		/// element whose MessageId equals the descriptor's id. The id is escaped as an XPath
		/// literal so quote characters in it cannot change the expression.
		/// </summary>
		ArrayList IRoutingCatalogImpl.GetTargetProxies(string xmlMtd)
		{
			IMessageTypeDescriptorReader mtdReader = new MessageTypeDescriptorReader(xmlMtd);
			StringBuilder xExpr = new StringBuilder();
			xExpr.AppendFormat("//MessageTarget[@MessageId={0}]/*/TargetComponent", Sage.Xml.XmlStringEscape.XPathLiteral(mtdReader.MessageId));
			ArrayList targetComponents = GetTargetComponentsInfo(mtdReader, xExpr.ToString());
			// An empty result, which may be null, is returned as it is unless the descriptor
			// requires a target. In that case MessageTargetInvokeException is raised.
			if (MessageBoard.ArrayHasElements(targetComponents) == false)
			{
				if (mtdReader.MustHaveTarget == true)
				{
					StringBuilder msg = new StringBuilder();
					msg.AppendFormat("ERROR: No Message Targets exist for Message Id: {0}.\nMessage Type Descriptor specifies at least one target is required.", mtdReader.MessageId);
					throw new MessageTargetInvokeException(msg.ToString());
				}
			}
			return targetComponents;
		}

		/// <summary>
		/// Removes the proxy from every message's running-instance table, matching by reference.
		/// Keys are collected first because a Hashtable cannot be changed while its keys are being
		/// enumerated. A table left empty stays registered under its message id, so lookups for
		/// that id then return an empty list rather than null.
		/// </summary>
		void IRoutingCatalogImpl.RemoveTargetProxyFromRunningCache(TargetProxy targetProxy)
		{
			if (_cachedRunningInstanceProxies != null)
			{
				foreach (Hashtable targets in _cachedRunningInstanceProxies.Values)
				{
					ArrayList keysToRemove = new ArrayList();
					foreach (Object key in targets.Keys)
					{
						if (targets[key] == targetProxy)
						{
							keysToRemove.Add(key);
						}
					}
					foreach (Object keyToRemove in keysToRemove)
					{
						targets.Remove(keyToRemove);
					}
				}
			}
		}
		#endregion
		#region ITargetCache Members
		/// <summary>
		/// Accepts only objects that implement one of the two target interfaces. Anything else
		/// raises InvalidCastException before the cache is touched.
		/// </summary>
		void ITargetCache.AddRunningTarget(string messageId, object targetObj)
		{
			if (targetObj is IMessageTarget ||
				targetObj is IMessageTargetWithReturn)
			{
				AddRunningInstanceTargetForMessage(messageId, targetObj);
			}
			else
			{
				throw new InvalidCastException("Error:  target param does not implement IMessageTarget or IMessageTargetWithReturn.");
			}
		}

		void ITargetCache.RemoveRunningTarget(string messageId, object target)
		{
			RemoveRunningInstanceTargetForMessage(messageId, target);
		}

		void ITargetCache.RemoveRunningTargets(string messageId)
		{
			RemoveRunningInstanceTargetsForMessage(messageId);
		}

		/// <summary>
		/// Universal targets are keyed by GetHashCode, so adding the same object twice keeps the
		/// first proxy. GetTargetComponentsInfo adds these proxies for every message.
		/// </summary>
		void ITargetCache.AddUniversalTarget(Object target)
		{
			if (!_cachedUniversalTargetProxies.ContainsKey(target.GetHashCode()))
			{
				_cachedUniversalTargetProxies.Add(target.GetHashCode(), TargetProxyFactory.CreateProxy(target)); 
			}
		}

		void ITargetCache.RemoveUniversalTarget(Object target)
		{
			_cachedUniversalTargetProxies.Remove(target.GetHashCode());
		}

		void ITargetCache.RemoveUniversalTargets()
		{
			_cachedUniversalTargetProxies.Clear();
		}
		#endregion

		public override string ToString()
		{
			return Xml;
		}

		#region private and protected methods
		private void SetDefaultCatalogName()
		{
			_catalogFileName = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, @"mrc.xml");
		}

		/// <summary>
		/// Returns the URI unchanged when the server name or the URI is empty, when the URI is the
		/// literal none, or when it starts with neither tcp: nor pipe:.
		/// </summary>
		private string ReplaceServerNameInUri(string uri, string serverName)
		{
			string uriResult = uri;
			if (serverName != string.Empty &&
				uri != string.Empty &&
				uri != "none")
			{
				if (uri.StartsWith("tcp:"))
				{
					// start after 'tcp://' in host:port and replace with new server name
					uriResult = Regex.Replace(uri, @"tcp://.*:", "tcp://" + serverName + ":");
				}
				else if (uri.StartsWith("pipe:"))
				{
					string srcUri = uri.Substring(7);
					string[] parts = srcUri.Split('/');
					if (parts.Length == 3) // ipcName/appDomainName/urlName
					{
						parts[0] = serverName; // replace ipcName with serverName
						// Starting from pipe:/ and putting a slash before each part restores the
						// double slash before the first part.
						uriResult = "pipe:/";
						foreach (string part in parts)
						{
							uriResult += "/";
							uriResult += part;
						}
					}
				}
			}
			return uriResult;
		}

		private string FileName
		{
			get
			{
				return _catalogFileName ;
			}
			set
			{
				_catalogFileName = value;
			}
		}

		/// <summary>
		/// Parses the current XML lazily for XPath queries, with external resolution turned off.
		/// The Xml setter and both RoutingCatalogMessages accessors reset it, so it is rebuilt
		/// after any change of form.
		/// </summary>
		private XmlDocument CatalogDoc
		{
			get
			{
				if (_catalogDoc == null)
				{
					string catalogXml = Xml; // may load the file, which resets _catalogDoc
					_catalogDoc = new XmlDocument();
					_catalogDoc.XmlResolver = null;
					_catalogDoc.LoadXml(catalogXml);
				}
				return _catalogDoc;
			}
		}

		/// <summary>
		/// On first use, builds the object model from the cached XML string, or an empty model when
		/// no XML has been loaded; the file itself is not read here. Every get then clears the XML
		/// string and document, because the caller may edit the returned model. After that, Xml
		/// serializes from the model instead.
		/// </summary>
		private IRoutingCatalogMessages RoutingCatalogMessages
		{
			get
			{
				if(_catalogMessages == null)
				{
					if (_catalogXml == null || "" == _catalogXml)
					{
						_catalogMessages = new RoutingCatalogMessages();
					}
					else
					{
						_catalogMessages = new RoutingCatalogMessages(_catalogXml);
					}
				}
				_catalogXml = null;
				_catalogDoc = null;
				return _catalogMessages;
			}
			set
			{
				_catalogXml = null;
				_catalogDoc = null;
				_catalogMessages = value;
			}
		}

		/// <summary>
		/// While an object model exists, each get regenerates the XML from it with a declaration
		/// prepended. Otherwise the raw string is returned, and the file is loaded first if that
		/// string is null or empty. The setter makes the string the only form by discarding the
		/// model and the document.
		/// </summary>
		private string Xml
		{
			get
			{
				if (_catalogMessages != null)
				{
					StringBuilder catXml = new StringBuilder();
					catXml.AppendFormat("<?xml version='1.0' encoding='utf-8' ?>{0}", _catalogMessages.Xml);
					return catXml.ToString();
				}
				else
				{
					if (_catalogXml == null || "" == _catalogXml)
					{
						((IRoutingCatalogPersist) this).Load();
					}
					return _catalogXml;
				}
			}
			set
			{
				_catalogMessages = null;
				_catalogDoc = null;
				_catalogXml = value;
			}
		}

		/// <summary>
		/// Returns null when there is no running instance, no universal target and no matching
		/// catalog target. The running-instance list is a fresh copy, so appending universal and
		/// catalog proxies leaves the cache unchanged.
		/// </summary>
		private ArrayList GetTargetComponentsInfo(IMessageTypeDescriptorReader mtd, string targetComponentsExpr)
		{
			ArrayList targetComponents = LookupRunningInstanceProxiesForMessage(mtd.MessageId);
			if (_cachedUniversalTargetProxies.Count > 0) // any universal target are always good to get called
			{
				if (targetComponents == null)
				{
					targetComponents = new ArrayList();
				}
				foreach(TargetProxy targetProxy in _cachedUniversalTargetProxies.Values)
				{
					targetComponents.Add(targetProxy);
				}
			}

			// now get the one for this Message
			XmlNodeList targets = CatalogDoc.SelectNodes(targetComponentsExpr);
			if (targets != null)
			{
				foreach (XmlNode target in targets)
				{
					XmlElement targetElem = target as XmlElement;
					RoutingCatalogTarget catTarget = new RoutingCatalogTarget(targetElem);
					// The proxy is created, and stored in the cache for cached targets, before the
					// XPath filter below is checked.
					TargetProxy targetProxy = CreateTargetProxy(mtd, catTarget);
					// Give them the Message and let them decide
					if (catTarget.HasXPathExpression)
					{
						// A target with an XPath expression is kept only when that expression
						// selects at least one node in the message type descriptor. For example,
						// an expression for an attribute the message lacks drops that target for
						// this message.
						IMessageTypeDescriptorIterator iter =
							mtd.Select(catTarget.XPathExpression);
						if (!iter.MoveNext()) // if it's valid, then do the work
						{
							continue; // otherwise, ignore it
						}
					}
					if (targetComponents == null)
					{
						targetComponents = new ArrayList();
					}
					targetComponents.Add(targetProxy);
				}
			}
			return targetComponents;
		}

		/// <summary>
		/// Targets whose CacheTarget is exactly the string true share one proxy per assembly, type
		/// name and location, across messages and calls; an example key is
		/// Orders.dll:Orders.Handler:local. All other targets get a new proxy each time.
		/// </summary>
		private TargetProxy CreateTargetProxy(IMessageTypeDescriptorReader mtd, RoutingCatalogTarget catTarget)
		{
			TargetProxy targetProxy = null;
			if (catTarget.CacheTarget == "true")
			{
				string uniqueKey
					= string.Format("{0}:{1}:{2}", catTarget.Assembly, catTarget.QualifiedTypeName, catTarget.Location);
				targetProxy = LookupCatalogProxyInCache(uniqueKey);
				if (targetProxy == null)
				{
					targetProxy = TargetProxyFactory.CreateProxy(_cachedMessageTargetFactories, catTarget);
					AddCatalogProxyToCache(uniqueKey, targetProxy);
				}
			}
			else // else it's an always create target
			{
				targetProxy = TargetProxyFactory.CreateProxy(_cachedMessageTargetFactories, catTarget);
			}
			return targetProxy;
		}

		private TargetProxy LookupCatalogProxyInCache(string key)
		{
			return (TargetProxy) _cachedCatalogProxies[key];
		}

		/// <summary>
		/// Hashtable.Add throws on a key that already exists, so this is called only after a lookup
		/// has missed.
		/// </summary>
		private void AddCatalogProxyToCache(string key, TargetProxy targetProxy)
		{
			_cachedCatalogProxies.Add(key, targetProxy);
		}

		/// <summary>
		/// Removes the entry without disposing the proxy.
		/// </summary>
		private void RemoveCatalogProxyFromCache(string key)
		{
			TargetProxy targetProxy = LookupCatalogProxyInCache(key);
			if (targetProxy != null)
			{
				_cachedCatalogProxies.Remove(key);
			}
		}

		/// <summary>
		/// Returns null when the message has no running-instance table. Otherwise returns a new
		/// list of that table's proxies.
		/// </summary>
		private ArrayList LookupRunningInstanceProxiesForMessage(string messageId)
		{
			ArrayList targetProxies = null;
			if (_cachedRunningInstanceProxies != null)
			{
				Hashtable instanceCache = (Hashtable) _cachedRunningInstanceProxies[messageId];
				if (instanceCache != null)
				{
					targetProxies = new ArrayList();
					foreach (TargetProxy targetProxy in instanceCache.Values)
					{
						targetProxies.Add(targetProxy);
					}
				}
			}
			return targetProxies;
		}

		/// <summary>
		/// Creates the outer table on first use and a table for a message when that message gets
		/// its first target. Targets are keyed by GetHashCode, so a second object with the same
		/// hash code for the same message is not added.
		/// </summary>
		private void AddRunningInstanceTargetForMessage(string messageId, object target)
		{
			if (_cachedRunningInstanceProxies == null)
			{
				_cachedRunningInstanceProxies = new Hashtable();
			}

			Hashtable instanceCache = (Hashtable) _cachedRunningInstanceProxies[messageId];
			if (instanceCache != null)
			{
				if (!instanceCache.ContainsKey(target.GetHashCode()))
				{
					instanceCache.Add(target.GetHashCode(), TargetProxyFactory.CreateProxy(target));
				}
			}
			else
			{
				instanceCache = new Hashtable();
				instanceCache.Add(target.GetHashCode(), TargetProxyFactory.CreateProxy(target));
				_cachedRunningInstanceProxies.Add(messageId, instanceCache);
			}
		}

		/// <summary>
		/// Matches the target by its hash code. The message's table stays in place even if it
		/// becomes empty.
		/// </summary>
		private void RemoveRunningInstanceTargetForMessage(string messageId, object target)
		{
			if (_cachedRunningInstanceProxies != null)
			{
				Hashtable instanceCache = (Hashtable) _cachedRunningInstanceProxies[messageId];
				if (instanceCache != null)
				{
					instanceCache.Remove(target.GetHashCode());
				}
			}
		}

		/// <summary>
		/// Drops every running instance for the message at once, without disposing their proxies.
		/// </summary>
		private void RemoveRunningInstanceTargetsForMessage(string messageId)
		{
			if (_cachedRunningInstanceProxies != null)
			{
				_cachedRunningInstanceProxies.Remove(messageId);
			}
		}

		/// <summary>
		/// Disposes the proxies in all three caches but leaves the tables populated.
		/// </summary>
		void DisposeCachedTargets()
		{
			foreach (TargetProxy targetProxy in _cachedCatalogProxies.Values)
			{
				targetProxy.Dispose();
			}
			if (_cachedRunningInstanceProxies != null)
			{
				foreach (Hashtable targetProxies in _cachedRunningInstanceProxies.Values)
				{
					foreach (TargetProxy targetProxy in targetProxies.Values)
					{
						targetProxy.Dispose();
					}
				}
			}
			foreach(TargetProxy targetProxy in _cachedUniversalTargetProxies.Values)
			{
				targetProxy.Dispose();
			}
		}
		#endregion 
		#region member variables
		private string _catalogFileName;
		/// <summary>
		/// Raw catalog text. It is null whenever the object model is the current form.
		/// </summary>
		private string _catalogXml;
		/// <summary>
		/// Object model of messages and targets. When it is set, Xml is serialized from it.
		/// </summary>
		private IRoutingCatalogMessages _catalogMessages;
		/// <summary>
		/// Maps a message id to a table of proxies keyed by target hash code. It is created on the
		/// first registration.
		/// </summary>
		private Hashtable _cachedRunningInstanceProxies;
		/// <summary>
		/// Shared proxies for catalog targets marked for caching, keyed by assembly, type name and
		/// location.
		/// </summary>
		private Hashtable _cachedCatalogProxies = new Hashtable();
		/// <summary>
		/// Proxies for targets that receive every message, keyed by target hash code.
		/// </summary>
		private Hashtable _cachedUniversalTargetProxies = new Hashtable();
		private TargetFactories _cachedMessageTargetFactories = new TargetFactories();
		/// <summary>
		/// Parsed copy of the XML for XPath lookups, rebuilt lazily after every reset.
		/// </summary>
		private XmlDocument _catalogDoc;
		/// <summary>
		/// Last value given to ServerName. The getter returns it without reading the catalog.
		/// </summary>
		private string _serverName;
		#endregion 
	}
}
