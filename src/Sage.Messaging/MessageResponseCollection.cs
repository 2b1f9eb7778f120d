/*
 * Collects MessageResponse objects from message targets in three lists: all responses in arrival
 * order, plus the same objects split into errors and successes by IsError at Add time. The lists
 * are filled only through Add and emptied together by Clear, so ErrorCount plus SuccessCount
 * always equals Count. The Xml setter parses a MessageResponses document back into typed responses
 * through MessageResponse.Create. ToString and the Xml getter serialize every response inside a
 * MessageResponses root. The same object also serves as IErrorResponses and ISuccessResponses,
 * each of which reads its own list.
 */
using System;
using System.Collections;                   // for ArrayList and IEnumberator
using System.Runtime.InteropServices;       // interop stuff
using System.Text;                          // for StringBuilder
using System.Xml;                           // for XmlDocument

namespace Sage.Messaging
{
	/// <summary>
	/// A collection of message responses from message target(s).
	/// </summary>
	[Guid("449B4789-8CF4-31E2-97F4-76121CA5255A")]
	[ClassInterface(ClassInterfaceType.None)]
	[ProgId("Solvinor.PlatformServices.Messaging.Utilities.MessageResponseCollection")]
	public class MessageResponseCollection : IMessageResponses, IMessageResponses2, IErrorResponses, ISuccessResponses
	{
		/// <summary>
		/// Every response in insertion order; this is the list that ToString, Count and
		/// GetCollection walk.
		/// </summary>
		private ArrayList _responseArray = new ArrayList();
		/// <summary>
		/// Holds the same references as _responseArray, keeping only those whose IsError was true
		/// when added.
		/// </summary>
		private ArrayList _errorArray = new ArrayList();
		private ArrayList _successArray = new ArrayList();

        ///<summary> Creats a new MessageResponseCollection.</summary>
        public MessageResponseCollection()
		{
		}

        /// <summary>
        /// A constructor used to create a collection from the return from IMessageBoard.SendMessage.
        /// Used on the client side.
        /// </summary>
        public MessageResponseCollection(string xmlResponses)
        {
            // Goes through the Xml setter, so the string must be well-formed XML or LoadXml
            // throws.
            this.Xml = xmlResponses;
        }

		#region IMessageResponses Members

        IEnumerator IMessageResponses.GetEnumerator()
        {
            return _responseArray.GetEnumerator();
        }

        IMessageResponse IMessageResponses.Item(int index)
        {
            return (IMessageResponse)_responseArray[index];
        }

        IMessageResponse IMessageResponses.Find(string targetId)
        {
            IMessageResponse result = null;

            // Iterate through responses for a match.
            foreach (IMessageResponse response in _responseArray)
            {
                // Stored TargetIds have passed through XmlStringEscape.Escape, so a match needs
                // targetId in that same form. The first match wins, and null means none.
                if (response.TargetId == targetId)
                {
                    // Found it! Save it and break out
                    result = response;
                    break;
                }
            }

            return result;
        }

        public int Count
        {
            get
            {
                return _responseArray.Count;
            }
        }

        public int ErrorCount
        {
            get
            {
                return _errorArray.Count;
            }
        }

        public int SuccessCount
        {
            get
            {
                return _successArray.Count;
            }
        }

        public IErrorResponses Errors
        {
            get
            {
                // Builds a new filtered collection on every call, so adding to the result does not
                // change this collection.
                return (IErrorResponses)GetCollection(true);
            }
        }

        public ISuccessResponses Successes
        {
            get
            {
                return (ISuccessResponses)GetCollection(false);
            }
        }

        public void ThrowExceptionIfErrorExists()
        {		
            if (ErrorCount > 0)
            {
                // The message is FormattedErrorString, which lists each error and its nested
                // errors.
                throw new MessageResponseErrorException(FormattedErrorString);
            }
        }

        public string Xml
        {
            get
            {
                return ToString();
            }
            set
            {
                XmlDocument xd = new XmlDocument();
                // A null XmlResolver stops LoadXml from fetching external resources such as a DTD.
                xd.XmlResolver = null;
                xd.LoadXml(value);
                // Clear runs only after LoadXml succeeds, so malformed XML leaves the existing
                // responses untouched.
                Clear();
                XmlNodeList nodeList = xd.SelectNodes("//MessageResponse");
                foreach(XmlNode node in nodeList)
                {
                    // GetNamedItem returns null when the attribute is absent, so a MessageResponse
                    // element without TargetId throws here.
                    string targetId = node.Attributes.GetNamedItem("TargetId","").Value;
                    // Create picks the response type from Status "failed" or "succeeded" and
                    // throws for any other value. That exception leaves this collection holding
                    // only the responses added before it.
                    MessageResponse response = MessageResponse.Create(targetId,node.OuterXml);

                    Add(response);
                }
            }
        }

