/*
 * Creates a named TraceSource whose switch lets every level through and attaches outputs with
 * chainable methods: a file listener with UTC-stamped lines and a Unity console listener. Each
 * listener gets its own EventTypeFilter, so those filter levels, not the switch, decide what each
 * output receives.
 */
using UnityEngine;
using System;
using System.Diagnostics;

namespace CoreUtil
{
    public class TraceModule
    {
        private TraceSource traceSource;
        public TraceSource TraceSource
        {
            get 
            {
                return traceSource;
            }
        }

        public TraceModule( string _moduleName )
        {
            traceSource = new TraceSource( _moduleName );
            traceSource.Switch = new SourceSwitch( "enabled" );
            traceSource.Switch.Level = SourceLevels.All;
        }

        public TraceModule AddDebugLogFileListener( string _fileName, SourceLevels _level )
        {
            var listener = traceSource.Listeners;
            TextWriterTraceListener textWriterTraceListener = new TextWriterTimeStampTraceListener( _fileName );
            textWriterTraceListener.Filter = new EventTypeFilter( _level );

            listener.Add( textWriterTraceListener );

            // Returning this lets calls chain, as in new
            // TraceModule(name).AddDebugConsoleListener(level).
            return this;
        }

        public TraceModule AddDebugConsoleListener( SourceLevels _level )
        {
            var listener = traceSource.Listeners;
            UnityConsoleTraceListener unityConsoleTraceListener = new UnityConsoleTraceListener();
            unityConsoleTraceListener.Filter = new EventTypeFilter( _level );

            listener.Add( unityConsoleTraceListener );

            return this;
        }
    }

    public class UnityConsoleTraceListener : ConsoleTraceListener
    {
        public override void Write( string message )
        {
            UnityEngine.Debug.Log( message );
        }

        /// <summary>
        /// Console lines carry local time in MM/dd HH:mm:ss form, unlike the file listener's UTC
        /// round-trip stamp; Write passes text on unstamped.
        /// </summary>
        public override void WriteLine( string message )
        {
            UnityEngine.Debug.Log( String.Format( "{0}: {1}", DateTime.Now.ToString( "MM/dd HH:mm:ss" ), message ) );
        }
    }
}
