/*
 * Tests how a message board gets its routing catalog: from the default mrc.xml beside the test
 * binaries, from a folder of catalog files, from messages built in code, and through the persist
 * object that saves, loads, creates and merges catalog files. Each test builds a board with
 * MessageBoardFactory, sends a MessageTypeDescriptor, and reads the answer through
 * MessageResponseCollection. Routing is checked by counting responses and by reading the Echo
 * return param, which the assertions expect to equal the argument that was sent. Files written by
 * a test are deleted by that test.
 */
using System;
using System.IO;
using Xunit;

namespace Sage.Messaging.Tests
{
	public class CatalogTests
	{
		[Fact]
		public void DefaultCatalogIsCreatedThenRoutes()
		{
			// The default catalog is mrc.xml in the application base directory. Deleting it first
			// makes Make start without a catalog; the test expects Make to create the file and to
			// route nothing.
			string mrc = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "mrc.xml");
			File.Delete(mrc);
			try
			{
				Assert.Equal(0, new MessageResponseCollection(MessageBoardFactory.Make().SendMessage(new MessageTypeDescriptor("Default.Route").Xml, null)).Count);
				Assert.True(File.Exists(mrc));

				// The file Make just created is overwritten with a catalog that routes
				// Default.Route to ReturningTarget. A new board must then be built to read it,
				// because the first board is not reused.
				File.WriteAllText(mrc, TestCatalog.Xml("Default.Route", TestCatalog.Component("returner", typeof(ReturningTarget), null)));
				IMessageBoard board = MessageBoardFactory.CreateMessageBoardFromDefaultCatalogFile();
				IMessageResponses responses = new MessageResponseCollection(board.SendMessage(new MessageTypeDescriptor("Default.Route").Xml, "default"));
				Assert.Equal("default", responses.Successes.Find("returner").ReturnParams.Find("Echo").Value);
			}
			finally
			{
				// Removes mrc.xml so other tests that use the default catalog start from the same
				// state.
				File.Delete(mrc);
			}
		}

		[Fact]
		public void CatalogFolderIsMergedAndMissingFolderIsRefused()
		{
			// A GUID-named folder keeps this test's catalog files apart from anything else in the
			// temp folder.
			string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
			Directory.CreateDirectory(folder);
			// a.xml and b.xml list the same message id with different targets, so one send
			// reaching both recorder and returner shows that the folder's files are merged.
			File.WriteAllText(Path.Combine(folder, "a.xml"), TestCatalog.Xml("Folder.Route", TestCatalog.Component("recorder", typeof(RecordingTarget), null)));
			File.WriteAllText(Path.Combine(folder, "b.xml"), TestCatalog.Xml("Folder.Route", TestCatalog.Component("returner", typeof(ReturningTarget), null)));
			// The id is written with XML entities here and sent in plain text below, so the
			// catalog must hold the decoded id for it to route.
			File.WriteAllText(Path.Combine(folder, "c.xml"), TestCatalog.Xml("O&apos;Brien &amp; Sons", TestCatalog.Component("quoted", typeof(ReturningTarget), null)));

			IMessageBoard board = MessageBoardFactory.CreateMessageBoardFromCatalogFolder(folder);
			IMessageResponses responses = new MessageResponseCollection(board.SendMessage(new MessageTypeDescriptor("Folder.Route").Xml, "folder"));
			IMessageResponses quoted = new MessageResponseCollection(board.SendMessage(new MessageTypeDescriptor("O'Brien & Sons").Xml, "quoted"));
			// The folder is deleted before the asserts; the board already built still routes, and
			// the last assert checks that loading a missing folder throws
			// RoutingCatalogParseException.
			Directory.Delete(folder, true);

			// The recorder answers no Echo param, so only its presence is checked.
			Assert.NotNull(responses.Find("recorder"));
			Assert.Equal("folder", responses.Successes.Find("returner").ReturnParams.Find("Echo").Value);
			Assert.Equal("quoted", quoted.Successes.Find("quoted").ReturnParams.Find("Echo").Value);
			Assert.NotNull(board.RoutingCatalog.RoutingCatalogMessages.Find("O'Brien & Sons"));
			Assert.Throws<RoutingCatalogParseException>(delegate { MessageBoardFactory.CreateMessageBoardFromCatalogFolder(folder); });
		}

		/// <summary>
		/// Builds a one-message in-memory catalog whose targets all name ReturningTarget in the
		/// test assembly, as managed and with return params. Each target id gives one target, so
		/// ("Persist.Route", "first", "second") gives two.
		/// </summary>
		private static IRoutingCatalogMessages BuildMessages(string messageId, params string[] targetIds)
		{
			IRoutingCatalogMessage message = new RoutingCatalogMessage();
			message.MessageId = messageId;
			foreach (string targetId in targetIds)
			{
				RoutingCatalogTarget target = new RoutingCatalogTarget();
				target.TargetId = targetId;
				target.ExecutionEnvironment = "managed";
				target.QualifiedTypeName = typeof(ReturningTarget).FullName;
				target.Assembly = "Sage.Messaging.Tests.dll";
				target.HasReturnParams = "true";
				message.RoutingCatalogTargets.Add(target);
			}
			IRoutingCatalogMessages messages = new RoutingCatalogMessages();
			messages.Add(message);
			return messages;
		}