		public void Clear()
        {
            _responseArray.Clear();
            _errorArray.Clear();
            _successArray.Clear();
        }

		#endregion

        #region IMessageResponses2 Members

        void IMessageResponses2.Merge(IMessageResponses responses)
        {
            // Each element is cast to MessageResponse and appended through Add, which keeps the
            // error and success lists in step with the full list.
            foreach(MessageResponse response in responses)
            {
                Add(response);
            }
        }

        #endregion

        #region IErrorResponses Members

        IEnumerator IErrorResponses.GetEnumerator()
        {
            return _errorArray.GetEnumerator();
        }


        public string FormattedErrorString
        {
            get
            {
                string result = string.Empty;

                if (ErrorCount > 0)
                {
                    StringBuilder sb = new StringBuilder("The following message targets returned errors:\r\n\r\n");

                    foreach( IErrorResponse error in Errors )
                    {
                        if (error.TargetId != null && error.TargetId != string.Empty)
                        {
                            sb.AppendFormat("Target Id: {0} ", error.TargetId);
                        }
                        if (error.Code != 0)
                        {
                            sb.AppendFormat("with Code: {0} ", error.Code);
                        }
                        sb.AppendFormat("has message: {0}\r\n", error.Message);

                        // Nested errors follow their parent on tab-indented lines, with code and
                        // message but no target id. For example, target A with code 5 and message
                        // "x", holding a nested error with code 0 and message "y", gives "Target
                        // Id: A with Code: 5 has message: x" and then a tab followed by "has
                        // message: y".
                        if (error.Errors.Count > 0)
                        {
                            // Iterate through nested error responses.
                            foreach (IErrorResponse err in error.Errors)
                            {
                                sb.Append("\t");

                                if (err.Code != 0)
                                {
                                    sb.AppendFormat("Code: {0} ", err.Code);
                                }
                                sb.AppendFormat("has message: {0}\r\n", err.Message);
                            }
                        }
                    }

                    result = sb.ToString();
                }

                return result;
            }
        }

        IErrorResponse IErrorResponses.Item(int index)
        {
            return (IErrorResponse)_errorArray[index];
        }

        IErrorResponse IErrorResponses.Find(string targetId)
        {
            IErrorResponse result = null;

            // Iterate through responses for a match.
            foreach (IErrorResponse response in _errorArray)
            {
                // Uses the same first-match search as the general Find, but runs only over the
                // errors.
                if (response.TargetId == targetId)
                {
                    // Found it! Save it and break out
                    result = response;
                    break;
                }
            }

            return result;
        }

        #endregion

        #region ISuccessResponses Members

        IEnumerator ISuccessResponses.GetEnumerator()
        {
            return _successArray.GetEnumerator();
        }

        ISuccessResponse ISuccessResponses.Item(int index)
        {
            return (ISuccessResponse)_successArray[index];
        }

        ISuccessResponse ISuccessResponses.Find(string targetId)
        {
            ISuccessResponse result = null;

            // Iterate through responses for a match.
            foreach (ISuccessResponse response in _successArray)
            {
                if (response.TargetId == targetId)
                {
                    // Found it! Save it and break out
                    result = response;
                    break;
                }
            }

            return result;
        }

        #endregion

        public void Add(MessageResponse response)
        {
            _responseArray.Add(response);

            // IsError is read once, here, so the response's list placement is fixed at the moment
            // it is added. Duplicates are kept.
            if (response.IsError)
            {
                _errorArray.Add(response);
            }
            else
            {
                _successArray.Add(response);
            }
        }

        /// <summary>
        /// Get the string representation of all the responses indexed
        /// by a TargetId.
        /// </summary>
        /// <returns>The string representation of the collection of message responses from a sending a message.</returns>
        /// <remarks>Format: <MessageResponse TargetId="targetId1">...xml result for targetId1...</MessageResponse>.</remarks>
        public override string ToString()
        {
            // Output XML
            StringBuilder sb = new StringBuilder("<?xml version='1.0' encoding='utf-8'?><MessageResponses>");

            // Each response writes its own Xml, so an error with nested errors emits its Errors
            // element. An empty collection gives only the declaration plus an empty
            // MessageResponses element.
            foreach (MessageResponse msgResponse in _responseArray)
            {
                sb.Append(msgResponse.Xml);
            }
            sb.Append("</MessageResponses>");

            return sb.ToString();
        }

        /// <summary>
        /// Copies matching responses from _responseArray in order. When nothing matches, it returns
        /// an empty new collection rather than null.
        /// </summary>
        protected IMessageResponses GetCollection(bool isError)
        {
            MessageResponseCollection collection = null;

            foreach (MessageResponse resp in _responseArray)
            {
                if (resp.IsError == isError)
                {
                    if (collection == null)
                    {
                        collection = new MessageResponseCollection();
                    }

                    collection.Add(resp);
                }
            }

            return (collection != null) ? collection : new MessageResponseCollection();
        }
	}
}
