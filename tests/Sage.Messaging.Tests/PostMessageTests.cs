/*
 * Tests PostMessage, which answers asynchronously. The test class implements IPostMessageReturn
 * itself: its MessageResponse setter stores the XML, records the calling thread and signals an
 * event, and each test waits on that event for up to ten seconds. Also checks that
 * PostMessageReturnImpl throws for an error response.
 */
using System;
using System.Threading;
using Xunit;

namespace Sage.Messaging.Tests
{
	public class PostMessageTests : IPostMessageReturn
	{
		/// <summary>
		/// xUnit creates a new instance for each test, so this event starts unsignalled in every
		/// test.
		/// </summary>
		private ManualResetEvent _received = new ManualResetEvent(false);
		private string _response;
		private int _threadId;

		string IPostMessageReturn.MessageResponse
		{
			set
			{
				_response = value;
				_threadId = Thread.CurrentThread.ManagedThreadId;
				_received.Set();
			}
		}

		[Fact]
		public void PostedResponsesReachTheCallerFromAnotherThread()
		{
			IMessageBoard board = MessageBoardFactory.CreateMessageBoardFromCatalogFile(
				TestCatalog.Write("Post.Route", TestCatalog.Component("returner", typeof(ReturningTarget), null)));

			board.PostMessage(new MessageTypeDescriptor("Post.Route").Xml, "posted", this);

			Assert.True(_received.WaitOne(10000));
			// The response must arrive on a different thread from the one that posted.
			Assert.NotEqual(Thread.CurrentThread.ManagedThreadId, _threadId);
			IMessageResponses responses = new MessageResponseCollection(_response);
			Assert.Equal("posted", responses.Successes.Find("returner").ReturnParams.Find("Echo").Value);
		}

		[Fact]
		public void PostedDescriptorThatCannotBeRoutedAnswersAnError()
		{
			IMessageBoard board = MessageBoardFactory.CreateMessageBoardFromRoutingCatalogMessages(new RoutingCatalogMessages());

			// The descriptor has no MessageId. The post does not throw to the caller; the error is
			// expected to arrive through the callback and to name MessageId.
			board.PostMessage("<MessageTypeDescriptor Other='1'/>", "posted", this);

			Assert.True(_received.WaitOne(10000));
			Assert.Contains("MessageId", new MessageResponseCollection(_response).FormattedErrorString);
		}

		[Fact]
		public void PostMessageReturnImplRaisesForAnError()
		{
			PostMessageReturnImpl postReturn = new PostMessageReturnImpl();
			// A success response is accepted silently; the failed one below makes the setter throw
			// MessageResponseErrorException.
			postReturn.MessageResponse = "<MessageResponses><MessageResponse TargetId='t' Status='succeeded'/></MessageResponses>";

			Assert.Throws<MessageResponseErrorException>(delegate
			{
				postReturn.MessageResponse = "<MessageResponses><MessageResponse TargetId='t' Status='failed'><Error Code='1' Message='broken'/></MessageResponse></MessageResponses>";
			});
		}
	}
}
