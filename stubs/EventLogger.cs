// Stand-in for the maker's framework: Sage.Diagnostics.EventLogger, which writes
// a message to the system event log.
using System;
using System.Diagnostics;

namespace Sage.Diagnostics
{
	public enum MessageType
	{
		Error
	}

	public class EventLogger
	{
		public static void WriteMessage(string source, string message, MessageType type)
		{
			try
			{
				EventLog.WriteEntry(source, message, EventLogEntryType.Error);
			}
			catch (Exception)
			{
			}
		}
	}
}
