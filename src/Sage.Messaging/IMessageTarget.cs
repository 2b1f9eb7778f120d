using System.Collections;

namespace Sage.Messaging
{
	/// <summary>
	/// A message target that answers nothing.
	/// </summary>
	public interface IMessageTarget
	{
		void ReceiveMessage(string xmlTypeDescriptor, object arg);
	}

	/// <summary>
	/// A message target that answers a MessageResponse xml string.
	/// </summary>
	public interface IMessageTargetWithReturn
	{
		string ReceiveMessage(string xmlTypeDescriptor, object arg);
	}

	/// <summary>
	/// Creates the target that a routing catalog entry names.
	/// </summary>
	public interface IMessageTargetFactory
	{
		object Create(IRoutingCatalogTarget catTarget, string msgTypeDescriptor, object arg);
	}

	/// <summary>
	/// Marks a type listed in the SupportedProxies configuration.
	/// </summary>
	public interface ISupportMessageBoardProxy
	{
	}

	public interface IMessageWriter
	{
		void SaveToStorage(object storage, string messageTypeDescriptor, object arguments);

		void SaveToStorageLocation(string storageLocation, string messageTypeDescriptor, object arguments);
	}

	public interface IMessageTargetDispatcher
	{
		void RegisterMessageTargetWithReturnDelegate(string msgId, object delegateImplementor, string methodName);

		void UnRegisterMessageTargetWithReturnDelegate(string msgId, object delegateImplementor, string methodName);

		void RegisterMessageTargetDelegate(string msgId, object delegateImplementor, string methodName);

		void UnRegisterMessageTargetDelegate(string msgId, object delegateImplementor, string methodName);

		void UnRegisterAll();
	}

	public interface IMessageTargetDispatchers
	{
		void RemoveAll();

		IEnumerator GetEnumerator();

		void Remove(string name);

		bool Contains(string name);

		void Add(string name, IMessageTargetDispatcher msgTargetDispatcher);

		IMessageTargetDispatcher this[string name]
		{
			get;
		}

		int Count
		{
			get;
		}
	}
}
