/*
 * Keeps the given object as this trace listener's source.
 */
using System.Diagnostics;

namespace Logging
{
    partial class LogTraceListener : TraceListener
    {
        public LogTraceListener(object o)
        {
            this._source = o;
        }
    }
}
