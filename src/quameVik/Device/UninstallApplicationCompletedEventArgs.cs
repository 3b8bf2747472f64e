/*
 * Event data that carries one identifier string, which is set through the constructor.
 */
using System;

namespace quameVik.Device
{
    public class UninstallApplicationCompletedEventArgs : EventArgs
    {
         private string _identifier;

        public UninstallApplicationCompletedEventArgs(string identifier)
        {
            // Initialised to empty first, but the constructor argument then replaces it, so a null
            // argument is still stored.
            _identifier = string.Empty;
            this.Identifier = identifier;
        }

        public string Identifier
        {
            set { _identifier = value; }
        }
    }
}
