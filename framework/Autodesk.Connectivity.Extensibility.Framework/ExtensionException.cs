using System;

namespace Autodesk.Connectivity.Extensibility.Framework
{
    /// <summary>
    /// Error codes of the extensibility framework.
    /// </summary>
    public enum ErrorCodes
    {
        E_NOT_INITIALIZED,
        E_INVALID_ARG,
        ARG_ERROR
    }

    /// <summary>
    /// Raised by the extensibility framework with one of its error codes.
    /// </summary>
    public class ExtensionException : Exception
    {
        public ExtensionException(ErrorCodes errorCode, string message)
            : base(message)
        {
            ErrorCode = errorCode;
        }

        public ErrorCodes ErrorCode { get; private set; }
    }
}
