/*
 * Exception raised for plugin selection, configuration, server and device failures, optionally
 * wrapping the cause.
 */
using System;

namespace JalnoTro.LocalSign.SDK
{
    public class LocalSignException : Exception
    {
        public LocalSignException()
        {
        }

        public LocalSignException(string message) : base(message)
        {
        }

        public LocalSignException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
