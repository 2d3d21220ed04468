/*
 * An exception type that carries a message and, optionally, the inner exception that caused it.
 */
using System;

namespace item.Shared
{
    public class itemException : Exception
    {
        public itemException(string message) : base(message) { }

        public itemException(string message, Exception innerException) : base(message, innerException) { }
    }
}
