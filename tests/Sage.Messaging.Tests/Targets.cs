using System;
using System.Collections;
using System.IO;
using System.Threading;
using Xunit;

// Tests share the machine's messaging configuration folder.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Sage.Messaging.Tests
{
	/// <summary>Records each message it receives.</summary>
	public class RecordingTarget : IMessageTarget
	{
		/// <summary>
		/// Static and synchronized so every instance, on any thread, adds to one list; entries from
		/// earlier tests stay until a test clears them.
		/// </summary>
		public static ArrayList Received = ArrayList.Synchronized(new ArrayList());

		void IMessageTarget.ReceiveMessage(string xmlTypeDescriptor, object arg)
		{
			Received.Add(arg);
		}
	}

	/// <summary>Answers the argument as a ReturnParam; remote tests publish it over TCP.</summary>
	public class ReturningTarget : MarshalByRefObject, IMessageTargetWithReturn
	{
		string IMessageTargetWithReturn.ReceiveMessage(string xmlTypeDescriptor, object arg)
		{
			SuccessResponse response = new SuccessResponse();
			// Convert.ToString turns a null argument into an empty Echo value.
			response.ReturnParams.Add(new ReturnParam("Echo", Convert.ToString(arg), "System.String"));
			return response.Xml;
		}
	}

	/// <summary>Takes both interfaces; its answering one fails with a cast error of its own.</summary>
	public class CastFailingTarget : MarshalByRefObject, IMessageTarget, IMessageTargetWithReturn
	{
		void IMessageTarget.ReceiveMessage(string xmlTypeDescriptor, object arg)
		{
		}

		/// <summary>
		/// The cast error is raised inside the handler, not by casting the target to either
		/// interface it implements.
		/// </summary>
		string IMessageTargetWithReturn.ReceiveMessage(string xmlTypeDescriptor, object arg)
		{
			throw new InvalidCastException("handler cast failed");
		}
	}

	public class ThrowingTarget : IMessageTarget
	{
		void IMessageTarget.ReceiveMessage(string xmlTypeDescriptor, object arg)
		{
			throw new InvalidOperationException("target refused " + arg);
		}
	}

	/// <summary>Answers the number of its instance and records its disposal.</summary>
	public class CachedTarget : IMessageTargetWithReturn, IDisposable
	{
		public static int Created;
		public static ArrayList Disposed = ArrayList.Synchronized(new ArrayList());
		/// <summary>
		/// Interlocked numbering gives each instance a distinct number even under concurrent
		/// creation, starting at 1. Created is never reset here, so tests should compare numbers
		/// relative to each other.
		/// </summary>
		private int _number = Interlocked.Increment(ref Created);

		string IMessageTargetWithReturn.ReceiveMessage(string xmlTypeDescriptor, object arg)
		{
			SuccessResponse response = new SuccessResponse();
			response.ReturnParams.Add(new ReturnParam("Instance", _number.ToString(), "System.Int32"));
			return response.Xml;
		}

		void IDisposable.Dispose()
		{
			Disposed.Add(_number);
		}
	}

	/// <summary>Answers a whole MessageResponses collection.</summary>
	public class CollectionTarget : IMessageTargetWithReturn
	{
		string IMessageTargetWithReturn.ReceiveMessage(string xmlTypeDescriptor, object arg)
		{
			// One succeeded and one failed entry, so both outcomes of a nested collection are
			// exercised.
			return "<MessageResponses><MessageResponse TargetId='inner1' Status='succeeded'/>" +
				"<MessageResponse TargetId='inner2' Status='failed'><Error Code='7' Message='inner failed'/></MessageResponse></MessageResponses>";
		}
	}

	/// <summary>Creates a ReturningTarget whatever type the catalog names.</summary>
	public class TestTargetFactory : IMessageTargetFactory
	{
		object IMessageTargetFactory.Create(IRoutingCatalogTarget catTarget, string msgTypeDescriptor, object arg)
		{
			return new ReturningTarget();
		}
	}

	public class TestProxy : ISupportMessageBoardProxy
	{
	}

	/// <summary>Writes routing catalogs of the test targets.</summary>
	public class TestCatalog
	{
		/// <summary>attributes: Location and CacheTarget with any others; null for a local target that is not cached.</summary>
		public static string Component(string targetId, Type targetType, string attributes)
		{
			// HasReturnParams follows the type: Component("a", typeof(RecordingTarget), null)
			// gives HasReturnParams='false' Location='local' CacheTarget='false'.
			return String.Format("<TargetComponent TargetId='{0}' ExecutionEnvironment='managed' QualifiedTypeName='{1}' Assembly='{2}.dll' HasReturnParams='{3}' {4}/>",
				targetId, targetType.FullName, targetType.Assembly.GetName().Name, typeof(IMessageTargetWithReturn).IsAssignableFrom(targetType) ? "true" : "false",
				attributes == null ? "Location='local' CacheTarget='false'" : attributes);
		}

		public static string Xml(string messageId, params string[] components)
		{
			return String.Format("<MessageTargets><MessageTarget MessageId='{0}'><TargetComponents>{1}</TargetComponents></MessageTarget></MessageTargets>",
				messageId, String.Join("", components));
		}

		public static string Write(string messageId, params string[] components)
		{
			// GetTempFileName already creates the empty file; nothing here deletes it afterwards.
			string path = Path.GetTempFileName();
			File.WriteAllText(path, Xml(messageId, components));
			return path;
		}

		/// <summary>Sends the message through a board made from a catalog file of the components.</summary>
		public static IMessageResponses Send(string messageId, object arg, params string[] components)
		{
			IMessageBoard board = MessageBoardFactory.CreateMessageBoardFromCatalogFile(Write(messageId, components));
			return new MessageResponseCollection(board.SendMessage(new MessageTypeDescriptor(messageId).Xml, arg));
		}

		/// <summary>Lists a test type in a configuration folder of the messaging version folder.</summary>
		public static string WriteConfiguration(string folder, string interfaceName, Type type)
		{
			// This folder is machine-wide, which is why test parallelization is disabled for the
			// assembly.
			string path = Path.Combine(Path.Combine(MessagingConfigLocator.VersionFolderPath, folder), "SageMessagingTests.xml");
			File.WriteAllText(path, String.Format("<TypeFactories><Implements interface='{0}'><TypeInstance TypeLookup='{1}' Type='{2}' Assembly='Sage.Messaging.Tests.dll'/></Implements></TypeFactories>",
				interfaceName, type.Name, type.FullName));
			return path;
		}
	}
}
