/*
 * Runs one greeting message through a message board built from catalog.xml in the application's
 * base directory, first synchronously with SendMessage and then asynchronously with PostMessage,
 * reusing one descriptor for both. GreetingTarget shows a target that answers by returning success
 * response xml. PrintingPostReturn receives the posted response through its setter, records its
 * error count and signals a wait handle that Main blocks on. Main returns 0 only when the post
 * answers within 30 seconds and both responses show zero errors.
 */
using System;
using System.IO;
using System.Threading;
using Sage.Messaging;

namespace Sage.Messaging.Example
{
	/// <summary>
	/// The example's message target: answers a greeting for the argument.
	/// </summary>
	public class GreetingTarget : IMessageTargetWithReturn
	{
		/// <summary>
		/// Explicit implementation, so callers reach it only through the interface; for arg
		/// "poster" the Greeting param holds "Hello, poster", and a null arg gives "Hello, ".
		/// </summary>
		string IMessageTargetWithReturn.ReceiveMessage(string xmlTypeDescriptor, object arg)
		{
			SuccessResponse response = new SuccessResponse();
			response.ReturnParams.Add(new ReturnParam("Greeting", "Hello, " + arg, "System.String"));
			return response.Xml;
		}
	}

	/// <summary>
	/// Receives the responses of the posted message.
	/// </summary>
	public class PrintingPostReturn : IPostMessageReturn
	{
		public ManualResetEvent Received = new ManualResetEvent(false);
		/// <summary>
		/// -1 marks that no response has been parsed yet, and Main treats any nonzero value as
		/// failure.
		/// </summary>
		public int ErrorCount = -1;

		public string MessageResponse
		{
			set
			{
				Console.WriteLine("Posted: {0}", value);
				ErrorCount = new MessageResponseCollection(value).ErrorCount;
				// Set runs after ErrorCount is stored, so the waiting Main reads the parsed count;
				// if parsing throws, Set is skipped and Main waits out its timeout.
				Received.Set();
			}
		}
	}

	public class Program
	{
		public static int Main(string[] args)
		{
			IMessageBoard board = MessageBoardFactory.CreateMessageBoardFromCatalogFile(
				Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "catalog.xml"));
			string mtd = new MessageTypeDescriptor("Example.Greet").Xml;

			string sent = board.SendMessage(mtd, "sender");
			Console.WriteLine("Sent: {0}", sent);

			PrintingPostReturn postReturn = new PrintingPostReturn();
			board.PostMessage(mtd, "poster", postReturn);

			// WaitOne returns false after 30000 ms, and the short-circuiting || then returns 1
			// without reading ErrorCount; the sent response is parsed only if both post checks
			// pass.
			if (!postReturn.Received.WaitOne(30000) || postReturn.ErrorCount != 0 || new MessageResponseCollection(sent).ErrorCount != 0)
			{
				return 1;
			}
			return 0;
		}
	}
}
