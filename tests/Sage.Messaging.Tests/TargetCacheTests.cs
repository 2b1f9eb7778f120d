/*
 * Tests the board's TargetCache and MessageTargetDispatcher, which add targets without a catalog.
 * Running targets answer one message id, universal targets answer every id, and the dispatcher
 * registers a named method of an object as a target. Each test starts from an empty catalog, so
 * every counted response comes from these registrations. Also checks the name rules of
 * MessageTargetDispatcherCollection.
 */
using System;
using System.Collections;
using Xunit;

namespace Sage.Messaging.Tests
{
	public class TargetCacheTests
	{
		private ArrayList _notes = new ArrayList();

		/// <summary>
		/// Sends messageId with the id itself as the argument and returns how many targets
		/// answered.
		/// </summary>
		private static int Count(IMessageBoard board, string messageId)
		{
			return new MessageResponseCollection(board.SendMessage(new MessageTypeDescriptor(messageId).Xml, messageId)).Count;
		}

		[Fact]
		public void RunningAndUniversalTargetsAreAddedAndRemoved()
		{
			IMessageBoard board = MessageBoardFactory.CreateMessageBoardFromRoutingCatalogMessages(new RoutingCatalogMessages());
			ReturningTarget running = new ReturningTarget();
			ReturningTarget universal = new ReturningTarget();

			board.TargetCache.AddRunningTarget("Cache.One", running);
			Assert.Equal(1, Count(board, "Cache.One"));
			Assert.Equal(0, Count(board, "Cache.Two"));

			board.TargetCache.AddUniversalTarget(universal);
			// The universal target joins the running one on Cache.One (2) and answers Cache.Two
			// alone (1).
			Assert.Equal(2, Count(board, "Cache.One"));
			Assert.Equal(1, Count(board, "Cache.Two"));

			// Removing the running target leaves only the universal one. RemoveRunningTargets then
			// drops every running target for the id, and RemoveUniversalTarget drops the universal
			// one, leaving zero.
			board.TargetCache.RemoveRunningTarget("Cache.One", running);
			Assert.Equal(1, Count(board, "Cache.One"));
			board.TargetCache.AddRunningTarget("Cache.One", running);
			board.TargetCache.RemoveRunningTargets("Cache.One");
			board.TargetCache.RemoveUniversalTarget(universal);
			Assert.Equal(0, Count(board, "Cache.One"));

			board.TargetCache.AddUniversalTarget(universal);
			board.TargetCache.RemoveUniversalTargets();
			Assert.Equal(0, Count(board, "Cache.Two"));

			// A running target must be a message target type; a plain object fails with
			// InvalidCastException.
			Assert.Throws<InvalidCastException>(delegate { board.TargetCache.AddRunningTarget("Cache.One", new object()); });
		}

		/// <summary>
		/// Has the IMessageTargetWithReturn signature and answers an error response XML, so the
		/// test reads "answered a" from the Errors list.
		/// </summary>
		public string Answer(string xmlTypeDescriptor, object arg)
		{
			return new ErrorResponse(new Exception("answered " + arg)).Xml;
		}

		/// <summary>
		/// Has the no-return signature and records arg so the test can see the call.
		/// </summary>
		public void Note(string xmlTypeDescriptor, object arg)
		{
			_notes.Add(arg);
		}

		[Fact]
		public void DispatcherRegistersMethodsAsTargets()
		{
			IMessageBoard board = MessageBoardFactory.CreateMessageBoardFromRoutingCatalogMessages(new RoutingCatalogMessages());
			MessageTargetDispatcher dispatcher = new MessageTargetDispatcher(board);
			dispatcher.RegisterMessageTargetWithReturnDelegate("Dispatch.Answer", this, "Answer");
			dispatcher.RegisterMessageTargetDelegate("Dispatch.Note", this, "Note");
			// A method name that does not exist on the object throws ArgumentException and leaves
			// nothing registered for that id.
			Assert.Throws<ArgumentException>(delegate { dispatcher.RegisterMessageTargetDelegate("Dispatch.Missing", this, "Missing"); });
			Assert.Equal(0, Count(board, "Dispatch.Missing"));

			IMessageResponses answered = new MessageResponseCollection(board.SendMessage(new MessageTypeDescriptor("Dispatch.Answer").Xml, "a"));
			Assert.Equal("answered a", answered.Errors.Item(0).Message);
			// Note answers a count of 1 even though it returns nothing, and _notes holds the
			// message id that Count sent as the argument.
			Assert.Equal(1, Count(board, "Dispatch.Note"));
			Assert.Equal(new object[] { "Dispatch.Note" }, _notes.ToArray());

			dispatcher.UnRegisterMessageTargetWithReturnDelegate("Dispatch.Answer", this, "Answer");
			dispatcher.UnRegisterMessageTargetDelegate("Dispatch.Note", this, "Note");
			Assert.Equal(0, Count(board, "Dispatch.Answer"));
			Assert.Equal(0, Count(board, "Dispatch.Note"));
		}

		[Fact]
		public void DispatcherCollectionRefusesDuplicateAndUnknownNames()
		{
			MessageTargetDispatcherCollection dispatchers = new MessageTargetDispatcherCollection();
			dispatchers.Add("main", new MessageTargetDispatcher(MessageBoardFactory.CreateMessageBoardFromRoutingCatalogMessages(new RoutingCatalogMessages())));

			// A duplicate name throws InvalidOperationException even with a null dispatcher, and
			// removing an unknown name throws IndexOutOfRangeException.
			Assert.Throws<InvalidOperationException>(delegate { dispatchers.Add("main", null); });
			Assert.Throws<IndexOutOfRangeException>(delegate { dispatchers.Remove("other"); });
			dispatchers.Remove("main");
			Assert.Equal(0, dispatchers.Count);
		}
	}
}