		[Fact]
		public void CatalogBuiltInCodeRoutesAndIsSavedWithItsExtensions()
		{
			IRoutingCatalogMessages messages = BuildMessages("Code.Route", "coded");
			IRoutingCatalogTarget target = messages.Find("Code.Route").RoutingCatalogTargets.Find("coded");
			// The XPath rule, the extended attribute holding a quote, an ampersand and angle
			// brackets, and the inner XML all have to survive a save and a reload.
			target.XPathExpression = "//Item[@Kind='book']";
			IXmlExtender extender = (IXmlExtender) target;
			extender["Owner"] = "O'Brien & <Sons>";
			extender.InnerXml = "<Note>built in code</Note>";

			IMessageBoard board = MessageBoardFactory.CreateMessageBoardFromRoutingCatalogMessages(messages);
			MessageTypeDescriptor mtd = new MessageTypeDescriptor("Code.Route");
			// <Item Kind='book'/> satisfies //Item[@Kind='book'], so the rule selects the coded
			// target for this send.
			mtd.ExtendedXml = "<Item Kind='book'/>";
			IMessageResponses responses = new MessageResponseCollection(board.SendMessage(mtd.Xml, "code"));
			Assert.Equal("code", responses.Successes.Find("coded").ReturnParams.Find("Echo").Value);

			string file = Path.GetTempFileName();
			// SaveTo writes the in-memory catalog to a file; finding "Owner=" shows the extended
			// value was written as an attribute.
			board.RoutingCatalogPersist.SaveTo(file);
			Assert.Contains("Owner=", File.ReadAllText(file));
			IMessageBoard loaded = MessageBoardFactory.CreateMessageBoardFromCatalogFile(file);
			IXmlExtender saved = (IXmlExtender) loaded.RoutingCatalog.RoutingCatalogMessages.Find("Code.Route").RoutingCatalogTargets.Find("coded");
			// The reloaded value is the original plain text, so escaping on save and decoding on
			// load must match.
			Assert.Equal("O'Brien & <Sons>", saved["Owner"]);
			Assert.Equal("<Note>built in code</Note>", saved.InnerXml);
		}

		[Fact]
		public void PersistCreatesSavesLoadsAndMergeAddsOnlyMissing()
		{
			// A path that does not exist yet.
			string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString() + ".xml");
			IRoutingCatalogPersist persist = MessageBoardFactory.CreateMessageBoardFromRoutingCatalogMessages(BuildMessages("Persist.Route", "first")).RoutingCatalogPersist;
			persist.FileName = file;
			// Save writes to FileName. CreateFile writes a catalog with no messages, which loads
			// with a message count of 0.
			persist.Save();
			persist.CreateFile(file + ".empty");
			Assert.Equal(0, MessageBoardFactory.CreateMessageBoardFromCatalogFile(file + ".empty").RoutingCatalog.RoutingCatalogMessages.Count);

			// Loading a missing file creates it (asserted next) and gives an empty catalog;
			// LoadFrom then fills the board from the saved file.
			IMessageBoard board = MessageBoardFactory.CreateMessageBoardFromCatalogFile(file + ".missing");
			Assert.True(File.Exists(file + ".missing"));
			board.RoutingCatalogPersist.LoadFrom(file);
			// This catalog reference is kept across the merge and the later Load, and it is
			// expected to reflect both.
			IRoutingCatalog catalog = board.RoutingCatalog;
			Assert.NotNull(catalog.RoutingCatalogMessages.Find("Persist.Route"));
			string persistMtd = new MessageTypeDescriptor("Persist.Route").Xml;
			Assert.Equal(1, new MessageResponseCollection(board.SendMessage(persistMtd, null)).Count);

			// Incoming has Persist.Route with first and second, plus Persist.Other with no
			// targets. After the merge there are 2 messages and Persist.Route has 2 targets: first
			// already existed, so only second is added, and a send now reaches 2 targets.
			IRoutingCatalogMessages incoming = BuildMessages("Persist.Route", "first", "second");
			IRoutingCatalogMessage other = new RoutingCatalogMessage();
			other.MessageId = "Persist.Other";
			incoming.Add(other);
			catalog.MergeCatalog(MessageBoardFactory.CreateMessageBoardFromRoutingCatalogMessages(incoming).RoutingCatalog);
			Assert.Equal(2, catalog.RoutingCatalogMessages.Count);
			Assert.Equal(2, catalog.RoutingCatalogMessages.Find("Persist.Route").RoutingCatalogTargets.Count);
			Assert.Equal(2, new MessageResponseCollection(board.SendMessage(persistMtd, null)).Count);

			// Create empties the file named by FileName (file + ".missing") and Load rereads it,
			// so routing and the earlier catalog reference both show zero messages.
			board.RoutingCatalogPersist.Create();
			board.RoutingCatalogPersist.Load();
			Assert.Equal(0, new MessageResponseCollection(board.SendMessage(persistMtd, null)).Count);
			Assert.Equal(0, catalog.RoutingCatalogMessages.Count);
			foreach (string created in new string[] { file, file + ".empty", file + ".missing" })
			{
				File.Delete(created);
			}
		}
	}
}
