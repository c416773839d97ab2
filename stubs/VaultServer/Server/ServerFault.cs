// Stand-in for the vault server: how it reports errors, as SOAP faults whose detail carries
// sl:sldetail/sl:errorcode, and for an operation that restrictions refuse, the restrictions:
// sl:restrictions/sl:restriction with a code attribute and its sl:param texts.
using System;
using System.Web.Services.Protocols;
using System.Xml;

namespace VaultServer
{
    internal static class ServerFault
    {
        public const int IncorrectCredentials = 154;
        public const int InvalidTicket = 300;
        public const int WrongAuthType = 311;
        public const int PasswordNotCompliant = 327;
        public const int JobQueueDisabled = 237;
        public const int NoVaultSession = 302;
        public const int NotFound = 1012;
        public const int CheckedOutByOther = 1013;
        public const int NotCheckedOut = 1014;
        public const int ReadOnlySession = 1015;
        public const int FileExists = 1008;
        public const int RestrictionsOccurred = 1100;
        public const int NotPermitted = 1016;
        public const int OwnedByAnotherWorkgroup = 1017;
        public const int NotTransferredWithGroup = 1018;
        public const int MessageQueueUnavailable = 1019;
        public const int UnitInUse = 1020;
        public const int UnknownVault = Connectivity.Server.Common.Currency.ErrorEnums.KnowledgeVaultDoesNotExist;

        private const string Namespace = "http://AutodeskDM/Services";

        /// <summary>The restriction codes the clients read (their ProductRestrictionCodes).</summary>
        public static class Restriction
        {
            public const int DuplicateItemNumber = 5;
            public const int ItemCircularDependency = 14;
            public const int ItemEffectivityStartMustBeImmediateOrFuture = 17;
            public const int ItemInvalidStateTransition = 21;
            public const int ItemLocked = 25;
            public const int ItemNotEditable = 30;
        }

        public static SoapException Create(int code, string message)
        {
            return Create(code, message, new object[0][]);
        }

        /// <summary>A refusal for restrictions, each one its code followed by its parameters.</summary>
        public static SoapException Create(int code, string message, params object[][] restrictions)
        {
            var doc = new XmlDocument();
            XmlNode detail = doc.CreateElement(SoapException.DetailElementName.Name, SoapException.DetailElementName.Namespace);
            XmlNode sldetail = detail.AppendChild(doc.CreateElement("sl", "sldetail", Namespace));
            sldetail.AppendChild(doc.CreateElement("sl", "errorcode", Namespace)).InnerText = code.ToString();
            if (restrictions.Length > 0)
            {
                XmlNode list = sldetail.AppendChild(doc.CreateElement("sl", "restrictions", Namespace));
                foreach (object[] restriction in restrictions)
                {
                    var element = (XmlElement)list.AppendChild(doc.CreateElement("sl", "restriction", Namespace));
                    element.SetAttribute("code", restriction[0].ToString());
                    for (int i = 1; i < restriction.Length; i++)
                        element.AppendChild(doc.CreateElement("sl", "param", Namespace)).InnerText = Convert.ToString(restriction[i]);
                }
            }
            return new SoapException(message, SoapException.ServerFaultCode, string.Empty, detail);
        }
    }
}
