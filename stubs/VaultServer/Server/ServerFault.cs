// Stand-in for the vault server: how it reports errors, as SOAP faults whose detail carries
// sl:sldetail/sl:errorcode.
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
        public const int UnknownVault = Connectivity.Server.Common.Currency.ErrorEnums.KnowledgeVaultDoesNotExist;

        private const string Namespace = "http://AutodeskDM/Services";

        public static SoapException Create(int code, string message)
        {
            var doc = new XmlDocument();
            XmlNode detail = doc.CreateElement(SoapException.DetailElementName.Name, SoapException.DetailElementName.Namespace);
            XmlNode sldetail = detail.AppendChild(doc.CreateElement("sl", "sldetail", Namespace));
            sldetail.AppendChild(doc.CreateElement("sl", "errorcode", Namespace)).InnerText = code.ToString();
            return new SoapException(message, SoapException.ServerFaultCode, string.Empty, detail);
        }
    }
}
