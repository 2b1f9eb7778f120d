/*
 * Declares the messaging exception types, each derived from MessagingBaseException and hidden from
 * COM by ComVisible(false). They separate catalog parse failures, target invocation failures,
 * response parse and error conditions, descriptor parse failures and interop failures.
 * RoutingCatalogParseException and MessageTargetInvokeException accept a message alone or a
 * message with an inner exception; the response and descriptor exceptions take only a message.
 */
using System;

namespace Sage.Messaging
{
	[System.Runtime.InteropServices.ComVisible(false)]
	public class RoutingCatalogParseException : MessagingBaseException
	{
		public RoutingCatalogParseException(string errMsg) : base(errMsg)
		{
		}

		public RoutingCatalogParseException(string errMsg, Exception inner) : base(errMsg, inner)
		{
		}
	}

	[System.Runtime.InteropServices.ComVisible(false)]
	public class MessageTargetInvokeException : MessagingBaseException
	{
		public MessageTargetInvokeException(string errMsg) : base(errMsg)
		{
		}

		public MessageTargetInvokeException(string errMsg, Exception inner) : base(errMsg, inner)
		{
		}
	}

	[System.Runtime.InteropServices.ComVisible(false)]
	public class MessageResponseParseException : MessagingBaseException
	{
		public MessageResponseParseException(string errMsg) : base(errMsg)
		{
		}
	}

	[System.Runtime.InteropServices.ComVisible(false)]
	public class MessageResponseErrorException : MessagingBaseException
	{
		public MessageResponseErrorException(string errMsg) : base(errMsg)
		{
		}
	}

	[System.Runtime.InteropServices.ComVisible(false)]
	public class MessageTypeDescriptorParseException : MessagingBaseException
	{
		public MessageTypeDescriptorParseException(string errMsg) : base(errMsg)
		{
		}
	}

	[System.Runtime.InteropServices.ComVisible(false)]
	public class MessageBoardInteropException : MessagingBaseException
	{
		/// <summary>
		/// No message-only constructor, so each interop exception must wrap the exception that
		/// caused it.
		/// </summary>
		public MessageBoardInteropException(string errMsg, Exception inner) : base(errMsg, inner)
		{
		}
	}
}
