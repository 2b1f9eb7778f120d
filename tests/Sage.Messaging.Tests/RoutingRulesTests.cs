/*
 * Tests the routing attributes of a catalog target: FactoryId, which names the
 * IMessageTargetFactory that creates it; XPathExpression, which filters targets against the
 * descriptor; MustHaveTarget on the descriptor; and CacheTarget, which decides whether one
 * instance is reused and is disposed along with the board.
 */
using System;
using System.IO;
using Xunit;

namespace Sage.Messaging.Tests
{
	public class RoutingRulesTests
	{
		[Fact]
		public void FactoryIdNamesTheFactoryThatCreatesTheTarget()
		{
			// Lists TestTargetFactory in the TargetFactories configuration; the file is deleted in
			// finally.
			string file = TestCatalog.WriteConfiguration("TargetFactories", "IMessageTargetFactory", typeof(TestTargetFactory));
			try
			{
				// ThrowingTarget fails when it is called itself (see SendMessageTests), so a
				// success here shows the object came from the factory named by FactoryId.
				IMessageResponses responses = TestCatalog.Send("Rules.Factory", "made",
					TestCatalog.Component("made", typeof(ThrowingTarget), "Location='local' CacheTarget='false' FactoryId='TestTargetFactory'"));

				Assert.Equal("made", responses.Successes.Find("made").ReturnParams.Find("Echo").Value);
			}
			finally
			{
				File.Delete(file);
			}
		}

		[Fact]
		public void XPathExpressionSelectsTargetsAndMustHaveTargetIsEnforced()
		{
			IMessageBoard board = MessageBoardFactory.CreateMessageBoardFromCatalogFile(TestCatalog.Write("Rules.XPath",
				TestCatalog.Component("books", typeof(ReturningTarget), "Location='local' CacheTarget='false' XPathExpression=\"//Item[@Kind='book']\""),
				TestCatalog.Component("food", typeof(ReturningTarget), "Location='local' CacheTarget='false' XPathExpression=\"//Item[@Kind='food']\"")));
			MessageTypeDescriptor mtd = new MessageTypeDescriptor("Rules.XPath");
			mtd.ExtendedXml = "<Item Kind='book'/>";

			// Only the books rule matches <Item Kind='book'/>, so exactly one target answers.
			IMessageResponses responses = new MessageResponseCollection(board.SendMessage(mtd.Xml, "x"));
			Assert.Equal(1, responses.Count);
			Assert.NotNull(responses.Find("books"));

			MessageTypeDescriptor unrouted = new MessageTypeDescriptor("Rules.None");
			// A message id with no targets gives an empty answer by default; once MustHaveTarget
			// is true, the same send throws MessageTargetInvokeException.
			Assert.Equal(0, new MessageResponseCollection(board.SendMessage(unrouted.Xml, "x")).Count);
			unrouted.MustHaveTarget = true;
			Assert.Throws<MessageTargetInvokeException>(delegate { board.SendMessage(unrouted.Xml, "x"); });
		}

		/// <summary>
		/// Returns the Instance return param, which the tests compare to tell which target object
		/// answered.
		/// </summary>
		private static string Instance(IMessageBoard board)
		{
			IMessageResponses responses = new MessageResponseCollection(board.SendMessage(new MessageTypeDescriptor("Rules.Cache").Xml, null));
			return responses.Successes.Find("cached").ReturnParams.Find("Instance").Value;
		}

		[Fact]
		public void CacheTargetReusesOneInstance()
		{
			IMessageBoard cached = MessageBoardFactory.CreateMessageBoardFromCatalogFile(TestCatalog.Write("Rules.Cache",
				TestCatalog.Component("cached", typeof(CachedTarget), "Location='local' CacheTarget='true'")));
			IMessageBoard uncached = MessageBoardFactory.CreateMessageBoardFromCatalogFile(TestCatalog.Write("Rules.Cache",
				TestCatalog.Component("cached", typeof(CachedTarget), null)));

			// Two sends on the caching board get the same instance; the second board's component
			// has no extra attributes, and its instances differ from send to send.
			Assert.Equal(Instance(cached), Instance(cached));
			Assert.NotEqual(Instance(uncached), Instance(uncached));
		}

		[Fact]
		public void DisposingBoardDisposesCachedTargets()
		{
			IMessageBoard board = MessageBoardFactory.CreateMessageBoardFromCatalogFile(TestCatalog.Write("Rules.Cache",
				TestCatalog.Component("cached", typeof(CachedTarget), "Location='local' CacheTarget='true'")));
			// Parsed as an int because CachedTarget.Disposed is checked against ints.
			int instance = Convert.ToInt32(Instance(board));

			((IDisposable) board).Dispose();

			// Disposing the board disposes the instance it had cached.
			Assert.True(CachedTarget.Disposed.Contains(instance));
		}
	}
}
