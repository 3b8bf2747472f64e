using System.Diagnostics;

namespace SharePodLib
{
	/// <summary>
	/// The rest of DebugLogger: its trace listener and the log it writes.
	/// </summary>
	public static partial class DebugLogger
	{
		private static TraceListener _traceListener;

		internal static void WriteTrace(string message)
		{
			if (isTraceEnabled)
			{
				_streamWriter.Write(message);
				_streamWriter.Flush();
			}
		}
	}
}
