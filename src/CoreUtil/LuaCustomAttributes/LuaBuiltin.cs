/*
 * Declares three attributes for Lua binding: LuaClass for classes and structs, LuaEnum for enums
 * and LuaBuiltin for methods, each allowed once per target.
 */
using System;

namespace CoreUtil.LuaCustomAttributes
{
    // NOTE: attributes for lua class binding
    [System.AttributeUsage( System.AttributeTargets.Class | System.AttributeTargets.Struct,
            AllowMultiple = false,
            Inherited = false )]
    public sealed class LuaClass : System.Attribute {
        /// <summary>
        /// The empty constructor leaves Name null, so it has a value only when set by named
        /// argument, as in [LuaClass(Name = "x")].
        /// </summary>
        public string Name {
            get; set;
        }

        public LuaClass()
        {

        }
    }

    [System.AttributeUsage(System.AttributeTargets.Enum,
            AllowMultiple = false,
            Inherited = false)]
    public sealed class LuaEnum : System.Attribute {
        public string Name {
            get; set;
        }

        public LuaEnum()
        {

        }
    }

    [System.AttributeUsage(System.AttributeTargets.Method,
            AllowMultiple = false,
            Inherited = false)]
    public sealed class LuaBuiltin : System.Attribute {
        public string Name {
            get; set;
        }

        public LuaBuiltin()
        {

        }
    }
}
