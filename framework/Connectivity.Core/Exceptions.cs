using System;

namespace Connectivity.Core.Exceptions
{
    /// <summary>Error codes of the client applications themselves.</summary>
    public enum CommonErrCodes
    {
        UserCanceledAutodeskIDSignin = 10001
    }

    /// <summary>
    /// An error identified by a code (an enumeration value or a server error number) that the
    /// clients turn into a message.
    /// </summary>
    [Serializable]
    public class EncodableException : Exception
    {
        public EncodableException(Enum code)
            : this((object)code, code.ToString())
        {
        }

        public EncodableException(int code, string message)
            : this((object)code, message)
        {
        }

        private EncodableException(object code, string message)
            : base(message)
        {
            Code = code;
        }

        /// <summary>The code, an enumeration value or an int; Convert.ToInt32 reads either.</summary>
        public object Code { get; private set; }
    }
}
