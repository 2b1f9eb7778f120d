/*
 * Routes a message, identified by an XML type descriptor, to each target proxy the routing catalog
 * returns for it, and renders every target's reply from one response collection as a string.
 * SendMessage invokes the targets one after another on the caller's thread and returns that text.
 * PostMessage queues the work on the thread pool, which starts one thread per target, waits for
 * all of them and then writes the text to the caller's IPostMessageReturn. Target failures become
 * error responses instead of exceptions.
 */
using System;
using System.Diagnostics;
using System.Collections;
using System.Threading;
using Solvinor.PlatformServices.Messaging.Utilities;
using Solvinor.PlatformServices.Messaging.RoutingCatalog;

namespace Solvinor.PlatformServices.Messaging
{
	[System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.None)]
	public class MessageBoard : MarshalByRefObject, IMessageBoardFactory, IMessageBoard
	{
		private IRoutingCatalog _routingCatalog = null;
		/// <summary>
		/// Passes per-target arguments from PostMessageThreadFunc to the threads it starts. The
		/// queue is shared by all posts on this board, so every access is locked.
		/// </summary>
		private Queue _targetThreadArgQueue = new Queue();

		public MessageBoard()
		{
		}

		#region IMessageBoardFactory Members

		/// <summary>
		/// Each factory method replaces the catalog on this same instance and returns it, so no new
		/// board is created.
		/// </summary>
		IMessageBoard IMessageBoardFactory.CreateMessageBoardFromDefaultCatalogFile()
		{
			_routingCatalog = new MessageRoutingCatalog();
			return this;
		}

		IMessageBoard IMessageBoardFactory.CreateMessageBoardFromCatalogFile(string routingCatalogFileName)
		{
			_routingCatalog = new MessageRoutingCatalog(routingCatalogFileName);
			return this;
		}

		IMessageBoard IMessageBoardFactory.CreateMessageBoardFromRoutingCatalogMessages(IRoutingCatalogMessages routingCatalogMsgs)
		{
			_routingCatalog = new MessageRoutingCatalog(routingCatalogMsgs);
			return this;
		}

		#endregion

		#region IMessageBoard Members

		IRoutingCatalog IMessageBoard.RoutingCatalog
		{
			get { return this.RoutingCatalog; }
			set { this.RoutingCatalog = value; }
		}

		string IMessageBoard.SendMessage (string xmlMsgTypeDescriptor, object argForTarget)
		{
			// Targets run in sequence here. A failing target adds an ErrorResponse and the loop
			// moves on to the next one. With no proxies, the result is the string of an empty
			// collection.
			Trace.Assert((xmlMsgTypeDescriptor.Length > 0),"Message Type Descriptor is empty or null.");

			MessageResponseCollection msgResponses = new MessageResponseCollection();

			ArrayList targetProxyArray = GetTargetProxies(xmlMsgTypeDescriptor);

			if 		(MessageBoard.ArrayHasElements(targetProxyArray)) 
			{
				foreach (TargetProxy proxy in targetProxyArray) 
				{
					TargetInvoker(proxy, xmlMsgTypeDescriptor, argForTarget, msgResponses);
				}
			}
        	return msgResponses.ToString() ;
		}

		void IMessageBoard.PostMessage (string xmlMsgTypeDescriptor, object argForTarget, IPostMessageReturn postMsgReturn)
		{
	    	Trace.Assert((xmlMsgTypeDescriptor.Length > 0),"Message Type Descriptor is empty or null.");
			Trace.Assert((postMsgReturn != null),"IPostMessageReturn is null");

			// Returns at once. The caller gets the result only through
			// postMsgReturn.MessageResponse, which is set after all targets have finished.
			ThreadPool.QueueUserWorkItem(PostMessageThreadFunc, new PostMessageThreadArgWrapper(xmlMsgTypeDescriptor, argForTarget, postMsgReturn));
		}

		#endregion

		#region Private Methods

		private IRoutingCatalog RoutingCatalog
		{
			get
			{ 
				// If no catalog was supplied, this builds one with the parameterless constructor,
				// the same one the default-file factory uses.
				if (_routingCatalog == null) 
				{
					_routingCatalog = new MessageRoutingCatalog();
				}
				return _routingCatalog; 
			}
			set
			{
				_routingCatalog = value;
			}
		}
		
		private class PostMessageThreadArgWrapper
		{
			internal string XmlMessageTypeDescriptor;
			internal object ArgForTarget;
			internal IPostMessageReturn PostMessageReturn;

			internal PostMessageThreadArgWrapper(string xmlMessageTypeDescriptor, object argForTarget, IPostMessageReturn postMessageReturn)
			{
				XmlMessageTypeDescriptor = xmlMessageTypeDescriptor;
				ArgForTarget = argForTarget;
				PostMessageReturn = postMessageReturn;
			}
		}

		
		private void PostMessageThreadFunc(object postMsgThreadArgs)
		{
			PostMessageThreadArgWrapper postMsgThreadArgWrap = (PostMessageThreadArgWrapper) postMsgThreadArgs;
			MessageResponseCollection msgResponses = new MessageResponseCollection();
			ArrayList targetProxyArray = GetTargetProxies(postMsgThreadArgWrap.XmlMessageTypeDescriptor);

			if 		(MessageBoard.ArrayHasElements(targetProxyArray)) 
			{
				// Creates one event per target; each thread sets an event when it finishes, and
				// WaitAll blocks until all are set. Example: three proxies give three events,
				// three queued wrappers and three threads.
				AutoResetEvent[] evtArr = new AutoResetEvent[targetProxyArray.Count];
				int iter = 0;
				foreach (TargetProxy proxy in targetProxyArray)
				{
					evtArr[iter] = new AutoResetEvent(false);
					lock(_targetThreadArgQueue)
					{
						// A started thread takes whichever wrapper is at the head, which may not
						// be the one queued just before it. This still works because each wrapper
						// carries its own event. The queue is never empty at a dequeue, because
						// each thread starts only after one more wrapper has been added.
						_targetThreadArgQueue.Enqueue(new InvokeTargetThreadArgWrapper(evtArr[iter], proxy, postMsgThreadArgWrap, msgResponses));
					}
					System.Threading.Thread thread = new System.Threading.Thread(new ThreadStart(ThreadTargetInvoker));
					thread.Start();
					iter++;
				}
				WaitHandle.WaitAll(evtArr);
			}

			postMsgThreadArgWrap.PostMessageReturn.MessageResponse = msgResponses.ToString();
 		}

		private ArrayList GetTargetProxies(string xmlMessageTypeDescriptor)
		{
			// The catalog must also implement IRoutingCatalogImpl. A catalog set through the
			// property that does not will make this cast throw InvalidCastException.
			IRoutingCatalogImpl routingCatalogImpl = (IRoutingCatalogImpl) RoutingCatalog;
			return routingCatalogImpl.GetTargetProxies(xmlMessageTypeDescriptor); ;
		}

		private class InvokeTargetThreadArgWrapper
		{
			internal AutoResetEvent ThreadSignal; 
			internal TargetProxy Proxy;
			internal string XmlMessageTypeDescriptor;
			internal object ArgForTarget;
			internal MessageResponseCollection MsgResponses;

			internal InvokeTargetThreadArgWrapper(AutoResetEvent evt, TargetProxy proxy, PostMessageThreadArgWrapper wrap, MessageResponseCollection responses)
			{
				ThreadSignal = evt;
				Proxy = proxy;
				XmlMessageTypeDescriptor = wrap.XmlMessageTypeDescriptor;
				ArgForTarget = wrap.ArgForTarget;
				MsgResponses = responses;
			}
		}

		private void ThreadTargetInvoker()
		{
			InvokeTargetThreadArgWrapper invokeTargetThreadArgWrap;
			lock(_targetThreadArgQueue) 
			{
				invokeTargetThreadArgWrap = (InvokeTargetThreadArgWrapper) _targetThreadArgQueue.Dequeue();
			}
			TargetInvoker(invokeTargetThreadArgWrap.Proxy, invokeTargetThreadArgWrap.XmlMessageTypeDescriptor, invokeTargetThreadArgWrap.ArgForTarget, invokeTargetThreadArgWrap.MsgResponses);
			// TargetInvoker catches target exceptions, so this event is still set when the target
			// throws.
			invokeTargetThreadArgWrap.ThreadSignal.Set();
		}


		private void TargetInvoker(TargetProxy targetProxy, string xmlMessageTypeDescriptor, object argForTarget, MessageResponseCollection msgResponses)
		{
			string targetResponse;
			
			// Any exception from the target call, or from parsing its reply in
			// MessageResponse.Create, is recorded as an ErrorResponse for that target. Adds are
			// locked because posted messages run several invokers on one collection at once.
			try 
			{
				targetResponse = targetProxy.InvokeTarget(xmlMessageTypeDescriptor , argForTarget);
				lock(msgResponses)
				{
					msgResponses.Add (MessageResponse.Create(targetProxy.TargetTypeInfo.TargetId, targetResponse));
				}
			}
			catch (System.Exception e)
			{
				lock(msgResponses)
				{
					msgResponses.Add (new ErrorResponse (targetProxy.TargetTypeInfo.TargetId, e));
				}
			}
		}
		#endregion
		#region Shared Methods

		/// <summary>
		/// A null list from the catalog is treated the same as no targets.
		/// </summary>
		public static bool ArrayHasElements (ArrayList array) 
		{
			return ((array != null) && array.Count > 0);
		}
		#endregion		
	}
}
