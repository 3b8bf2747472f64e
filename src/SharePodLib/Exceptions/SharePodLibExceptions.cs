/*
 * Defines the library's base exception, which tags each error with a category string that defaults
 * to "General" and can be overwritten through a write-only property. Also defines a compatibility
 * exception that sets the category to "Compatibility" and keeps the reported compatibility value.
 */
using System;
using SharePodLib.Parsers;

namespace SharePodLib.Exceptions
{
    public class BaseSharePodLibException : System.Exception
    {
        public BaseSharePodLibException(string message) : base(message)
        {
            category = "General";
        }

        public BaseSharePodLibException(string message, System.Exception innerException)
            : base(message, innerException)
        {
            category = "General";
        }

        private string category;
        public string Category
        {
            set
            {
                this.category = value;
            }
        }
    }

    public class UnsupportedITunesVersionException : BaseSharePodLibException
    {
        private CompatibilityType iTunesCompatibility;

        public UnsupportedITunesVersionException(string message, CompatibilityType compatibility)
            : base(message)
        {
            // Runs after the base constructor has stored "General", so this category replaces it.
            this.Category = "Compatibility";
            this.iTunesCompatibility = compatibility;
        }
    }
}
