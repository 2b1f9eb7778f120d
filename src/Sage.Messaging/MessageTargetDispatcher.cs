/*
 * Lets an object register one of its methods, by name, as a message target on a message board.
 * Each registration builds a delegate through reflection, wraps it in a delegator for the message
 * id, and adds the delegator to the board's running-target cache. It also records the delegator,
 * implementor and method name. Unregistering finds records by message id, implementor and method
 * name, removes the delegator from the cache, and detaches an equal delegate rebuilt from the
 * record. Targets with and without return values are kept in separate lists.
 */
using System;
using System.Collections;
using System.Runtime.InteropServices;

namespace Sage.Messaging
{
	[ComVisible(false)]
	public class MessageTargetDispatcher: MarshalByRefObject, IMessageTargetDispatcher
	{
		/// <summary>
		/// Set-only. Every register and unregister call goes through this board's TargetCache, so
		/// the board must be set before any of them.
		/// </summary>
		public IMessageBoard MessageChannel
		{
			set { _channel = value; }
		}


		/// <summary>
		/// Registers a delegate on the current object for a target message with a return
		/// </summary>
		/// <param name="msgId">message id to which this target subscribes</param>
		/// <param name="delegateImplementor">the class that defines the method as a delegate</param>
		/// <param name="methodName">the method in the class that will be registered as a delegate</param>
		public void RegisterMessageTargetWithReturnDelegate(
			string msgId, object delegateImplementor, string methodName)
		{
			// CreateDelegate throws ArgumentException when the method is missing or does not match
			// MessageWithReturnHandler. It runs before anything is registered, so a failure leaves
			// no trace.
			MessageWithReturnHandler msgHandler = 
				(MessageWithReturnHandler)
				Delegate.CreateDelegate(
				typeof(MessageWithReturnHandler), delegateImplementor, methodName);

			MessageWithReturnTargetDelegator msgTarget = new MessageWithReturnTargetDelegator(msgId);
			_channel.TargetCache.AddRunningTarget(msgId, msgTarget);
			msgTarget.MessageRecieved += msgHandler;

			_returnTargetDispatchers.Add(new _DispatchInfo(msgTarget, delegateImplementor, methodName));
		}

		/// <summary>
		/// Removes every record that matches the message id, the implementor reference and the
		/// method name, so something registered twice is fully removed in one call. The list is
		/// rebuilt from the records that do not match, instead of removing entries while
		/// enumerating.
		/// </summary>
		public void UnRegisterMessageTargetWithReturnDelegate(
			string msgId, object delegateImplementor, string methodName)
		{
			ArrayList newReturnDispatchers = new ArrayList();
			foreach (_DispatchInfo info in _returnTargetDispatchers)
			{
				MessageWithReturnTargetDelegator curTargetDelegator =
					(MessageWithReturnTargetDelegator) info.Target;
				if ((curTargetDelegator.TargetMessageID == msgId) &&
					(info.Implementor == delegateImplementor) &&
					(info.MethodName == methodName))
				{
					_channel.TargetCache.RemoveRunningTarget(msgId, curTargetDelegator);
					// A delegate created for the same instance and method compares equal to the
					// attached one, so -= detaches it.
					MessageWithReturnHandler msgHandler = (MessageWithReturnHandler)
						Delegate.CreateDelegate(
						typeof(MessageWithReturnHandler), delegateImplementor, methodName);
					curTargetDelegator.MessageRecieved -= msgHandler;
				}
				else
				{
					newReturnDispatchers.Add(info);
				}
			}
			_returnTargetDispatchers.Clear(); // clear of the old
			_returnTargetDispatchers = newReturnDispatchers; // assign to the new
		}

		public void RegisterMessageTargetDelegate(
			string msgId, object delegateImplementor, string methodName)
		{
			// The delegator is created first here, but CreateDelegate still runs before the cache
			// is touched, so a bad method name registers nothing.
			MessageTargetDelegator msgTarget = new MessageTargetDelegator(msgId);
			MessageHandler msgHandler = (MessageHandler)
				Delegate.CreateDelegate(typeof(MessageHandler), delegateImplementor, methodName);
			_channel.TargetCache.AddRunningTarget(msgId, msgTarget);
			msgTarget.MessageRecieved += msgHandler;

			_targetDispatchers.Add(new _DispatchInfo(msgTarget, delegateImplementor, methodName));
		}

