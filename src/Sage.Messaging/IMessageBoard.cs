/*
 * Declares the contract of a message board and of the factories that build one. A board exposes
 * its routing catalog, a persistence helper, server info and a target cache. SendMessage returns
 * its response string directly, while PostMessage hands its result to an IPostMessageReturn.
 * Factories build a board from a default catalog file, a named file, a catalog folder or catalog
 * message entries.
 */
using System;

namespace Sage.Messaging
{
	/// <summary>
	/// Sends and posts xml messages to the targets its routing catalog lists.
	/// </summary>
	public interface IMessageBoard
	{
		IRoutingCatalog RoutingCatalog
		{
			get;
			set;
		}

		IRoutingCatalogPersist RoutingCatalogPersist
		{
			get;
		}

		IRemoteServerInfo RemoteServerInfo
		{
			get;
		}

		ITargetCache TargetCache
		{
			get;
		}

		string SendMessage(string xmlMsgTypeDescriptor, object argForTarget);

		void PostMessage(string xmlMsgTypeDescriptor, object argForTarget, IPostMessageReturn postMsgReturn);
	}

	public interface IMessageBoardIdentifier
	{
		string Id
		{
			get;
		}
	}

	public interface IRemoteObject
	{
		MarshalByRefObject MarshalByRefObject
		{
			get;
		}
	}

	public interface IMessageBoardFactory
	{
		IMessageBoard CreateMessageBoardFromDefaultCatalogFile();

		IMessageBoard CreateMessageBoardFromCatalogFile(string routingCatalogFileName);

		IMessageBoard CreateMessageBoardFromRoutingCatalogMessages(IRoutingCatalogMessages routingCatalogMsgs);
	}

	public interface IMessageBoardFactory2
	{
		IMessageBoard Make();

		IMessageBoard CreateMessageBoardFromCatalogFolder(string pathToCatalogFolder);
	}

	/// <summary>
	/// Receives the responses of a posted message.
	/// </summary>
	public interface IPostMessageReturn
	{
		string MessageResponse
		{
			// Set-only, so the board pushes the response in and nothing can read it back through
			// this interface.
			set;
		}
	}
}
