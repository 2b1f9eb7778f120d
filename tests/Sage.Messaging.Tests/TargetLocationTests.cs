/*
 * Tests targets reached over .NET remoting, and targets whose location changes how they are
 * handled. A TCP server channel on a free loopback port serves two marshalled objects. The board's
 * RemoteServerInfo.ServerName rewrites the host in remote URIs, and an unmanaged target that
 * cannot be created answers a failure.
 */
using System;
using System.Collections;
using System.Net;
using System.Net.Sockets;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Tcp;
using Xunit;

namespace Sage.Messaging.Tests
{
	public class TargetLocationTests
	{
		private static int FreePort()
		{
			// Binding to port 0 lets the operating system pick a free port. The listener is
			// stopped so the channel can bind that port, though another process could take it in
			// between.
			TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			int port = ((IPEndPoint) listener.LocalEndpoint).Port;
			listener.Stop();
			return port;
		}

		[Fact]
		public void RemoteTargetIsReachedOverTcp()
		{
			int port = FreePort();
			Hashtable properties = new Hashtable();
			// A registered channel needs a name unique in the app domain, and bindTo limits it to
			// loopback.
			properties["name"] = "SageMessagingTestServer";
			properties["port"] = port;
			properties["bindTo"] = "127.0.0.1";
			TcpServerChannel channel = new TcpServerChannel(properties, null);
			ChannelServices.RegisterChannel(channel, false);
			ReturningTarget served = new ReturningTarget();
			// Marshal publishes the object under this URI path, which matches the URIs in the
			// catalog entries below.
			RemotingServices.Marshal(served, "RemoteTarget");
			CastFailingTarget failing = new CastFailingTarget();
			RemotingServices.Marshal(failing, "CastFailingTarget");
			try
			{
				IMessageResponses responses = TestCatalog.Send("Remote.Route", "over tcp",
					TestCatalog.Component("remote", typeof(ReturningTarget),
						String.Format("Location='remote' URI='tcp://127.0.0.1:{0}/RemoteTarget' CacheTarget='false'", port)),
					TestCatalog.Component("failing", typeof(CastFailingTarget),
						String.Format("Location='remote' URI='tcp://127.0.0.1:{0}/CastFailingTarget' CacheTarget='false'", port)));

				Assert.Equal("over tcp", responses.Successes.Find("remote").ReturnParams.Find("Echo").Value);
				// The cast-failing object is reached, but its answer is a failure with the message
				// "handler cast failed".
				Assert.Equal("handler cast failed", responses.Errors.Find("failing").Message);
			}
			finally
			{
				// Disconnecting the objects and unregistering the channel frees the port and the
				// channel name for a later run.
				RemotingServices.Disconnect(served);
				RemotingServices.Disconnect(failing);
				ChannelServices.UnregisterChannel(channel);
			}
		}

		[Fact]
		public void ServerNameRewritesRemoteManagedUris()
		{
			IMessageBoard board = MessageBoardFactory.CreateMessageBoardFromCatalogFile(TestCatalog.Write("Remote.Rename",
				TestCatalog.Component("tcp", typeof(ReturningTarget), "Location='remote' URI='tcp://oldhost:9000/Target' CacheTarget='false'"),
				TestCatalog.Component("pipe", typeof(ReturningTarget), "Location='remote' URI='pipe://oldhost/Domain/Target' CacheTarget='false'"),
				TestCatalog.Component("local", typeof(ReturningTarget), "Location='local' URI='tcp://oldhost:9000/Target' CacheTarget='false'")));

			// The tcp URI keeps its port and the pipe URI keeps its path while the host changes;
			// the local target's URI stays as it was even though it is a tcp URI.
			board.RemoteServerInfo.ServerName = "newhost";

			IRoutingCatalogTargets targets = board.RoutingCatalog.RoutingCatalogMessages.Find("Remote.Rename").RoutingCatalogTargets;
			Assert.Equal("tcp://newhost:9000/Target", targets.Find("tcp").URI);
			Assert.Equal("pipe://newhost/Domain/Target", targets.Find("pipe").URI);
			Assert.Equal("tcp://oldhost:9000/Target", targets.Find("local").URI);
		}

		[Fact]
		public void UnmanagedTargetWithoutComAnswersFailureNamingProgId()
		{
			// A missing unmanaged type is expected to give a failure response naming Legacy.Target
			// rather than an exception.
			IMessageResponses responses = TestCatalog.Send("Unmanaged.Route", "x",
				"<TargetComponent TargetId='legacy' ExecutionEnvironment='unmanaged' QualifiedTypeName='Legacy.Target' Assembly='none' " +
				"Location='local' HasReturnParams='false' CacheTarget='false'/>");

			Assert.Contains("Legacy.Target", responses.Errors.Find("legacy").Message);
		}
	}
}
