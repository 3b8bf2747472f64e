using SharePodLib;

namespace Logging
{
	/// <summary>
	/// The rest of LogTraceListener, the debug trace listener DebugLogger registers: trace output
	/// goes to DebugLogger's log while it holds the lock object it was given.
	/// </summary>
	partial class LogTraceListener
	{
		private object _source;

		public override void Write(string message)
		{
			lock (_source ?? this)
			{
				DebugLogger.WriteTrace(message);
			}
		}

		public override void WriteLine(string message)
		{
			Write(message + System.Environment.NewLine);
		}
	}
}
