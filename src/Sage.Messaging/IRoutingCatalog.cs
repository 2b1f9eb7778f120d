/*
 * Declares the routing catalog model: a catalog holds message entries found and removed by
 * MessageId, each entry holds targets found and removed by TargetId, and each level has a
 * read-only Xml view. IRoutingCatalogPersist creates, loads and saves a catalog, either at its own
 * FileName or at a file name passed in. ITargetCache registers running target objects per message
 * id and universal targets tied to no message. IXmlExtender carries user-defined attributes and
 * inner xml.
 */
using System.Collections;

namespace Sage.Messaging
{
	/// <summary>
	/// The catalog that routes each MessageId to its targets.
	/// </summary>
	public interface IRoutingCatalog
	{
		IRoutingCatalogMessages RoutingCatalogMessages
		{
			get;
			// Settable, so the whole message list can be replaced at once.
			set;
		}

		/// <summary>
		/// Takes another catalog and folds it into this one.
		/// </summary>
		void MergeCatalog(IRoutingCatalog routingCatalog);

		string Xml
		{
			get;
		}
	}

	public interface IRoutingCatalogPersist
	{
		void Create();

		void CreateFile(string fileName);

		void Load();

		void LoadFrom(string fileName);

		void Save();

		void SaveTo(string fileName);

		string FileName
		{
			get;
			set;
		}
	}

	public interface IRemoteServerInfo
	{
		string ServerName
		{
			get;
			set;
		}
	}

	public interface ITargetCache
	{
		void AddRunningTarget(string messageId, object targetObj);

		void RemoveRunningTarget(string messageId, object target);

		void RemoveRunningTargets(string messageId);

		void AddUniversalTarget(object target);

		void RemoveUniversalTarget(object target);

		void RemoveUniversalTargets();
	}

	public interface IRoutingCatalogMessages
	{
		IEnumerator GetEnumerator();

		void Add(IRoutingCatalogMessage catMsg);

		void Remove(string messageId);

		int Count
		{
			get;
		}

		IRoutingCatalogMessage Find(string messageId);

		IRoutingCatalogMessage Item(int index);

		string Xml
		{
			get;
		}
	}

	public interface IRoutingCatalogMessage
	{
		string MessageId
		{
			get;
			set;
		}

		IRoutingCatalogTargets RoutingCatalogTargets
		{
			get;
			set;
		}

		string Xml
		{
			get;
		}
	}

	public interface IRoutingCatalogTargets
	{
		IEnumerator GetEnumerator();

		void Add(IRoutingCatalogTarget target);

		void Remove(string targetId);

		int Count
		{
			get;
		}

		IRoutingCatalogTarget Find(string targetId);

		IRoutingCatalogTarget Item(int index);

		string Xml
		{
			get;
		}
	}

	public interface IRoutingCatalogTarget
	{
		string TargetId
		{
			get;
			set;
		}

		string ExecutionEnvironment
		{
			get;
			set;
		}

		string QualifiedTypeName
		{
			get;
			set;
		}

		string Assembly
		{
			get;
			set;
		}

		string Location
		{
			get;
			set;
		}

		string URI
		{
			get;
			set;
		}

		/// <summary>
		/// HasReturnParams and CacheTarget are strings, not bools, unlike HasXPathExpression.
		/// </summary>
		string HasReturnParams
		{
			get;
			set;
		}

		string XPathExpression
		{
			get;
			set;
		}

		/// <summary>
		/// Only a getter, unlike XPathExpression, so it cannot be set directly.
		/// </summary>
		bool HasXPathExpression
		{
			get;
		}

		string CacheTarget
		{
			get;
			set;
		}

		string FactoryId
		{
			get;
			set;
		}

		string CodebaseKey
		{
			get;
			set;
		}

		/// <summary>
		/// Only a getter, beside the settable CodebaseKey.
		/// </summary>
		string ExpandedCodebasePath
		{
			get;
		}

		string Xml
		{
			get;
		}
	}

	/// <summary>
	/// User-defined attributes and inner xml of an element.
	/// </summary>
	public interface IXmlExtender
	{
		string this[string attrName]
		{
			get;
			set;
		}

		string InnerXml
		{
			get;
			set;
		}
	}
}
