/*
 * Appends trace output to a file, prefixing each WriteLine with the current UTC time in round-trip
 * "o" format; Write calls are not stamped.
 */
using System;
using System.Diagnostics;

namespace CoreUtil
{
    public class TextWriterTimeStampTraceListener : TextWriterTraceListener
    {
        public TextWriterTimeStampTraceListener( string _filename ) : base( _filename )
        {
        }

        public override void WriteLine( string message )
        {
            string stamped = String.Format( "{0} {1}", DateTime.UtcNow.ToString( "o" ) , message );
            base.WriteLine( stamped );
        }
    }
}
