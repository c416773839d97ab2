using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

using Autodesk.DataManagement.Client.Framework.Vault.Currency.Connections;
using Connectivity.Common;

namespace Connectivity.Explorer.Framework
{
    /// <summary>
    /// The application an explorer shell runs: it registers its object types and commands in its
    /// constructor and Initialize, and Run shows the shell's window until it is closed.
    /// </summary>
    public class ApplicationClass : CommonApp
    {
        /// <summary>
        /// What changed in the versions of the application (environment) and of the shell
        /// (library) since the last run.
        /// </summary>
        public class VersionChangeInfo
        {
            [Flags]
            public enum Change
            {
                None = 0,
                LibraryMinor = 1,
                LibraryMajor = 2,
                EnvironmentMinor = 4,
                EnvironmentMajor = 8
            }

            /// <summary>The change values, for combining with Changes.</summary>
            public class ChangeValues
            {
                public Change LibraryMinor { get { return Change.LibraryMinor; } }
                public Change LibraryMajor { get { return Change.LibraryMajor; } }
                public Change EnvironmentMinor { get { return Change.EnvironmentMinor; } }
                public Change EnvironmentMajor { get { return Change.EnvironmentMajor; } }
            }

            public VersionChangeInfo(Change changes)
            {
                Changes = changes;
                VersionChanges = new ChangeValues();
            }

            public Change Changes { get; private set; }

            public ChangeValues VersionChanges { get; private set; }
        }

        public static string AboutBoxTitlePrefix = "About";

        private readonly ExplorerTypeManager m_typeManager = new ExplorerTypeManager();
        private readonly CommandConfiguration m_commandConfiguration = new CommandConfiguration();
        private ExplorerForm m_explorerForm;
        private string m_title;
        private object m_cipService;

        public ApplicationClass(string productName)
        {
            ProductName = productName;
            ProductNameNoVersion = productName;
            m_title = productName;
            ExplorerApp.Application = this;
        }

        public string ProductName { get; private set; }

        /// <summary>The product's name without its version; the shell keeps its settings under it.</summary>
        public string ProductNameNoVersion { get; set; }

        public string Title
        {
            get { return m_title; }
            set
            {
                m_title = value;
                if (m_explorerForm != null)
                    m_explorerForm.Text = value;
            }
        }

        public ExplorerTypeManager ExplorerTypeManager
        {
            get { return m_typeManager; }
        }

        public CommandConfiguration CommandConfiguration
        {
            get { return m_commandConfiguration; }
        }

        public ExplorerForm ExplorerForm
        {
            get { return m_explorerForm; }
        }

        /// <summary>Raised once the shell's window is built, before it is shown.</summary>
        public event EventHandler ShellWindowLoaded;

        /// <summary>Raised when the application signs out of its vault.</summary>
        public event EventHandler AppSignout;

        protected void OnAppSignout(EventArgs e)
        {
            if (AppSignout != null)
                AppSignout(this, e);
        }

