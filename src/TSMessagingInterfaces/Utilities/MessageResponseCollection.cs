/*
 * Holds a set of message responses, keeping every added response in one list and also in either an
 * error list or a success list, chosen by its IsError flag. Add is the only place these private
 * lists grow, and Clear empties all three together. Setting Xml parses a document, clears the
 * lists and rebuilds them from each MessageResponse element. Reading Xml wraps each response's own
 * XML in a MessageResponses root. Errors and Successes build new filtered collections, while the
 * explicit interface members index the split lists directly.
 */
using System.Collections;
using System.Xml;
using System.Text;

namespace Solvinor.PlatformServices.Messaging.Utilities
{
	[System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.None)]
	public class MessageResponseCollection : IMessageResponses, IErrorResponses, ISuccessResponses
	{
		private ArrayList _responseArray = new ArrayList();
		private ArrayList _errorArray = new ArrayList();
		private ArrayList _successArray = new ArrayList();

		public MessageResponseCollection()
		{
		}

		#region IMessageResponses Members

		IEnumerator IMessageResponses.GetEnumerator ()
		{
			return _responseArray.GetEnumerator ();
		}

		IMessageResponse IMessageResponses.Item( int index)
		{
			return ((IMessageResponse) _responseArray[index]);
		}

		public int Count
		{
			get	{ return _responseArray.Count; }	
		}
		

		public int ErrorCount
		{
			get { return _errorArray.Count; }
		}

		public int SuccessCount
		{
			get { return _successArray.Count; }
		}

		public IErrorResponses Errors
		{
			// Each call builds a new collection, so changes to the result do not reach this one.
			get	{ return (IErrorResponses) GetCollection(true); }
		}

		public ISuccessResponses Successes
		{
			get { return (ISuccessResponses) GetCollection(false); }
		}

		public void ThrowExceptionIfErrorExists ()
		{
			if (ErrorCount > 0)
			{
				throw new MessageResponseErrorException (FormattedErrorString);
			}
		}		

		#endregion

		#region IMessageResponse Members

		public string Xml
		{
			// Adds the declaration in front of ToString's output, which for an empty collection is
			// <MessageResponses></MessageResponses>.
			get	{ return "<?xml version=\"1.0\" encoding=\"utf-8\"?>" + ToString(); }
			set
			{
				XmlDocument xDoc = new XmlDocument ();
				// With a null resolver, LoadXml does not fetch external DTDs or entities.
				xDoc.XmlResolver = null;
				xDoc.LoadXml(value);
				// Clear runs only after LoadXml succeeds, so text that fails to parse leaves the
				// current contents in place.
				Clear ();

				XmlNodeList nodeList = xDoc.SelectNodes ("//MessageResponse");
				foreach (XmlNode msgRespNode in nodeList)
				{
					// Every MessageResponse element needs a TargetId attribute, because its value
					// is read straight from the named item.
					string targetId = msgRespNode.Attributes.GetNamedItem("TargetId", "").Value;

					MessageResponse msgResp = MessageResponse.Create (targetId, msgRespNode.OuterXml);

					Add (msgResp);
				}				
			}
		}

		public override string ToString ()
		{
			StringBuilder xmlBuilder = new StringBuilder("<MessageResponses>");

			foreach(MessageResponse response in _responseArray)
			{
				xmlBuilder.Append(response.Xml);
			}

			xmlBuilder.Append("</MessageResponses>");
			return xmlBuilder.ToString();
		}

		#endregion

		public void Clear()
		{
			_responseArray.Clear();
			_errorArray.Clear();
			_successArray.Clear();
		}


		#region IErrorResponse Members
		IEnumerator IErrorResponses.GetEnumerator ()
		{
			return _errorArray.GetEnumerator ();
		}

		public string FormattedErrorString
		{
			get
			{
				// Stays null when there are no errors, rather than becoming an empty string.
				string status = null;

				if (ErrorCount > 0)
				{
					StringBuilder message = new StringBuilder ("The following message targets returned errors:\n");
					// Errors builds a filtered copy first, and enumerating it yields the error
					// responses in the order they were added.
					foreach (IErrorResponse errorResponse in Errors)
					{
						StringBuilder errorStr = new StringBuilder ();
						errorStr.AppendFormat ("Target Id: {0} with Code: {1} has message: {2}\n", errorResponse.TargetId, errorResponse.Code, errorResponse.Message);
						message.Append (errorStr);
					}
					status = message.ToString ();
				}

				return status;
			}
		}

		IErrorResponse IErrorResponses.Item( int index)
		{
			return ((IErrorResponse)_errorArray[index]);
		}
		#endregion
		#region ISuccessResponse Members

		IEnumerator ISuccessResponses.GetEnumerator ()
		{
			return _successArray.GetEnumerator();
		}

		ISuccessResponse ISuccessResponses.Item( int index)
		{
			return ((ISuccessResponse)_successArray[index]);
		}
		#endregion

		public void Add (MessageResponse response)
		{
			_responseArray.Add (response);
			// Each response goes into exactly one of the split lists, so ErrorCount plus
			// SuccessCount equals Count.
			if (response.IsError)
			{
				_errorArray.Add (response);
			}
			else
			{
				_successArray.Add(response);
			}
		}

		/// <summary>
		/// Walks all responses in insertion order and copies those whose IsError matches the
		/// argument. With no match it still returns an empty collection rather than null.
		/// </summary>
		protected IMessageResponses GetCollection(bool isError)
		{
			MessageResponseCollection collection = null;

			foreach (MessageResponse response in _responseArray)
			{
				if (response.IsError == isError) 
				{
					if (collection == null) 
					{
						collection = new MessageResponseCollection ();
					}
					collection.Add(response);
				}
			}

			return (collection != null) ? collection : new MessageResponseCollection ();
		}
	}
}
