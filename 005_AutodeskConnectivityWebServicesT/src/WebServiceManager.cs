/*
 * Holds one proxy per web service type and hands them out through lazily filled properties. The
 * constructor records the credentials, registers the re-sign-in hook and signs in: the security
 * and Windows-auth proxies are created first and get the user id and ticket from the credentials,
 * and every proxy GetService builds later copies them from the security proxy. Hooks are kept in
 * lists so proxies created after a hook is added still receive it; the post-call hook repeats a
 * call that failed with error code 300 after signing in again. Every URL is retargeted to the
 * credentials' server name, and Dispose or the finalizer signs out.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Xml.Schema;
using System.Xml.Serialization;
using System.Security.Cryptography.X509Certificates;

// Aliases for our web service proxy namespaces
using SecuritySvc = Autodesk.Connectivity.WebServices.SecuritySvc;
using DocumentSvc = Autodesk.Connectivity.WebServices.DocumentSvc;
using AdminSvc = Autodesk.Connectivity.WebServices.AdminSvc;
using BehaviorSvc = Autodesk.Connectivity.WebServices.BehaviorSvc;
using CategorySvc = Autodesk.Connectivity.WebServices.CategorySvc;
using ChangeOrderSvc = Autodesk.Connectivity.WebServices.ChangeOrderSvc;
using DocumentExSvc = Autodesk.Connectivity.WebServices.DocumentExSvc;
using ForumSvc = Autodesk.Connectivity.WebServices.ForumSvc;
using InformationSvc = Autodesk.Connectivity.WebServices.InformationSvc;
using ItemSvc = Autodesk.Connectivity.WebServices.ItemSvc;
using JobSvc = Autodesk.Connectivity.WebServices.JobSvc;
using KnowledgeVaultSvc = Autodesk.Connectivity.WebServices.KnowledgeVaultSvc;
using PackageSvc = Autodesk.Connectivity.WebServices.PackageSvc;
using PropertySvc = Autodesk.Connectivity.WebServices.PropertySvc;
using ReplicationSvc = Autodesk.Connectivity.WebServices.ReplicationSvc;
using RevisionSvc = Autodesk.Connectivity.WebServices.RevisionSvc;
using WinAuthSvc = Autodesk.Connectivity.WebServices.WinAuthSvc;
using AuthSvc = Autodesk.Connectivity.WebServices.AuthSvc;
using FilestoreSvc = Autodesk.Connectivity.WebServices.FilestoreSvc;
using FilestoreVaultSvc = Autodesk.Connectivity.WebServices.FilestoreVaultSvc;

using Autodesk.Connectivity.Extensibility.Framework;

namespace Autodesk.Connectivity.WebServicesTools
{
    public class WebServiceManager :
        IDisposable
    {
        /// <summary>
        /// Chooses which hook list and which proxy event AddEventHandler and RemoveEventHandler
        /// touch: Pre maps to PreInvokeEvents, Post to PostInvokeEvents.
        /// </summary>
        private enum EventType
        {
            Pre,
            Post,
        }

        #region Member Variables

        /// <summary>
        /// One proxy per proxy type, filled by SignIn, GetService and the InformationService
        /// getter; each of them checks ContainsKey first, so every type is created at most once per
        /// manager.
        /// </summary>
        private Dictionary<Type, WebServices.IWebService> m_services;
        /// <summary>
        /// Hooks to attach to each proxy, kept so that proxies GetService creates later also get
        /// them; duplicates are allowed and each copy is attached separately.
        /// </summary>
        private List<EventHandler<Autodesk.Connectivity.WebServices.WebServiceInvokeEventArgs>> m_preEventHooks;
        private List<EventHandler<Autodesk.Connectivity.WebServices.WebServiceInvokeEventArgs>> m_postEventHooks;

        /// <summary>
        /// Typed caches of entries in m_services, each filled on the first read of its property and
        /// returned from then on.
        /// </summary>
        WebServices.SecurityService m_securityService;
        WebServices.WinAuthService m_winAuthService;
        WebServices.InformationService m_informationService;
        WebServices.DocumentService m_documentService;
        WebServices.DocumentServiceExtensions m_documentServiceExtensions;
        WebServices.KnowledgeVaultService m_knowledgeVaultService;
        WebServices.AdminService m_adminService;
        WebServices.BehaviorService m_behaviorService;
        WebServices.CategoryService m_categoryService;
        WebServices.ChangeOrderService m_changeOrderService;
        WebServices.ForumService m_forumService;
        WebServices.ItemService m_itemService;
        WebServices.JobService m_jobService;
        WebServices.PackageService m_packageService;
        WebServices.PropertyService m_propertyService;
        WebServices.ReplicationService m_replicationService;
        WebServices.RevisionService m_revisionService;
        WebServices.AuthService m_authService;
        WebServices.FilestoreService m_filestoreService;
        WebServices.FilestoreVaultService m_filestoreVaultService;

        /// <summary>
        /// Certificates found by the ClientCertificates property; looked up on first use and reused
        /// by SignIn.
        /// </summary>
        X509CertificateCollection m_ClientCertificates;

        #endregion

        /// <summary>
        /// Sets a flag indicating whether services should automatically re-sign in if necessary.
        /// </summary>
        public bool ReSignIn
        {
            set
            {
                // True appends webService_ReSignin as a post-call hook, false removes one copy;
                // setting true twice registers it twice, and false then removes only one of them.
                if (value)
                    AddEventHandler(EventType.Post, webService_ReSignin);
                else
                    RemoveEventHandler(EventType.Post, webService_ReSignin);
            }
        }

        /// <summary>
        /// Sign-in failures surface here as an Exception with the message "Logon failed.", so no
        /// manager is returned without a signed-in security proxy.
        /// </summary>
        public WebServiceManager(IWebServiceCredentials credentials)
        {
            this.WebServiceCredentials = credentials; 

            #region Initialize Web Services

            // The collections must exist before ReSignIn is set, because AddEventHandler appends
            // to the hook lists and iterates m_services.
            m_services = new Dictionary<Type, WebServices.IWebService>();
            m_preEventHooks = new List<EventHandler<Autodesk.Connectivity.WebServices.WebServiceInvokeEventArgs>>();
            m_postEventHooks = new List<EventHandler<Autodesk.Connectivity.WebServices.WebServiceInvokeEventArgs>>();

            // m_services is still empty here, so the handler only goes into m_postEventHooks and
            // reaches proxies as GetService creates them.
            ReSignIn = true;
         
            SignIn();

            #endregion
        }

        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        ~WebServiceManager()
        {
            // Runs the same sign-out as Dispose; once SignOut has cleared the headers, this call
            // finds nothing to do.
            SignOut();
        }   

        /// <summary>
        /// Set only by the constructor; every URL change, certificate lookup and sign-in step reads
        /// the server name and behaviour flags from here.
        /// </summary>
        IWebServiceCredentials WebServiceCredentials { get; set; }

        #region Events

        private void AddEventHandler(EventType eventType, EventHandler<Autodesk.Connectivity.WebServices.WebServiceInvokeEventArgs> handler)
        {
            // Recorded first so proxies GetService creates later attach the handler; the loop
            // below attaches it to the proxies that already exist.
            if (eventType == EventType.Pre)
                m_preEventHooks.Add(handler);
            else if (eventType == EventType.Post)
                m_postEventHooks.Add(handler);

            foreach (WebServices.IWebService webService in m_services.Values)
            {
                if (eventType == EventType.Pre)
                    webService.PreInvokeEvents += handler;
                else if (eventType == EventType.Post)
                    webService.PostInvokeEvents += handler;
            }
        }

        private void RemoveEventHandler(EventType eventType, EventHandler<Autodesk.Connectivity.WebServices.WebServiceInvokeEventArgs> handler)
        {
            // List.Remove drops only the first matching entry and -= detaches one copy, so a
            // handler added twice needs two removals.
            if (eventType == EventType.Pre)
                m_preEventHooks.Remove(handler);
            else if (eventType == EventType.Post)
                m_postEventHooks.Remove(handler);

            foreach (WebServices.IWebService webService in m_services.Values)
            {
                if (eventType == EventType.Pre)
                    webService.PreInvokeEvents -= handler;
                else if (eventType == EventType.Post)
                    webService.PostInvokeEvents -= handler;
            }
        }
        #endregion

        #region Sign In/Out Functions

        private void SignIn()
        {
            // Nulls the header of every cached proxy before new headers are set; in the
            // constructor's call m_services is still empty.
            ClearServicesCache();

            try
            {
                WebServices.SecurityService secSvc = null;
                // The security and Windows-auth proxies are built with new instead of GetService,
                // because GetService reads the SecurityService property, which throws until a
                // security proxy is cached; proxies made here are not given the registered hooks.
                if( m_services.ContainsKey( typeof(WebServices.SecurityService)))
                    secSvc = (WebServices.SecurityService)m_services[typeof(WebServices.SecurityService)];
                else
                {
                    secSvc = new WebServices.SecurityService();
                    m_services.Add(typeof(WebServices.SecurityService), secSvc);
                }

                WebServices.WinAuthService winAuthSvc = null;
                if( m_services.ContainsKey( typeof(WebServices.WinAuthService)) )
                    winAuthSvc = (WebServices.WinAuthService)m_services[typeof(WebServices.WinAuthService)];
                else
                {
                    winAuthSvc = new WebServices.WinAuthService();
                    m_services.Add(typeof(WebServices.WinAuthService), winAuthSvc);
                }

                // Keeps each proxy's own path and swaps in scheme, host and port from the server
                // name.
                secSvc.Url = AdjustWebMethodUrlHostName(secSvc.Url, this.WebServiceCredentials.ServerName);
                secSvc.ClientCertificates.AddRange(ClientCertificates);

                winAuthSvc.Url = AdjustWebMethodUrlHostName(winAuthSvc.Url, this.WebServiceCredentials.ServerName);
                winAuthSvc.ClientCertificates.AddRange(ClientCertificates);

                // Makes this proxy send the current Windows account's credentials on its HTTP
                // requests, which the Windows-auth sign-in goes through.
                winAuthSvc.UseDefaultCredentials = true;

                SecurityHeaderInfo secHeaderInfo = null;
                // Credentials that need sign-in call the server now and return the header; others,
                // such as AnonymousCredentials, hand over a prepared header with no server call.
                if (this.WebServiceCredentials.RequiresSignIn)
                    secHeaderInfo = this.WebServiceCredentials.SignIn(secSvc, winAuthSvc);
                else
                    secHeaderInfo = this.WebServiceCredentials.SecurityHeaderInfo;
                    
                // Set the security header information
                secSvc.SecurityHeaderValue = new SecuritySvc.SecurityHeader();
                // Both proxies get the same user id and ticket; GetService later copies them from
                // the security proxy into each other proxy it creates.
                secSvc.SecurityHeaderValue.UserId = secHeaderInfo.UserId;
                secSvc.SecurityHeaderValue.Ticket = secHeaderInfo.Ticket;

                winAuthSvc.SecurityHeaderValue = new WinAuthSvc.SecurityHeader();
                winAuthSvc.SecurityHeaderValue.UserId = secHeaderInfo.UserId;
                winAuthSvc.SecurityHeaderValue.Ticket = secHeaderInfo.Ticket;
            }
            catch (Exception ex)
            {
                // Every failure, including a null header from the credentials, is reported with
                // this message; the cause, such as the server's error, is kept as the inner
                // exception.
                throw new Exception("Logon failed.", ex);
            }
        }

        private void ClearServicesCache()
        {
            // Only the header is dropped: proxies stay in m_services and the typed fields keep
            // pointing at them.
            foreach (WebServices.IWebService webService in m_services.Values)
            {
                webService.SecurityHeader = null;
            }
        }

        private void ResetSecurityHeaders()
        {
            WebServices.SecurityService secSvc = SecurityService;
            foreach (WebServices.IWebService webService in m_services.Values)
            {
                // Proxies whose header was cleared stay without one; only those still holding a
                // header get the security proxy's current ticket and user id, written into the
                // existing header object.
                if (webService.SecurityHeader != null)
                {
                    webService.SecurityHeader.Ticket = secSvc.SecurityHeader.Ticket;
                    webService.SecurityHeader.UserId = secSvc.SecurityHeader.UserId;
                }
            }
        }

        private void SignOut()
        {
            // Reads m_services directly instead of the SecurityService property, which throws when
            // no security proxy exists.
            WebServices.SecurityService secSvc = m_services.ContainsKey(typeof(WebServices.SecurityService)) ? (WebServices.SecurityService) m_services[typeof(WebServices.SecurityService)] : null;

            // Skips sign-out when nothing signed in or the headers are already cleared;
            // ClearServicesCache below also nulls the security proxy's header, so a second call,
            // such as the finalizer after Dispose, does nothing.
            if (secSvc != null && secSvc.SecurityHeader != null )
            {
                if( this.WebServiceCredentials.RequiresSignOut )
                {
                    try
                    {
                        // Errors from the server sign-out are swallowed, so Dispose and the
                        // finalizer do not throw from here, and the headers are cleared either
                        // way.
                        this.WebServiceCredentials.SignOut( SecurityService, WinAuthService ); 
                    }
                    catch
                    {
                    }
                    finally
                    {
                        ClearServicesCache();
                    }
                }
            }
        }

        #endregion

        #region Helpers

        T GetService<T>( Type serviceType, Type securityHeaderType )
            where T : WebServices.IWebService
        {
            T webService = default(T);
            if (!m_services.ContainsKey(serviceType))
            {
                // Creating a proxy requires a signed-in manager: the SecurityService property
                // throws E_NOT_INITIALIZED when no security proxy is cached.
                WebServices.SecurityService secSvc = SecurityService;
                if (secSvc == null)
                    throw new ExtensionException(ErrorCodes.E_NOT_INITIALIZED, "Attempt to use the ServiceManager before logging in");

                // Builds the proxy by reflection from its type's full name through that type's
                // assembly; if T and serviceType name different classes, the cast throws
                // InvalidCastException.
                webService = (T)serviceType.Assembly.CreateInstance(serviceType.FullName);

                EventHandler<Autodesk.Connectivity.WebServices.WebServiceInvokeEventArgs> handler;
                // Attaches every hook registered so far; hooks added later reach this proxy
                // through AddEventHandler once it sits in m_services.
                foreach (EventHandler<Autodesk.Connectivity.WebServices.WebServiceInvokeEventArgs> hook in m_preEventHooks)
                {
                    handler = hook;
                    webService.PreInvokeEvents += handler;
                }

                foreach (EventHandler<Autodesk.Connectivity.WebServices.WebServiceInvokeEventArgs> hook in m_postEventHooks)
                {
                    handler = hook;
                    webService.PostInvokeEvents += handler;
                }

                webService.Url = AdjustWebMethodUrlHostName(webService.Url, this.WebServiceCredentials.ServerName);
                webService.ClientCertificates.AddRange(GetClientCertificatesIfRequired(this.WebServiceCredentials.ServerName));

                // The header is built from securityHeaderType the same way; each property passes
                // the SecurityHeader class of the matching proxy namespace, such as
                // DocumentSvc.SecurityHeader for DocumentService, and it gets the security proxy's
                // ticket and user id.
                WebServices.ISecurityHeader secHeader = (WebServices.ISecurityHeader)securityHeaderType.Assembly.CreateInstance(securityHeaderType.FullName);
                webService.SecurityHeader = secHeader;
                webService.SecurityHeader.Ticket = secSvc.SecurityHeader.Ticket;
                webService.SecurityHeader.UserId = secSvc.SecurityHeader.UserId;

                // Cached only after every setup step succeeded, so an exception above leaves
                // nothing in m_services for this type and the next read tries again.
                m_services.Add(serviceType, webService);
            }
            else
                webService = (T)m_services[serviceType];

            return webService;
        }

        private void webService_ReSignin(
            object sender,
            Autodesk.Connectivity.WebServices.WebServiceInvokeEventArgs e)
        {
            // Successful calls pass through unchanged.
            if (e.Exception == null)
                return;

            WebServiceErrorInfo errorInfo = new WebServiceErrorInfo(e.Exception);
            // Only a web service error with code 300, and only when the credentials support
            // sign-in, leads to a retry; AnonymousCredentials therefore never retries.
            if (!errorInfo.IsWebServiceError ||
                errorInfo.ErrorCode != 300 ||
                !this.WebServiceCredentials.SupportsSignIn)
                return;

            WebServices.IWebService webService = sender as WebServices.IWebService;
            // Invoke events on this proxy are off while it signs in and repeats the call, and are
            // switched back on at the end, also after a failed retry, because the catch below
            // absorbs the exception.
            webService.AllowInvokeEvents = false;
            try
            {                    
                // The header returned here is not used; ResetSecurityHeaders takes the ticket and
                // user id from the security proxy's header.
                this.WebServiceCredentials.SignIn( SecurityService, WinAuthService ); 

                // Update our security handlers
                ResetSecurityHeaders();

                // Invoke the method again now that we have been signed back in
                Type type = sender.GetType();
                // Flags which arguments are out parameters so InvokeMember passes them by
                // reference and writes their results back into e.Parameters.
                System.Reflection.ParameterModifier outParams = new System.Reflection.ParameterModifier();
                if (e.Parameters.Length > 0)
                    outParams = new System.Reflection.ParameterModifier(e.Parameters.Length);

                // Looks the method up by name alone; if the proxy has overloads of that name,
                // GetMethod throws AmbiguousMatchException, which the catch below stores in
                // e.Exception.
                System.Reflection.MethodInfo methInfo = type.GetMethod(e.MethodName);
                System.Reflection.ParameterInfo[] paramInfos = methInfo.GetParameters();

                // Build up the out parameter flag list
                // and total number of return parameters
                int numOutParams = 0;
                if (paramInfos != null)
                {
                    for (int i = 0; i < paramInfos.Length; i++)
                    {
                        if (paramInfos[i].IsOut)
                        {
                            outParams[i] = true;
                            numOutParams++;
                        }
                    }
                }

                object result = type.InvokeMember(
                    e.MethodName,
                    System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.InvokeMethod,
                    null,
                    sender,
                    e.Parameters,
                    new System.Reflection.ParameterModifier[] { outParams },
                    null,
                    null);

                // Index 0 holds the return value, then each out argument in parameter order; for
                // example, a method (int a, out string b, out int c) yields an array of length 3
                // holding result, b and c.
                e.ReturnValue = new object[numOutParams + 1];
                ((object[])e.ReturnValue)[0] = result;

                if (paramInfos != null)
                {
                    int returnVal = 1;
                    foreach (System.Reflection.ParameterInfo paramInfo in paramInfos)
                    {
                        if (paramInfo.IsOut)
                        {
                            ((object[])e.ReturnValue)[returnVal] = e.Parameters[paramInfo.Position];
                            returnVal++;
                        }
                    }
                }

                // Flag the exception as being handled
                e.Exception = null;
            }
            catch (Exception ex)
            {
                // A failed re-sign-in or retry replaces the original error, so the caller sees the
                // new exception instead.
                e.Exception = ex;
            }
            webService.AllowInvokeEvents = true;
        }
        #endregion

        #region Public Properties

        public WebServices.SecurityService SecurityService
        {
            get
            {
                // Never returns null: it throws E_NOT_INITIALIZED until SignIn has cached the
                // security proxy, then returns that cached instance.
                if (m_securityService == null)
                {
                    if (!m_services.ContainsKey(typeof(WebServices.SecurityService)))
                        throw new ExtensionException(ErrorCodes.E_NOT_INITIALIZED, "Attempt to use the ServiceManager before logging in");

                    m_securityService = (WebServices.SecurityService)m_services[typeof(WebServices.SecurityService)];
                    if (m_securityService == null)
                        throw new ExtensionException(ErrorCodes.E_NOT_INITIALIZED, "Attempt to use the ServiceManager before logging in");
                }

                return m_securityService;
            }
        }

        public WebServices.WinAuthService WinAuthService
        {
            get
            {
                // Same rules as SecurityService, for the Windows-auth proxy created by SignIn.
                if (m_winAuthService == null)
                {
                    if (!m_services.ContainsKey(typeof(WebServices.WinAuthService)))
                        throw new ExtensionException(ErrorCodes.E_NOT_INITIALIZED, "Attempt to use the ServiceManager before logging in");

                    m_winAuthService = (WebServices.WinAuthService)m_services[typeof(WebServices.WinAuthService)];
                    if (m_winAuthService == null)
                        throw new ExtensionException(ErrorCodes.E_NOT_INITIALIZED, "Attempt to use the ServiceManager before logging in");
                }

                return m_winAuthService;
            }
        }

        public WebServices.InformationService InformationService
        {
            get
            {
                if (m_informationService == null)
                {
                    if (!m_services.ContainsKey(typeof(WebServices.InformationService)))
                    {
                        // Only confirms sign-in through the throwing SecurityService property;
                        // unlike proxies from GetService, this one gets no security header and no
                        // hooks.
                        if (SecurityService == null)
                            throw new ExtensionException(ErrorCodes.E_NOT_INITIALIZED, "Attempt to use the ServiceManager before logging in");

                        m_informationService = new WebServices.InformationService();
                        m_informationService.Url = AdjustWebMethodUrlHostName(m_informationService.Url, this.WebServiceCredentials.ServerName);
                        m_informationService.ClientCertificates.AddRange(GetClientCertificatesIfRequired(this.WebServiceCredentials.ServerName));
                        m_services.Add(typeof(WebServices.InformationService), m_informationService);
                    }
                    else
                        m_informationService = (WebServices.InformationService)m_services[typeof(WebServices.InformationService)];
                }

                return m_informationService;
            }
        }

        public WebServices.DocumentService DocumentService
        {
            get
            {
                // This property and each one below it create their proxy through GetService on
                // first read and return the cached field afterwards.
                if (m_documentService == null)
                    m_documentService = GetService<WebServices.DocumentService>(typeof(WebServices.DocumentService), typeof(DocumentSvc.SecurityHeader));
                return m_documentService;
            }
        }

        public WebServices.DocumentServiceExtensions DocumentServiceExtensions
        {
            get
            {
                if (m_documentServiceExtensions == null)
                    m_documentServiceExtensions = GetService<WebServices.DocumentServiceExtensions>(typeof(WebServices.DocumentServiceExtensions), typeof(DocumentExSvc.SecurityHeader));
                return m_documentServiceExtensions;
            }
        }

        public WebServices.KnowledgeVaultService KnowledgeVaultService
        {
            get
            {
                if (m_knowledgeVaultService == null)
                    m_knowledgeVaultService = GetService<WebServices.KnowledgeVaultService>(typeof(WebServices.KnowledgeVaultService), typeof(KnowledgeVaultSvc.SecurityHeader));
                return m_knowledgeVaultService;
            }
        }

        public WebServices.AdminService AdminService
        {
            get
            {
                if (m_adminService == null)
                    m_adminService = GetService<WebServices.AdminService>(typeof(WebServices.AdminService), typeof(AdminSvc.SecurityHeader));
                return m_adminService;
            }
        }

        public WebServices.BehaviorService BehaviorService
        {
            get
            {
                if (m_behaviorService == null)
                    m_behaviorService = GetService<WebServices.BehaviorService>(typeof(WebServices.BehaviorService), typeof(BehaviorSvc.SecurityHeader));
                return m_behaviorService;
            }
        }

        public WebServices.CategoryService CategoryService
        {
            get
            {
                if (m_categoryService == null)
                    m_categoryService = GetService<WebServices.CategoryService>(typeof(WebServices.CategoryService), typeof(CategorySvc.SecurityHeader));
                return m_categoryService;
            }
        }

        public WebServices.ChangeOrderService ChangeOrderService
        {
            get
            {
                if (m_changeOrderService == null)
                    m_changeOrderService = GetService<WebServices.ChangeOrderService>(typeof(WebServices.ChangeOrderService), typeof(ChangeOrderSvc.SecurityHeader));
                return m_changeOrderService;
            }
        }

        public WebServices.ForumService ForumService
        {
            get
            {
                if (m_forumService == null)
                    m_forumService = GetService<WebServices.ForumService>(typeof(WebServices.ForumService), typeof(ForumSvc.SecurityHeader));
                return m_forumService;
            }
        }

        public WebServices.ItemService ItemService
        {
            get
            {
                if (m_itemService == null)
                    m_itemService = GetService<WebServices.ItemService>(typeof(WebServices.ItemService), typeof(ItemSvc.SecurityHeader));
                return m_itemService;
            }
        }

        public WebServices.JobService JobService
        {
            get
            {
                if (m_jobService == null)
                    m_jobService = GetService<WebServices.JobService>(typeof(WebServices.JobService), typeof(JobSvc.SecurityHeader));
                return m_jobService;
            }
        }

        public WebServices.PackageService PackageService
        {
            get
            {
                if (m_packageService == null)
                    m_packageService = GetService<WebServices.PackageService>(typeof(WebServices.PackageService), typeof(PackageSvc.SecurityHeader));
                return m_packageService;
            }
        }

        public WebServices.PropertyService PropertyService
        {
            get
            {
                if (m_propertyService == null)
                    m_propertyService = GetService<WebServices.PropertyService>(typeof(WebServices.PropertyService), typeof(PropertySvc.SecurityHeader));
                return m_propertyService;
            }
        }

        public WebServices.ReplicationService ReplicationService
        {
            get
            {
                if (m_replicationService == null)
                    m_replicationService = GetService<WebServices.ReplicationService>(typeof(WebServices.ReplicationService), typeof(ReplicationSvc.SecurityHeader));
                return m_replicationService;
            }
        }

        public WebServices.RevisionService RevisionService
        {
            get
            {
                if (m_revisionService == null)
                    m_revisionService = GetService<WebServices.RevisionService>(typeof(WebServices.RevisionService), typeof(RevisionSvc.SecurityHeader));
                return m_revisionService;
            }
        }

        public WebServices.AuthService AuthService
        {
            get
            {
                if (m_authService == null)
                    m_authService = GetService<WebServices.AuthService>(typeof(WebServices.AuthService), typeof(AuthSvc.SecurityHeader));
                return m_authService;
            }
        }

        public WebServices.FilestoreService FilestoreService
        {
            get
            {
                if (m_filestoreService == null)
                    m_filestoreService = GetService<WebServices.FilestoreService>(typeof(WebServices.FilestoreService), typeof(FilestoreSvc.SecurityHeader));
                return m_filestoreService;
            }
        }

        public WebServices.FilestoreVaultService FilestoreVaultService
        {
            get
            {
                if (m_filestoreVaultService == null)
                    m_filestoreVaultService = GetService<WebServices.FilestoreVaultService>(typeof(WebServices.FilestoreVaultService), typeof(FilestoreVaultSvc.SecurityHeader));
                return m_filestoreVaultService;
            }
        }
        #endregion

        #region Server Identities

        /// <summary>
        /// Asks the server given, before any sign-in, which servers hold its data and its files;
        /// the credentials are then built from the answer.
        /// </summary>
        public static WebServices.ServerIdentities GetServerIdentities(string serverName)
        {
            // A one-off proxy that is neither cached nor given a header or client certificates,
            // since this static method runs before any manager or sign-in exists.
            WebServices.InformationService infoSvc = new WebServices.InformationService();
            infoSvc.Url = AdjustWebMethodUrlHostName(infoSvc.Url, serverName);
            return infoSvc.GetServerIdentities();
        }

        #endregion

        #region Client Certificates Properties/Methods
        private X509CertificateCollection GetClientCertificatesFromUserCertificateStore()
        {
            X509CertificateCollection clientCertificateCollection = new X509CertificateCollection();
            // Reads the current user's personal (My) certificate store.
            X509Store store = new X509Store(StoreName.My, StoreLocation.CurrentUser);

            try
            {
                // OpenExistingOnly makes Open fail instead of creating the store if it does not
                // exist; any failure here yields an empty collection, and the store is closed in
                // every case.
                store.Open(OpenFlags.MaxAllowed | OpenFlags.OpenExistingOnly);
                clientCertificateCollection = store.Certificates;
            }
            catch { clientCertificateCollection = new X509CertificateCollection(); }
            finally { store.Close(); }

            return clientCertificateCollection;
        }

        private X509CertificateCollection GetClientCertificatesIfRequired(string url)
        {
            X509CertificateCollection clientCertificateCollection;

            if (url.StartsWith("https://", StringComparison.InvariantCultureIgnoreCase))
            {
                clientCertificateCollection = GetClientCertificatesFromUserCertificateStore();
            }
            else
            {
                return new X509CertificateCollection();
            }

            return clientCertificateCollection;
        }

        private X509CertificateCollection ClientCertificates
        {
            get
            {
                // Looked up on first use and reused for the rest of the manager's life.
                if (m_ClientCertificates == null)
                {
                    m_ClientCertificates = GetClientCertificatesIfRequired(this.WebServiceCredentials.ServerName);
                }
                return m_ClientCertificates;
            }
        }

        #endregion

        #region Connection Utilities

        public static string AdjustWebMethodUrlHostName(string url, string remoteHost)
        {
            // Keeps the path and query of url and replaces only scheme, host and port from
            // remoteHost; a null remoteHost throws NullReferenceException, and an unparsable url
            // or host throws UriFormatException.
            UriBuilder builder = new UriBuilder(url);

            if (!remoteHost.StartsWith("https://", StringComparison.InvariantCultureIgnoreCase)
                && !remoteHost.StartsWith("http://", StringComparison.InvariantCultureIgnoreCase))
            {

                // Two or more colons are treated as an unbracketed IPv6 address and wrapped in
                // brackets so Uri can parse it; a value already holding a bracketed part with two
                // colons, with or without a port after it, is left unchanged.
                Regex firstColon = new Regex(@":.*:");
                Regex secondColon = new Regex(@"\[.*:.*:.*\]");

                if (firstColon.IsMatch(remoteHost) && !secondColon.IsMatch(remoteHost))
                    remoteHost = string.Format("{0}://[{1}]", builder.Scheme, remoteHost);
                else
                    remoteHost = string.Format("{0}://{1}", builder.Scheme, remoteHost);
            }

            Uri uri = new Uri(remoteHost);

            builder.Scheme = uri.Scheme;
            builder.Host = uri.Host;
            builder.Port = uri.Port;

            return builder.Uri.ToString();
        }

        #endregion

        #region IDisposable Members

        public void Dispose()
        {
            // Same sign-out as the finalizer; when both run, only the first does any work, because
            // it clears the headers that the second checks.
            SignOut();
        }

        #endregion
    }
}
