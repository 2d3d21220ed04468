/*
 * Holds one log event's code, type, text and exception, stamped with its UTC creation time.
 */
using System;
using System.Net.NetworkInformation;

namespace item.Logger
{
	public class LogMessageEventArgs
	{
		public int ErrorCode { get; set; }
		public LogType EventType { get; set; }
		public string Message { get; set; }
		public Exception Exception { get; set; }
		public DateTime Timestamp { get; set; } = DateTime.UtcNow;
	}
}
