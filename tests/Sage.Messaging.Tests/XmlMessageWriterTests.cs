/*
 * Drives the XML writer target through catalog-built boards: listing it twice must leave two saved
 * files in the application folder holding the descriptor and argument, while an escaping message
 * id, an unserializable argument and an unsuitable storage writer must each fail.
 */
using System;
using System.IO;
using Xunit;

namespace Sage.Messaging.Tests
{
	public class XmlMessageWriterTests
	{
		private static readonly string Writer = TestCatalog.Component("writer", typeof(XmlMessageWriterTarget), null);

		[Fact]
		public void WriterTargetSavesDescriptorAndArgument()
		{
			// The second component is the same entry with only its TargetId changed, so each copy
			// writes its own file.
			IMessageResponses responses = TestCatalog.Send("Writer.Save", "<Order Id='5'/>", Writer, Writer.Replace("'writer'", "'second'"));

			Assert.Equal(0, responses.ErrorCount);
			string[] files = Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory, "Writer.Save_*.xml");
			Assert.Equal(2, files.Length);
			string written = File.ReadAllText(files[0]);
			File.Delete(files[0]);
			File.Delete(files[1]);
			Assert.Contains("<MessageTypeDescriptor MessageId='Writer.Save'", written);
			Assert.Contains("<Argument SourceType=\"string\"><Order Id='5'/></Argument>", written);
		}

		[Fact]
		public void EscapingIdUnserializableArgumentAndWrongStorageGiveErrors()
		{
			Assert.Contains("within the application directory", TestCatalog.Send("../Writer.Escape", "x", Writer).Errors.Find("writer").Message);

			Assert.Contains("Cannot Serialize", TestCatalog.Send("Writer.Unserializable", this, Writer).Errors.Find("writer").Message);
			// Opening each leftover file with FileShare.None throws if the failed save still holds
			// it open.
			foreach (string file in Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory, "Writer.Unserializable_*.xml"))
			{
				File.Open(file, FileMode.Open, FileAccess.ReadWrite, FileShare.None).Close();
				File.Delete(file);
			}

			Assert.Throws<MessagingBaseException>(delegate { new XmlMessageWriter().SaveToStorage(new StringWriter(), "<MessageTypeDescriptor MessageId='A'/>", "x"); });
		}
	}
}
