using System;
using System.Text;                      // for StringBuilder
using System.Collections;               // for ArrayList
using System.Threading;                 // for Monitor
using System.Runtime.InteropServices;   // for COM interop attributes

namespace Sage.Messaging
{
	/// <summary>
	/// The MessageBoard is used to send messages to target(s).
	/// </summary>
    [ClassInterface(ClassInterfaceType.None)]
    internal class MessageBoard : MarshalByRefObject, IMessageBoard, IRemoteObject, IMessageBoardIdentifier, IDisposable
    {
        #region class data members
        private IRoutingCatalog _routingCatalog;
        /// <summary>
        /// A new id is generated for each instance at construction.
        /// </summary>
        private string  _id = Guid.NewGuid().ToString();
        #endregion

        #region public constructor
        public MessageBoard()
        {
            _routingCatalog = CreateRoutingCatalog();
        }

        public MessageBoard(string routingCatalogFileName)
        {
            _routingCatalog = CreateRoutingCatalog(routingCatalogFileName);
        }

        public MessageBoard(IRoutingCatalogMessages routingCatalogMsgs)
        {
            _routingCatalog = CreateRoutingCatalog(routingCatalogMsgs);
        }

        #endregion

        #region IMessageBoardIdentifier Members

        public string Id
        {
            get
            {
                return _id;
            }
        }

        #endregion

        #region IMessageBoard Members
        IRoutingCatalog IMessageBoard.RoutingCatalog
        {
            get { return RoutingCatalog; }
            set { RoutingCatalog = value; }
        }

        IRoutingCatalogPersist IMessageBoard.RoutingCatalogPersist
        {
            // These casts require the routing catalog to also implement the requested interface.
            // Otherwise they throw InvalidCastException.
            get { return (IRoutingCatalogPersist) RoutingCatalog; }
        }

        IRemoteServerInfo IMessageBoard.RemoteServerInfo
        {
            get { return (IRemoteServerInfo) RoutingCatalog; }
        }

        ITargetCache IMessageBoard.TargetCache
        {
            get { return (ITargetCache) RoutingCatalog; }
        }

		/// <summary>
		/// Sends a xml message to all targets that can understand the message type passed in the xml.
		/// </summary>
        /// <param name="xmlMsgTypeDescriptor">xml message with the message type.</param>
		/// <param name="argForTarget">Object passed as second parameter to target's InvokeMessageHandler method.</param>
		/// <returns>xml of all target(s) results. The format is "<MessageResponse TargetId="targetId1">...xml result for targetId1...</MessageResponse>"</returns>
        string IMessageBoard.SendMessage(string xmlMsgTypeDescriptor, object argForTarget)
        {
            // An empty string is rejected the same way as null, both with ArgumentNullException.
            if (xmlMsgTypeDescriptor == null || xmlMsgTypeDescriptor == string.Empty)
            {
                throw new ArgumentNullException("xmlMsgTypeDescriptor", "Message Type Descriptor is empty or null.");
            }

            MessageResponseCollection msgResponses = new MessageResponseCollection();
            ArrayList targetProxies = GetTargetProxies(xmlMsgTypeDescriptor);
            
            if (ArrayHasElements(targetProxies) == true)
            {
                // Invoke each target
                foreach(TargetProxy targetProxy in targetProxies)
                {
                    // TargetProxyInvoker catches each target's exceptions, so one failing target
                    // does not stop the rest. Responses are collected in proxy order.
                    TargetProxyInvoker(targetProxy, xmlMsgTypeDescriptor, argForTarget, msgResponses);
                }
            }

            // Unlike PostMessage, an exception from GetTargetProxies reaches the caller here. With
            // no targets the collection is empty.
            return msgResponses.ToString();
        }

        /// <summary>
        /// Send message without waiting for result. The PostMessageReturn object
		/// passed in has a ManualResetEvent handle that can be waited on until
		/// the message is complete.
        /// </summary>
        /// <param name="xmlMsgTypeDescriptor">xml message with the message type.</param>
        /// <param name="argForTarget">Object passed as second parameter to target's InvokeMessageHandler method.</param>
        /// <param name="postMsgReturn">PostMessageReturn object holding ManualResetEvent handle.</param>
        void IMessageBoard.PostMessage(string xmlMsgTypeDescriptor, object argForTarget, IPostMessageReturn postMsgReturn)
        {
            if (xmlMsgTypeDescriptor == null || xmlMsgTypeDescriptor == string.Empty)
            {
                throw new ArgumentNullException("xmlMsgTypeDescriptor", "Message Type Descriptor is empty or null.");
            }

            // The argument is validated on the caller's thread, so a bad descriptor throws
            // synchronously. The work itself runs on a thread-pool thread.
            ThreadPool.QueueUserWorkItem(new WaitCallback(PostMessageThreadFunc),
                                         new PostMessageThreadArgWrapper(xmlMsgTypeDescriptor, argForTarget, postMsgReturn));
        }

        #endregion

        /// <summary>
        /// Returning null gives a remoting lease that never expires.
        /// </summary>
        public override object InitializeLifetimeService()
        {
            return null;
        }

        public virtual string ObjectUri
        {
            get
            {
                // The runtime type name is used, so a subclass gets its own URI.
                return GetType().Name;
            }
        }

        System.MarshalByRefObject IRemoteObject.MarshalByRefObject
        {
            get { return (this); }
        }

