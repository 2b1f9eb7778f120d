/*
 * Keeps named message target dispatchers in a Hashtable, and removing a dispatcher also
 * unregisters its targets. Remove and RemoveAll call UnRegisterAll on each dispatcher before
 * dropping it, and the finalizer runs RemoveAll. Looking up an unknown name, or adding a name that
 * already exists, is logged to the event log under TSMessaging. The call then raises
 * IndexOutOfRangeException or InvalidOperationException.
 */
using System;
using System.Collections;
using System.Runtime.InteropServices;
using Sage.Diagnostics;

namespace Sage.Messaging
{
	[ComVisible(false)]
	public class MessageTargetDispatcherCollection: IMessageTargetDispatchers
	{
		public MessageTargetDispatcherCollection()
		{ 
		}

		~MessageTargetDispatcherCollection()
		{
			RemoveAll();
		}

		public void RemoveAll()
		{
			foreach (IMessageTargetDispatcher dispatcher in _coll.Values)
			{
				dispatcher.UnRegisterAll();
			}
			_coll.Clear();
		}

		/// <summary>
		/// Enumerates the Hashtable directly, so the items are DictionaryEntry pairs of name and
		/// dispatcher, in no fixed order.
		/// </summary>
		public IEnumerator GetEnumerator()
		{
			return _coll.GetEnumerator();
		}

		public void Remove(string name)
		{
			VerifyNameInCollection(name);
			IMessageTargetDispatcher dispatcher = (IMessageTargetDispatcher) _coll[name];
			dispatcher.UnRegisterAll();
			_coll.Remove(name);
		}

		public bool Contains(string name)
		{
			return _coll.Contains(name);
		}

		/// <summary>
		/// Names use the Hashtable's default string equality, so names that differ only in case are
		/// separate entries.
		/// </summary>
		public void Add(string name, IMessageTargetDispatcher msgTargetDispatcher)
		{
			VerifyNameNotInCollection(name);
			_coll.Add(name, msgTargetDispatcher);
		}

		public IMessageTargetDispatcher this[string name]
		{
			get
			{
				VerifyNameInCollection(name);
				return (IMessageTargetDispatcher) _coll[name];
			}
		}

		public int Count
		{
			get
			{
				return _coll.Count;
			}
		}

		#region Private
		private void VerifyNameInCollection(string name)
		{
			if (!Contains(name))
			{
				string errMsg = String.Format(@"Index out of range:  Cannot find {0} in " + 
					@"MessageTargetDispatchers collection.", name);
				EventLogger.WriteMessage("TSMessaging", errMsg, 
					MessageType.Error);
				throw new IndexOutOfRangeException(errMsg);
			}
		}

		private void VerifyNameNotInCollection(string name)
		{
			if (Contains(name))
			{
				string errMsg = String.Format(@"MessageTargetDispatcher name: {0} already exists in " +
					@"MessageTargetDispatchers collection.", name);
				EventLogger.WriteMessage("TSMessaging", errMsg, 
					MessageType.Error);
				throw new InvalidOperationException(errMsg);
			}
		}

		private Hashtable _coll = new Hashtable(); // holds key/value pairs (name/IMessageTargetDispatcher)
		#endregion
	}
}
