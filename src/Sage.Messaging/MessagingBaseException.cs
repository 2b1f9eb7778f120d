/*
 * Writes its message to the Windows event log as an Error entry whenever the exception is built
 * with a message, and offers the same write through the static LogError. The static constructor
 * registers the event source once per process. Any failure during setup or during a write is
 * swallowed, so logging can never stop the exception from being thrown.
 */
using System.Diagnostics;
namespace Sage.Messaging 
{
	[System.Runtime.InteropServices.ComVisible(false)]
    public class MessagingBaseException : System.Exception
	{
		private static System.Diagnostics.EventLog _eventLog = null;

		static MessagingBaseException()
		{
			try 
			{
				if (!EventLog.SourceExists ("TSMessaging")) {
					EventLog.CreateEventSource ("TSMessaging", "Solvinor Software");
				}
				_eventLog = new EventLog("Solvinor Software");
				_eventLog.Source = "TSMessaging";
			}
			catch (System.Exception)
			{
			}
		}
	
		/// <summary>
		/// The parameterless constructor writes nothing to the log.
		/// </summary>
		public MessagingBaseException()
		{
		}
		
		public MessagingBaseException (string errMsg) : base (errMsg)
		{
			try 
			{
				_eventLog.WriteEntry (errMsg, EventLogEntryType.Error);
			}
			catch (System.Exception)
			{
			}
		}

		public MessagingBaseException (string errMsg, System.Exception inner) : base (errMsg, inner)
		{
			try 
			{
				_eventLog.WriteEntry (errMsg, EventLogEntryType.Error);
			}
			catch (System.Exception)
			{
			}
		}

		public static void LogError (string errMsg)
		{
			try 
			{
				_eventLog.WriteEntry (errMsg, EventLogEntryType.Error);
			}
			catch (System.Exception)
			{
			}
		}
	}
}
