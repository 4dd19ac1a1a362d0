/*
 * Logging contract: formatted trace messages, exception traces, and closing the log.
 */
using System;

namespace Support.API
{
	public interface ILogger
	{
		void Trace (String format, params Object[] args);
		void TraceException (String message, Exception exception);
		void Close ();
	}
}
