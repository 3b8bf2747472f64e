/*
 * Trace listener that keeps the object passed to its constructor in EventProc.
 */
using System.Diagnostics;

namespace Tracing
{
	internal partial class TraceSink : TraceListener
	{
		public TraceSink(object verarbeitungsklasse)
		{
			EventProc = verarbeitungsklasse;
		}

	}
}
