using System;

namespace Support.API
{
	/// <summary>
	/// Журнал, который ничего не записывает.
	/// </summary>
	public sealed class DummyLogger : ILogger
	{
		public void Trace (String format, params Object[] args) { }

		public void TraceException (String message, Exception exception) { }

		public void Close () { }
	}
}