		public void UnRegisterMessageTargetDelegate(
			string msgId, object delegateImplementor, string methodName)
		{
			ArrayList newTargetDispatchers = new ArrayList();
			foreach (_DispatchInfo info in _targetDispatchers)
			{
				MessageTargetDelegator curTargetDelegator =
					(MessageTargetDelegator) info.Target;
				if ((curTargetDelegator.TargetMessageID == msgId) &&
					(info.Implementor == delegateImplementor) &&
					(info.MethodName == methodName))
				{
					_channel.TargetCache.RemoveRunningTarget(msgId, curTargetDelegator);
					MessageHandler msgHandler = (MessageHandler)
						Delegate.CreateDelegate(
						typeof(MessageHandler), delegateImplementor, methodName);
					curTargetDelegator.MessageRecieved -= msgHandler;
				}
				else
				{
					newTargetDispatchers.Add(info);
				}
			}
			_targetDispatchers.Clear(); // clear of the old
			_targetDispatchers = newTargetDispatchers; // assign to the new
		}

		/// <summary>
		/// Walks both lists with no matching. Each delegator is removed from the cache under its
		/// own message id.
		/// </summary>
		public void UnRegisterAll()
		{
			foreach (_DispatchInfo info in _returnTargetDispatchers)
			{
				MessageWithReturnTargetDelegator msgTarget = (MessageWithReturnTargetDelegator) info.Target;
				_channel.TargetCache.RemoveRunningTarget(msgTarget.TargetMessageID, msgTarget);
				MessageWithReturnHandler msgHandler = (MessageWithReturnHandler)
					Delegate.CreateDelegate(
					typeof(MessageWithReturnHandler), info.Implementor, info.MethodName);
				msgTarget.MessageRecieved -= msgHandler;
			}
			_returnTargetDispatchers.Clear();

			foreach (_DispatchInfo info in _targetDispatchers)
			{
				MessageTargetDelegator msgTarget = (MessageTargetDelegator) info.Target;
				_channel.TargetCache.RemoveRunningTarget(msgTarget.TargetMessageID, msgTarget);
				MessageHandler msgHandler = (MessageHandler)
					Delegate.CreateDelegate(
					typeof(MessageHandler), info.Implementor, info.MethodName);
				msgTarget.MessageRecieved -= msgHandler;
			}
			_targetDispatchers.Clear();
		}

		// remove lease default lifetime = 5 minutes
		public override System.Object InitializeLifetimeService()
		{
			return null;
		}

		/// <summary>
		/// Defaults to the runtime type name, for example MessageTargetDispatcher for this class.
		/// </summary>
		public virtual string ObjectUri
		{
			get
			{
				return GetType().Name;
			}
		}


		#region Private
		/// <summary>
		/// Holds what is needed to find a registration and undo it: the delegator, the implementing
		/// object and the method name.
		/// </summary>
		private class _DispatchInfo
		{
			internal _DispatchInfo(MessageReceiver del, object impl, string method)
			{
				Target = del;
				Implementor = impl;
				MethodName = method;
			}

			private _DispatchInfo()
			{
			}

			// Variables
			internal MessageReceiver Target;
			internal object Implementor;
			internal string MethodName;

		}

		// A collection of target message dispatchers
		ArrayList _returnTargetDispatchers = new ArrayList();
		ArrayList _targetDispatchers = new ArrayList();

		IMessageBoard _channel = null;

		/// <summary>
		/// Leaves the board unset, so register calls on an instance made this way cannot reach a
		/// target cache.
		/// </summary>
		MessageTargetDispatcher()
		{
			
		}

		public MessageTargetDispatcher(IMessageBoard channel)
		{
			MessageChannel = channel;
		}

		/// <summary>
		/// At finalization, removes any registrations still recorded from the board's target cache.
		/// </summary>
		~MessageTargetDispatcher()
		{
			UnRegisterAll();
		}
		#endregion
	}
}
