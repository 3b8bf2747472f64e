using System;
using System.IO;
using System.Windows.Forms;

namespace SharePodLib
{
	/// <summary>
	/// Defines the class that is used to log for Debug or Trace
	/// </summary>
	public static partial class DebugLogger
	{
		#region - Member variables
		private static bool isTraceEnabled;
		private static StreamWriter _streamWriter;
		private static object _lockObj;
		#endregion
		
		/// <summary>
		/// The trace listener receives the same lock object that LogException holds while writing.
		/// </summary>
		static DebugLogger()
		{
			_lockObj = new object();
			_traceListener = new Logging.LogTraceListener(_lockObj);
			System.Diagnostics.Trace.Listeners.Add(_traceListener);
		}
		
		public static void LogException(Exception ex)
		{
			lock(_lockObj)
			{
				if(isTraceEnabled)
				{
					// Written only while tracing is enabled, and flushed at once so the entry does
					// not wait in the writer's buffer.
					_streamWriter.WriteLine("Exception thrown was: " + ex);
					_streamWriter.Flush();
				}
			}
		}
	}
}
