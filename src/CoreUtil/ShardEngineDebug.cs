/*
 * Sends debug and exception text to a named TraceModule, chosen through a scope stack kept for
 * each thread. Modules are registered once by name in a shared dictionary. A DebugLogScope pushes
 * the module for its name when it is built and pops it in Dispose, so a using block picks the
 * tracer for the code inside it. DebugLog and LogException write through the current tracer and
 * flush at once, or do nothing when no tracer is set.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace CoreUtil
{
    public class DebugLogScope : IDisposable
    {
        public DebugLogScope(string _scope)
        {
            scope = _scope;
            // A null or empty name pushes nothing, and Dispose skips the pop to match, so the
            // stack stays balanced.
            if (_scope != "" && _scope != null)
            {
                ShardEngineDebug.PushDebugScope(_scope);
            }
        }

        public void Dispose()
        {
            if (scope != "" && scope != null)
            {
                ShardEngineDebug.PopDebugScope();
            }
        }

        private string scope;
    }

	public static class ShardEngineDebug
    {
        public static void PushDebugScope(string scope)
        {
            if (tlsScope == null)
            {
                tlsScope = new Stack<TraceModule>();
            }
            TraceModule tracer;
            if (traceModules.TryGet(scope, out tracer) == false)
            {
                currentTracer = null;
            }
            else
            {
                currentTracer = tracer;
            }
            // An unregistered name still pushes a null entry, so the later pop stays paired and
            // logging is off inside that scope.
            tlsScope.Push(tracer);
        }

        public static void PopDebugScope()
        {
            if (tlsScope.Count > 0)
            {
                tlsScope.Pop();
            }
            // After the pop, the tracer goes back to the enclosing scope's tracer, or to none when
            // the stack is empty.
            if (tlsScope.Count > 0)
            {
                currentTracer = tlsScope.Peek();
            }
            else
            {
                currentTracer = null;
            }
        }

        public static string GetCurrentScope()
        {
            if (tlsScope == null)
            {
                tlsScope = new Stack<TraceModule>();
            }

            if (tlsScope.Count > 0)
            {
                TraceModule curScope = tlsScope.Peek();

                // Finds the name by scanning the registered modules for the top entry; with a null
                // entry the result can be null, and a module registered under several names gives
                // the first match.
                return traceModules.ToList().FirstOrDefault(item => item.Value == curScope).Key;
            }
            return "";
        }

        public static void AddTraceModule(string _moduleName, TraceModule _module)
        {
            traceModules.AddIfNotExist(_moduleName, _module);
        }

        public static void DebugLog(TraceEventType _level, string _message)
        {
            if (currentTracer != null)
            {
                currentTracer.TraceSource.TraceData(_level, 0, _message);
                currentTracer.TraceSource.Flush();
            }
        }

        public static void LogException(Exception ex)
        {
            if (currentTracer != null)
            {
                currentTracer.TraceSource.TraceData(TraceEventType.Error, 0, ex.ToString());
                currentTracer.TraceSource.Flush();
            }
        }

        static ThreadSafeDictionary<string, TraceModule> traceModules = new ThreadSafeDictionary<string, TraceModule>();
        [ThreadStatic]
        static Stack<TraceModule> tlsScope = null;
        [ThreadStatic]
        static TraceModule currentTracer = null;
    }
}