        /// <summary>The folder where the shell keeps this application's settings.</summary>
        public string SettingsFolder
        {
            get
            {
                string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), ProductNameNoVersion);
                Directory.CreateDirectory(folder);
                return folder;
            }
        }

        /// <summary>
        /// Registers the customer involvement program's service; null means the application
        /// takes part with none.
        /// </summary>
        public void RegisterCIPService(object service)
        {
            m_cipService = service;
        }

        public virtual void Initialize()
        {
        }

        /// <summary>The connection to the vault the application works on, if any.</summary>
        public virtual Connection GetVdfConnection()
        {
            return null;
        }

        protected virtual void OnInitialActivate(EventArgs e)
        {
        }

        protected virtual void OnApplicationExit(EventArgs e)
        {
        }

        protected virtual void OnProductVersionChanged(VersionChangeInfo versionchangeinfo)
        {
        }

        public virtual void ShowAboutDialog()
        {
        }

        /// <summary>
        /// Initializes the application, builds the shell's window and runs it until it is closed.
        /// </summary>
        public void Run()
        {
            System.Windows.Forms.Application.EnableVisualStyles();
            Initialize();
            CheckProductVersion();

            m_explorerForm = new ExplorerForm(this);
            m_explorerForm.Text = m_title;
            MainForm = m_explorerForm;
            if (ShellWindowLoaded != null)
                ShellWindowLoaded(this, EventArgs.Empty);

            bool activated = false;
            m_explorerForm.Shown += (sender, e) =>
            {
                if (activated)
                    return;
                activated = true;
                OnInitialActivate(EventArgs.Empty);
            };
            System.Windows.Forms.Application.Run(m_explorerForm);
            OnApplicationExit(EventArgs.Empty);
        }

        /// <summary>Closes the shell's window, which ends Run.</summary>
        public void Exit()
        {
            if (m_explorerForm != null)
                m_explorerForm.Close();
            System.Windows.Forms.Application.Exit();
        }

        /// <summary>
        /// Compares this run's versions with the last run's, kept in the settings folder, and
        /// reports what changed.
        /// </summary>
        private void CheckProductVersion()
        {
            Version environment = (Assembly.GetEntryAssembly() ?? GetType().Assembly).GetName().Version;
            Version library = typeof(ApplicationClass).Assembly.GetName().Version;
            string file = Path.Combine(SettingsFolder, "Versions.txt");

            string[] last = File.Exists(file) ? File.ReadAllLines(file) : new string[0];
            File.WriteAllLines(file, new[] { environment.ToString(), library.ToString() });
            if (last.Length < 2)
                return;

            var changes = Compare(new Version(last[0]), environment, VersionChangeInfo.Change.EnvironmentMajor, VersionChangeInfo.Change.EnvironmentMinor)
                | Compare(new Version(last[1]), library, VersionChangeInfo.Change.LibraryMajor, VersionChangeInfo.Change.LibraryMinor);
            if (changes != VersionChangeInfo.Change.None)
                OnProductVersionChanged(new VersionChangeInfo(changes));
        }

        private static VersionChangeInfo.Change Compare(Version last, Version now, VersionChangeInfo.Change major, VersionChangeInfo.Change minor)
        {
            if (last.Major != now.Major)
                return major | minor;
            return last.Minor != now.Minor ? minor : VersionChangeInfo.Change.None;
        }
    }

    /// <summary>The application that runs the shell of this process, and the shell's shared services.</summary>
    public class ExplorerApp
    {
        private static readonly ExplorerApp s_instance = new ExplorerApp();
        private static readonly PropertyManager s_propertyManager = new PropertyManager();
        private static readonly ExplorerShortcutMgr s_shortcutMgr = new ExplorerShortcutMgr();

        private ExplorerApp()
        {
        }

        public static ExplorerApp Instance
        {
            get { return s_instance; }
        }

        public static ApplicationClass Application { get; internal set; }

        /// <summary>The property definitions of each kind of object the shell shows.</summary>
        public static PropertyManager PropertyManager
        {
            get { return s_propertyManager; }
        }

        /// <summary>The user's shortcuts.</summary>
        public static ExplorerShortcutMgr ShortcutMgr
        {
            get { return s_shortcutMgr; }
        }

        /// <summary>The application's title, for the shell's messages.</summary>
        public string Title
        {
            get { return Application != null ? Application.Title : string.Empty; }
        }
    }

    /// <summary>Keeps one property provider per kind of explorer object.</summary>
    public class PropertyManager
    {
        private readonly Dictionary<Type, Connectivity.Common.PropertyProvider> m_providers = new Dictionary<Type, Connectivity.Common.PropertyProvider>();

        /// <summary>
        /// The provider of the object class given, made from its registered explorer type (which
        /// provides the definitions and values); null when no type is registered for it.
        /// </summary>
        public Connectivity.Common.PropertyProvider GetProviderCache(Type objectType)
        {
            lock (m_providers)
            {
                Connectivity.Common.PropertyProvider provider;
                if (m_providers.TryGetValue(objectType, out provider))
                    return provider;
                IExplorerObjectType type = Application != null ? Application.ExplorerTypeManager[objectType] : null;
                if (type == null)
                    return null;
                List<IExplorerObjectType> types = Application.ExplorerTypeManager.GetTypes(type.Type);
                provider = new Connectivity.Common.PropertyProvider(objectType) { DefinitionProvider = types.Count > 1 ? new DefinitionUnion(types) : (object)type, ValueProvider = type };
                m_providers[objectType] = provider;
                return provider;
            }
        }

        private static ApplicationClass Application
        {
            get { return ExplorerApp.Application; }
        }

        /// <summary>The definitions of every type registered for a class, the first registered first.</summary>
        private class DefinitionUnion : PropertyProvider.IPropertyDefinitionProvider
        {
            private readonly List<IExplorerObjectType> m_types;

            public DefinitionUnion(List<IExplorerObjectType> types)
            {
                m_types = types;
            }

            public Request.Foundation.Currency.PropertyDefinitionDictionary LoadDefinitions()
            {
                var definitions = new Request.Foundation.Currency.PropertyDefinitionDictionary();
                foreach (PropertyProvider.IPropertyDefinitionProvider type in m_types.OfType<PropertyProvider.IPropertyDefinitionProvider>())
                    foreach (Request.Foundation.Currency.PropertyDefinition definition in type.LoadDefinitions().Values)
                        definitions.Add(definition);
                return definitions;
            }
        }
    }

    /// <summary>The explorer object types of an application, by the class of their objects.</summary>
    public class ExplorerTypeManager
    {
        private readonly Dictionary<Type, IExplorerObjectType> m_types = new Dictionary<Type, IExplorerObjectType>();
        private readonly Dictionary<Type, List<IExplorerObjectType>> m_allTypes = new Dictionary<Type, List<IExplorerObjectType>>();

        /// <summary>Registers the type for its class; a class may have several, whose property definitions it has together.</summary>
        public static void Register(ApplicationClass application, IExplorerObjectType objectType)
        {
            application.ExplorerTypeManager.m_types[objectType.Type] = objectType;
            List<IExplorerObjectType> types;
            if (!application.ExplorerTypeManager.m_allTypes.TryGetValue(objectType.Type, out types))
                application.ExplorerTypeManager.m_allTypes[objectType.Type] = types = new List<IExplorerObjectType>();
            types.Add(objectType);
        }

        /// <summary>Every type registered for the class, the first registered first.</summary>
        internal List<IExplorerObjectType> GetTypes(Type type)
        {
            List<IExplorerObjectType> types;
            return m_allTypes.TryGetValue(type, out types) ? types : new List<IExplorerObjectType>();
        }

        /// <summary>The type registered for the class given or its nearest base; null if none.</summary>
        public IExplorerObjectType this[Type type]
        {
            get
            {
                for (Type t = type; t != null; t = t.BaseType)
                {
                    IExplorerObjectType objectType;
                    if (m_types.TryGetValue(t, out objectType))
                        return objectType;
                }
                return null;
            }
        }
    }
}
