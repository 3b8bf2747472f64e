/*
 * Declares the program's exception family: ShardsException derives from Exception, and each more
 * specific type derives from it and passes only a message to the base. Catching ShardsException
 * handles every type declared here at once.
 */
using System;

namespace CoreUtil
{
    /// <summary>
    /// Base of the family; it adds no state beyond the message, so only the concrete type tells one
    /// case from another.
    /// </summary>
    public class ShardsException : Exception
    {
        public ShardsException(string _message)
            : base(_message)
        {
        }
    }

    public class TemplateParseException : ShardsException
    {
        public TemplateParseException(string _message)
            : base(_message)
        {
        }
    }

    public class InvalidSharedStateEntryType : ShardsException
    {
        public InvalidSharedStateEntryType(string _message)
            : base(_message)
        {
        }
    }

    public class ScriptMessageConversionException : ShardsException
    {
        public ScriptMessageConversionException(string _message)
            : base(_message)
        {
        }
    }

    public class InvalidContentTypeException : ShardsException
    {
        public InvalidContentTypeException(string _message)
            : base(_message)
        {
        }
    }

    public class MultipleResponseHandlersException : ShardsException
    {
        public MultipleResponseHandlersException(string _message)
            : base(_message)
        {
        }
    }

    public class InvalidSessionIdException : ShardsException
    {
        public InvalidSessionIdException(string _message)
            : base(_message)
        {
        }
    }

    public class MissingScriptException : ShardsException
    {
        public MissingScriptException(string _message)
            : base(_message)
        {
        }
    }
}
