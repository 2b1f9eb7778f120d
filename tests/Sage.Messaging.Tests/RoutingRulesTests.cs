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
			string file = TestCatalog.WriteConfiguration("TargetFactories", "IMessageTargetFactory", typeof(TestTargetFactory));
			try
			{
				string catalog = TestCatalog.Write("Rules.Factory",
					TestCatalog.Component("made", typeof(ThrowingTarget), "Location='local' CacheTarget='false' FactoryId='TestTargetFactory'"));
				IMessageBoard board = MessageBoardFactory.CreateMessageBoardFromCatalogFile(catalog);

				IMessageResponses responses = new MessageResponseCollection(board.SendMessage(new MessageTypeDescriptor("Rules.Factory").Xml, "made"));

				Assert.Equal("made", responses.Successes.Find("made").ReturnParams.Find("Echo").Value);
			}
			finally
			{
				File.Delete(file);
			}
		}
	}
}
