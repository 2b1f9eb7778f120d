/*
 * Adapts plain delegates to the two message target interfaces so that a method can receive
 * messages for one message id. MessageReceiver holds that id and returns a null remoting lease.
 * Each delegator accepts exactly one handler, and ReceiveMessage passes the descriptor and
 * argument on to it.
 */
using System;
using System.Runtime.InteropServices;

namespace Sage.Messaging
{
	[ComVisible(false)]
	public class MessageReceiver: MarshalByRefObject
	{
		public string TargetMessageID
		{
			get
			{
				return _id;
			}
		}

		private string _id = null;

		protected MessageReceiver()
		{

		}

		protected MessageReceiver(string messageID)
		{
			_id = messageID;
		}

		// remove lease default lifetime = 5 minutes
		public override System.Object InitializeLifetimeService()
		{
			return null;
		}
	}

	[ComVisible(false)]
	public class MessageTargetDelegator: MessageReceiver, IMessageTarget
	{
		public MessageTargetDelegator(string messageID): base(messageID)
		{
			
		}

		/// <summary>
		/// Adding a second handler throws InvalidOperationException. Removing the current handler
		/// allows another one to be added.
		/// </summary>
		public event MessageHandler MessageRecieved
		{
			add
			{
				if (_messageDelegate != null)
				{
					throw new InvalidOperationException("Only one delegate can be assigned to a MessageTargetDelegator");
				}
				_messageDelegate += value;
			}
			remove
			{
				_messageDelegate -= value;
			}
		}

		#region IMessageTarget Members

		/// <summary>
		/// When no handler is assigned, the message is dropped without error.
		/// </summary>
		void IMessageTarget.ReceiveMessage(string xmlTypeDescriptor, object arg)
		{
			if (_messageDelegate != null)
			{
				_messageDelegate(xmlTypeDescriptor, arg);	
			}
		}

		#endregion
		private MessageHandler _messageDelegate = null; 
	}

	[ComVisible(false)]
	public class MessageWithReturnTargetDelegator: MessageReceiver, IMessageTargetWithReturn
	{
		public MessageWithReturnTargetDelegator(string messageID): base(messageID)
		{
			
		}

		public event MessageWithReturnHandler MessageRecieved
		{
			add
			{
				if (_messageDelegate != null)
				{
					throw new InvalidOperationException("Only one delegate can be assigned to a MessageTargetDelegator");
				}
				_messageDelegate += value;
			}
			remove
			{
				_messageDelegate -= value;
			}
		}

		#region IMessageTargetWithReturn Members

		/// <summary>
		/// Unlike the void target, this one raises InvalidOperationException when no handler is
		/// assigned, instead of returning a value.
		/// </summary>
		string IMessageTargetWithReturn.ReceiveMessage(string xmlTypeDescriptor, object arg)
		{
			if (_messageDelegate != null)
			{
				return _messageDelegate(xmlTypeDescriptor, arg);	
			}
			throw new InvalidOperationException("No Delegate assigned to MessageTargetDelegator");
		}

		#endregion
		private MessageWithReturnHandler _messageDelegate = null; 
	}
}
