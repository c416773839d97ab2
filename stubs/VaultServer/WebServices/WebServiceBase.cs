// Stand-in for the vault server: the base of its web-service proxies. A call goes to the in-process
// server (VaultServer.VaultStore) when the proxy's Url names this machine, between the proxy's
// pre- and post-invoke events.
using System;
using System.Net;
using System.Security.Cryptography.X509Certificates;

using VaultServer;

namespace Autodesk.Connectivity.WebServices
{
    /// <summary>The user id and ticket a proxy sends with each call.</summary>
    public interface ISecurityHeader
    {
        string Ticket { get; set; }
        long UserId { get; set; }
    }

    public class WebServiceInvokeEventArgs : EventArgs
    {
        public WebServiceInvokeEventArgs(string methodName, object[] parameters)
        {
            MethodName = methodName;
            Parameters = parameters;
        }

        public string MethodName { get; private set; }

        public object[] Parameters { get; private set; }

        /// <summary>What the call threw; a post-invoke handler may clear or replace it.</summary>
        public Exception Exception { get; set; }

        /// <summary>The return value followed by the out arguments, as an object[].</summary>
        public object ReturnValue { get; set; }
    }

    public interface IWebService
    {
        string Url { get; set; }
        X509CertificateCollection ClientCertificates { get; }
        ISecurityHeader SecurityHeader { get; set; }
        bool AllowInvokeEvents { get; set; }
        event EventHandler<WebServiceInvokeEventArgs> PreInvokeEvents;
        event EventHandler<WebServiceInvokeEventArgs> PostInvokeEvents;
    }

    public abstract class WebServiceBase<THeader> : IWebService where THeader : class, ISecurityHeader, new()
    {
        private readonly X509CertificateCollection m_clientCertificates = new X509CertificateCollection();

        protected WebServiceBase(string serviceFile)
        {
            Url = "http://localhost/AutodeskDM/Services/" + serviceFile;
            AllowInvokeEvents = true;
        }

        public string Url { get; set; }

        public X509CertificateCollection ClientCertificates
        {
            get { return m_clientCertificates; }
        }

        public bool UseDefaultCredentials { get; set; }

        public THeader SecurityHeaderValue { get; set; }

        public ISecurityHeader SecurityHeader
        {
            get { return SecurityHeaderValue; }
            set { SecurityHeaderValue = (THeader)value; }
        }

        public bool AllowInvokeEvents { get; set; }

        public event EventHandler<WebServiceInvokeEventArgs> PreInvokeEvents;
        public event EventHandler<WebServiceInvokeEventArgs> PostInvokeEvents;

        /// <summary>
        /// Makes one web call: call returns the return value followed by the out arguments. A
        /// post-invoke handler may clear the exception and supply that array itself.
        /// </summary>
        protected object[] Invoke(string methodName, object[] parameters, Func<object[]> call)
        {
            var args = new WebServiceInvokeEventArgs(methodName, parameters);
            if (AllowInvokeEvents && PreInvokeEvents != null)
                PreInvokeEvents(this, args);
            try
            {
                CheckHost();
                args.ReturnValue = call();
            }
            catch (Exception ex)
            {
                args.Exception = ex;
            }
            global::Connectivity.Server.Common.ServerLog.Write(GetType().Name + "." + methodName + (args.Exception != null ? " failed: " + args.Exception.Message : string.Empty));
            if (AllowInvokeEvents && PostInvokeEvents != null)
                PostInvokeEvents(this, args);
            if (args.Exception != null)
                throw args.Exception;
            return (object[])args.ReturnValue;
        }

        /// <summary>
        /// A call of a web method that needs a signed-in session; it keeps the session alive, so
        /// the store is written back.
        /// </summary>
        protected T Call<T>(Func<VaultData, SessionRecord, T> body)
        {
            THeader header = SecurityHeaderValue;
            return VaultStore.Run(true, data => body(data, VaultStore.Authenticate(data, header == null ? null : header.Ticket)));
        }

        /// <summary>Hands the caller the header of a new session, as the server's reply does.</summary>
        protected void SetHeader(SessionRecord session)
        {
            SecurityHeaderValue = new THeader { Ticket = session.Ticket, UserId = session.UserId };
        }

        /// <summary>Only this machine runs the server; any other host cannot be reached.</summary>
        private void CheckHost()
        {
            string host = new Uri(Url).Host.Trim('[', ']');
            if (!string.Equals(host, "localhost", StringComparison.OrdinalIgnoreCase)
                && host != "127.0.0.1" && host != "::1"
                && !string.Equals(host, Environment.MachineName, StringComparison.OrdinalIgnoreCase))
                throw new WebException("The remote name could not be resolved: '" + host + "'", WebExceptionStatus.NameResolutionFailure);
        }
    }
}
