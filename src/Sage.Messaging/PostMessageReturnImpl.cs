/*
 * Receives a posted message's response through COM or remoting. The write-only MessageResponse
 * parses the response string and throws if that response reports an error, and a null lifetime
 * lease keeps the object alive.
 */
using System;
using Sage.Messaging;

namespace Sage.Messaging
{
	[System.Runtime.InteropServices.ProgId("Solvinor.PlatformServices.Messaging.Utilities.PostMessageReturnImpl")]
	[System.Runtime.InteropServices.Guid("A5B74A64-ED81-3731-8D08-094965ED5290")]
	[System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.None)]
	public class PostMessageReturnImpl : MarshalByRefObject, IPostMessageReturn
	{
		public string MessageResponse
		{
			set
			{
				MessageResponseCollection coll = new MessageResponseCollection(value);
				coll.ThrowExceptionIfErrorExists();
			}
		}

		public override object InitializeLifetimeService()
		{
			return null;
		}
	}
}
