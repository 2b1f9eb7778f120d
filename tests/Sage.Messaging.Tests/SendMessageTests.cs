/*
 * Tests SendMessage end to end over catalog files: each listed target is called and answers in a
 * single MessageResponses document, a target that throws becomes an error response, and a target
 * that returns a collection has its entries merged in.
 */
using System;
using Xunit;

namespace Sage.Messaging.Tests
{
	public class SendMessageTests
	{
		[Fact]
		public void CatalogFileTargetsAreCalledAndAnswer()
		{
			string catalog = TestCatalog.Write("Send.File",
				TestCatalog.Component("recorder", typeof(RecordingTarget), null),
				TestCatalog.Component("returner", typeof(ReturningTarget), null));
			IMessageBoard board = MessageBoardFactory.CreateMessageBoardFromCatalogFile(catalog);

			string xml = board.SendMessage(new MessageTypeDescriptor("Send.File").Xml, "send-file");

			IMessageResponses responses = new MessageResponseCollection(xml);
			Assert.Equal(2, responses.Count);
			Assert.Equal(0, responses.ErrorCount);
			Assert.True(RecordingTarget.Received.Contains("send-file"));
			ISuccessResponse returned = responses.Successes.Find("returner");
			Assert.Equal("send-file", returned.ReturnParams.Find("Echo").Value);
			// An empty descriptor string throws ArgumentNullException naming xmlMsgTypeDescriptor
			// rather than a parse error.
			Assert.Equal("xmlMsgTypeDescriptor", Assert.Throws<ArgumentNullException>(delegate { board.SendMessage("", null); }).ParamName);
		}

		[Fact]
		public void ThrowingTargetFailsAndCollectionIsMerged()
		{
			IMessageResponses responses = TestCatalog.Send("Send.Rules", "x",
				TestCatalog.Component("thrower", typeof(ThrowingTarget), null),
				TestCatalog.Component("collection", typeof(CollectionTarget), null));

			// Two components give three responses: the thrower's error plus inner1 and inner2 from
			// CollectionTarget, which adds no response of its own.
			Assert.Equal(3, responses.Count);
			Assert.Contains("target refused x", responses.Errors.Find("thrower").Message);
			Assert.NotNull(responses.Successes.Find("inner1"));
			Assert.Equal("inner failed", responses.Errors.Find("inner2").Message);
		}
	}
}
