using System;
using System.IO;
using Xunit;

namespace Sage.Messaging.Tests
{
	public class XmlMessageWriterTests
	{
		private static IMessageResponses Send(string messageId, object arg)
		{
			string catalog = TestCatalog.Write(messageId, TestCatalog.Component("writer", typeof(XmlMessageWriterTarget), null));
			IMessageBoard board = MessageBoardFactory.CreateMessageBoardFromCatalogFile(catalog);
			return new MessageResponseCollection(board.SendMessage(new MessageTypeDescriptor(messageId).Xml, arg));
		}

		[Fact]
		public void WriterTargetSavesDescriptorAndArgument()
		{
			IMessageResponses responses = Send("Writer.Save", "<Order Id='5'/>");

			Assert.Equal(0, responses.ErrorCount);
			string[] files = Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory, "Writer.Save_*.xml");
			Assert.Single(files);
			string written = File.ReadAllText(files[0]);
			File.Delete(files[0]);
			Assert.Contains("<MessageTypeDescriptor MessageId='Writer.Save'", written);
			Assert.Contains("<Argument SourceType=\"string\"><Order Id='5'/></Argument>", written);
		}

		[Fact]
		public void EscapingIdUnserializableArgumentAndWrongStorageGiveErrors()
		{
			Assert.Contains("within the application directory", Send("../Writer.Escape", "x").Errors.Find("writer").Message);

			Assert.Contains("Cannot Serialize", Send("Writer.Unserializable", this).Errors.Find("writer").Message);
			foreach (string file in Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory, "Writer.Unserializable_*.xml"))
			{
				File.Delete(file);
			}

			Assert.Throws<MessagingBaseException>(delegate { new XmlMessageWriter().SaveToStorage(new StringWriter(), "<MessageTypeDescriptor MessageId='A'/>", "x"); });
		}
	}
}
