using System.Collections.Generic;

namespace Connectivity.Common
{
    /// <summary>The texts of the vault server's error codes.</summary>
    public static class SoapExceptionParser
    {
        /// <summary>The texts of the codes a server reports per entity, such as an ownership transfer's; {0} is the error's parameter.</summary>
        private static readonly Dictionary<long, string> s_descriptions = new Dictionary<long, string>
        {
            { 1012, "There is no entity {0}." },
            { 1016, "You do not have the permission to do this." },
            { 1017, "It is leased to workgroup {0}, whose lease has not expired." },
            { 1018, "It is transferred with its group, and {0} of the group cannot be." }
        };

        /// <summary>The text of the server's error code, with {0} where its parameter goes.</summary>
        public static string GetErrorCodeDescriptionRequestWrapper(long errorCode)
        {
            string description;
            return s_descriptions.TryGetValue(errorCode, out description) ? description : "The server reported error " + errorCode + " ({0}).";
        }
    }
}