        /// <summary>
        /// Goes through the property, which creates a default catalog if none is set. The catalog
        /// must implement IDisposable or the cast throws.
        /// </summary>
        public void Dispose()
        {
            ((IDisposable) RoutingCatalog).Dispose();
        }

        #region protected methods

        protected virtual IRoutingCatalog CreateRoutingCatalog()
        {
            return new MessageRoutingCatalog();
        }

        protected virtual IRoutingCatalog CreateRoutingCatalog(string routingCatalogFileName)
        {
            return new MessageRoutingCatalog(routingCatalogFileName);
        }

        protected virtual IRoutingCatalog CreateRoutingCatalog(IRoutingCatalogMessages routingCatalogMsgs)
        {
            return new MessageRoutingCatalog(routingCatalogMsgs);
        }

        #endregion


        #region private methods

        private IRoutingCatalog RoutingCatalog
        {
            get
            {
                // A null catalog, for example one assigned through the setter, is replaced by a
                // default one on next use.
                if (_routingCatalog == null)
                {
                    _routingCatalog = CreateRoutingCatalog();
                }

                return _routingCatalog;
            }
            set { _routingCatalog = value; }
        }

        /// <summary>
        /// This is the PostMessage thread.
        /// </summary>
        /// <param name="postMsgThreadArgs">The object passed in the ThreadPool.QueueUserWorkItem call.
        /// This is a wrapper around the arg for the target.</param>
        private void PostMessageThreadFunc(object postMsgThreadArgs)
        {
            PostMessageThreadArgWrapper arg = (PostMessageThreadArgWrapper) postMsgThreadArgs;

            MessageResponseCollection msgResponses = new MessageResponseCollection();
            ArrayList targetProxies = null;
            try
            {
                targetProxies = GetTargetProxies(arg.XmlMessageTypeDescriptor);
            }
            catch (Exception e)
            {
                // No caller can catch an exception on this thread: answer the error instead.
                msgResponses.Add(new ErrorResponse(e));
                MessagingBaseException.LogError(e.Message);
            }

            // If GetTargetProxies threw, targetProxies is null and the response holds only the
            // error.
            if (ArrayHasElements(targetProxies) == true)
            {
                // Invoke each target
                foreach(TargetProxy targetProxy in targetProxies)
                {
                    TargetProxyInvoker(targetProxy, arg.XmlMessageTypeDescriptor, arg.ArgForTarget, msgResponses);
                }
            }

            // Set the response and raise the event.
            if (arg.PostMessageReturn != null)
            {
                // When no PostMessageReturn was given, the responses are dropped.
                arg.PostMessageReturn.MessageResponse = msgResponses.ToString();
            }
        }

        private ArrayList GetTargetProxies(string xmlMessageTypeDescriptor)
        {
            // Now get the targets for this message type.
			IRoutingCatalogImpl routingCatalogImpl = (IRoutingCatalogImpl) RoutingCatalog;
            return routingCatalogImpl.GetTargetProxies(xmlMessageTypeDescriptor);
        }

        private void TargetProxyInvoker(TargetProxy targetProxy, 
                                            string xmlMessageTypeDescriptor, 
                                            object argForTarget,
                                            MessageResponseCollection msgResponses)
        {
            try
            {
                // Invoke the target and add the result.
                string res = targetProxy.InvokeTarget(xmlMessageTypeDescriptor, argForTarget);

                // A target can answer with a whole collection of responses. These are merged in
                // rather than wrapped as one response.
                if (MessageResponse.IsMessageResponseCollection(res) == true)
                {
                    ((IMessageResponses2)msgResponses).Merge(new MessageResponseCollection(res));
                }
                else
                {
                    // Create prefers a non-empty TargetId found inside the XML over the proxy's
                    // id.
                    msgResponses.Add(MessageResponse.Create(targetProxy.TargetTypeInfo.TargetId, res));
                }
            }
            catch (Exception e)
            {
                // If this threw back an error response then add it.
                msgResponses.Add(new ErrorResponse(targetProxy.TargetTypeInfo.TargetId,e));

                // Failed. Record the error and continue.
                MessagingBaseException.LogError(e.Message);
            }
        }

        private void RemoveTargetProxyFromRunningCache(TargetProxy targetProxy)
        {
            // Remove target from running cache.
			IRoutingCatalogImpl routingCatalogImpl = (IRoutingCatalogImpl) RoutingCatalog;
            routingCatalogImpl.RemoveTargetProxyFromRunningCache(targetProxy);
        }

        public static bool ArrayHasElements(ArrayList array)
        {
            // A null list counts as empty.
            return ((array != null && array.Count > 0));
        }

        /// <summary>
        /// WaitCallback accepts a single object, so the three PostMessage arguments travel together
        /// in this wrapper.
        /// </summary>
        private class PostMessageThreadArgWrapper
        {
            internal PostMessageThreadArgWrapper(string xmlMessageTypeDescriptor,
                                                object argForTarget,
                                                IPostMessageReturn postMessageReturn)
            {
                XmlMessageTypeDescriptor    = xmlMessageTypeDescriptor;
                ArgForTarget                = argForTarget;
                PostMessageReturn           = postMessageReturn;
            }

            internal string XmlMessageTypeDescriptor;
            internal object ArgForTarget;
            internal IPostMessageReturn PostMessageReturn;
        }

        #endregion
    }
}
