using System;

namespace Connectivity.Explorer.Item
{
    /// <summary>
    /// An error the item client finds itself, before or instead of the server, such as a linked
    /// file that the user may not see.
    /// </summary>
    public class ItemClientException : Exception
    {
        public enum ClientRestrictionCode
        {
            GENERIC_CLIENT_ERROR,
            FILE_CLOAKED_ERROR
        }

        public ItemClientException(ClientRestrictionCode code)
            : base(code.ToString())
        {
            Code = code;
        }

        public ClientRestrictionCode Code { get; private set; }
    }
}
