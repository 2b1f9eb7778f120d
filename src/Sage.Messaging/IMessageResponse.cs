/*
 * Declares the response model: each target's answer is either an error response with code, message
 * and nested errors, or a success response with named, typed return params, and IsError tells them
 * apart. IMessageResponses gathers the answers of all targets, with counts, lookup by target id,
 * error and success views, and an Xml form that can be read or assigned. IReturnParams lists the
 * values of one success with lookup by name. Every collection enumerates through the non-generic
 * IEnumerator, so callers cast each item.
 */
using System.Collections;

namespace Sage.Messaging
{
	/// <summary>
	/// The answer of one message target.
	/// </summary>
	public interface IMessageResponse
	{
		string TargetId
		{
			get;
			set;
		}

		string Xml
		{
			get;
			set;
		}

		bool IsError
		{
			get;
		}
	}

	public interface IErrorResponse : IMessageResponse
	{
		int Code
		{
			get;
			set;
		}

		string Message
		{
			get;
			set;
		}

		IErrorResponses Errors
		{
			get;
		}
	}

	public interface ISuccessResponse : IMessageResponse
	{
		IReturnParams ReturnParams
		{
			get;
			set;
		}
	}

	/// <summary>
	/// The answers of all the targets of a message.
	/// </summary>
	public interface IMessageResponses
	{
		IEnumerator GetEnumerator();

		IMessageResponse Item(int index);

		IMessageResponse Find(string targetId);

		int Count
		{
			get;
		}

		int ErrorCount
		{
			get;
		}

		int SuccessCount
		{
			get;
		}

		IErrorResponses Errors
		{
			get;
		}

		ISuccessResponses Successes
		{
			get;
		}

		void ThrowExceptionIfErrorExists();

		string Xml
		{
			get;
			set;
		}

		void Clear();
	}

	public interface IMessageResponses2
	{
		/// <summary>
		/// Merge sits in its own interface, so an IMessageResponses object need not support it and
		/// callers must check for it first.
		/// </summary>
		void Merge(IMessageResponses responses);
	}

	public interface IErrorResponses
	{
		IEnumerator GetEnumerator();

		IErrorResponse Item(int index);

		IErrorResponse Find(string targetId);

		int Count
		{
			get;
		}

		string FormattedErrorString
		{
			get;
		}

		string Xml
		{
			get;
		}
	}

	/// <summary>
	/// Unlike IErrorResponses this has no Count or Xml; the success count comes from
	/// IMessageResponses.SuccessCount.
	/// </summary>
	public interface ISuccessResponses
	{
		IEnumerator GetEnumerator();

		ISuccessResponse Item(int index);

		ISuccessResponse Find(string targetId);
	}

	/// <summary>
	/// A named, typed value that a target answers.
	/// </summary>
	public interface IReturnParam
	{
		string Name
		{
			get;
			set;
		}

		string Value
		{
			get;
			set;
		}

		/// <summary>
		/// Type is a plain string, such as "System.String" in the example, not a runtime type.
		/// </summary>
		string Type
		{
			get;
			set;
		}

		string Xml
		{
			get;
			set;
		}
	}

	public interface IReturnParams
	{
		IEnumerator GetEnumerator();

		IReturnParam Item(int index);

		IReturnParam Find(string name);

		void Add(IReturnParam retParam);

		int Count
		{
			get;
		}

		string Xml
		{
			get;
			set;
		}
	}
}
