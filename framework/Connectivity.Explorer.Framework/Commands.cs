using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Resources;
using System.Windows.Forms;
using System.Xml;

using Connectivity.Common;

namespace Connectivity.Explorer.Framework
{
    /// <summary>
    /// A command of the shell's menus, toolbars and context menus. OnUpdate decides whether it is
    /// shown and enabled for the current selection; OnExecute carries it out.
    /// </summary>
    public abstract class ExplorerCommand
    {
        public class CommandState
        {
            public bool Visible { get; set; }
            public bool Enabled { get; set; }
            public bool Checked { get; set; }
        }

        public virtual void OnExecute(ExplorerCommandContext context)
        {
        }

        public virtual void OnUpdate(ExplorerCommandContext context, ref CommandState commandState)
        {
        }

        /// <summary>Carries the command out on the shell's current selection, then shows what it changed.</summary>
        public void Execute()
        {
            ExplorerCommandContext context = ExplorerCommandContext.Current();
            OnExecute(context);
            ApplicationClass app = ExplorerApp.Application;
            if (app != null && app.ExplorerForm != null)
                app.ExplorerForm.ApplyChanges(context.ChangeList);
        }

        /// <summary>
        /// Asks the command for its state on the shell's current selection; resetState first
        /// makes the state visible and enabled.
        /// </summary>
        public void Update(ref CommandState commandState, bool resetState)
        {
            if (commandState == null)
                commandState = new CommandState();
            if (resetState)
            {
                commandState.Visible = true;
                commandState.Enabled = true;
                commandState.Checked = false;
            }
            OnUpdate(ExplorerCommandContext.Current(), ref commandState);
        }
    }

    /// <summary>The selections a command works on.</summary>
    public class ExplorerCommandContext
    {
        public ExplorerCommandContext(ExplorerSelectionSet navSelectionSet, ExplorerSelectionSet currentSelectionSet)
        {
            NavSelectionSet = navSelectionSet;
            CurrentSelectionSet = currentSelectionSet;
            ChangeList = new ChangeList();
        }

        /// <summary>What the command added and changed, for the shell to show once it is done.</summary>
        public ChangeList ChangeList { get; private set; }

        /// <summary>The focused control of the active window when the command was chosen.</summary>
        public object ActiveControl { get; internal set; }

        /// <summary>The selection of the navigation tree.</summary>
        public ExplorerSelectionSet NavSelectionSet { get; private set; }

        /// <summary>
        /// The selection of the active view while it has the focus (null when it keeps none), or
        /// of the tree.
        /// </summary>
        public ExplorerSelectionSet CurrentSelectionSet { get; private set; }

        internal static ExplorerCommandContext Current()
        {
            ApplicationClass app = ExplorerApp.Application;
            if (app == null || app.ExplorerForm == null)
                return new ExplorerCommandContext(new ExplorerSelectionSet(), new ExplorerSelectionSet());
            return app.ExplorerForm.CreateCommandContext();
        }
    }

    /// <summary>The objects a command added or changed.</summary>
    public class ChangeList
    {
        private readonly ArrayList m_additions = new ArrayList();
        private readonly ArrayList m_updates = new ArrayList();

        public ICollection Additions
        {
            get { return m_additions; }
        }

        public ICollection Updates
        {
            get { return m_updates; }
        }

        /// <summary>An object added, under the parent given (null: where the view shows it).</summary>
        public void OnAddition(IExplorerObject added, IExplorerObject parent)
        {
            m_additions.Add(added);
        }

        /// <summary>An object changed; reload asks the view to read it from the server again.</summary>
        public void OnUpdate(IExplorerObject updated, bool reload)
        {
            m_updates.Add(updated);
        }
    }

    /// <summary>Shows a help topic, or a web page, of a product.</summary>
    public class HelpCommand : ExplorerCommand
    {
        private readonly string m_productName;
        private readonly string m_topic;

        public HelpCommand(string productName, string topicOrUrl)
        {
            m_productName = productName;
            m_topic = topicOrUrl;
        }

        public override void OnExecute(ExplorerCommandContext context)
        {
            if (CommonApp.Instance.HelpRequested_New != null)
                CommonApp.Instance.HelpRequested_New(m_productName, m_topic);
        }

        public override void OnUpdate(ExplorerCommandContext context, ref CommandState commandState)
        {
            commandState.Visible = true;
            commandState.Enabled = !string.IsNullOrEmpty(m_topic);
        }
    }

    /// <summary>
    /// The commands, menus and toolbars of an application, read from the XML configurations its
    /// modules embed:
    /// &lt;CommandConfiguration resources="base name of the texts"&gt;
    ///   &lt;Command id="…" class="full class name" textKey="text resource" text="literal" image="FrameworkImages id"/&gt;
    ///   &lt;Menu id="MainMenu|…ContextMenu"&gt; &lt;Menu text="…"&gt; &lt;Item command="…"/&gt; &lt;Separator/&gt; &lt;/Menu&gt; &lt;/Menu&gt;
    ///   &lt;Toolbar id="…"&gt; &lt;Item command="…"/&gt; &lt;/Toolbar&gt;
    /// &lt;/CommandConfiguration&gt;
    /// </summary>
    public class CommandConfiguration
    {
        internal class CommandDefinition
        {
            public string Id;
            public string ClassName;
            public Assembly Assembly;
            public string Text;
            public string Image;
            private ExplorerCommand m_command;

            /// <summary>One instance per command, created on first use.</summary>
            public ExplorerCommand Command
            {
                get
                {
                    if (m_command == null)
                    {
                        Type type = Assembly.GetType(ClassName) ?? Type.GetType(ClassName);
                        if (type == null)
                            throw new TypeLoadException("The command class '" + ClassName + "' of command '" + Id + "' was not found.");
                        m_command = (ExplorerCommand)Activator.CreateInstance(type);
                    }
                    return m_command;
                }
            }
        }

        /// <summary>A menu, a toolbar or a separator (no text, no items, no command).</summary>
        internal class MenuDefinition
        {
            public string Text;
            public string CommandId;
            public bool IsSeparator;
            public readonly List<MenuDefinition> Items = new List<MenuDefinition>();
        }

        internal readonly Dictionary<string, CommandDefinition> Commands = new Dictionary<string, CommandDefinition>();
        internal readonly Dictionary<string, MenuDefinition> Menus = new Dictionary<string, MenuDefinition>();
        internal readonly Dictionary<string, MenuDefinition> Toolbars = new Dictionary<string, MenuDefinition>();

        /// <summary>Adds the configuration embedded in the assembly under the name given.</summary>
        public void LoadResourceConfiguration(Assembly assembly, string resourceName)
        {
            using (Stream stream = assembly.GetManifestResourceStream(resourceName))
            {
                if (stream == null)
                    throw new FileNotFoundException("The command configuration '" + resourceName + "' is not embedded in " + assembly.GetName().Name + ".");
                var doc = new XmlDocument();
                doc.Load(stream);
                Load(doc.DocumentElement, assembly);
            }
        }

        private void Load(XmlElement root, Assembly assembly)
        {
            string resources = root.GetAttribute("resources");
            ResourceManager texts = resources.Length > 0 ? new ResourceManager(resources, assembly) : null;

            foreach (XmlElement element in root.SelectNodes("Command"))
            {
                Commands[element.GetAttribute("id")] = new CommandDefinition
                {
                    Id = element.GetAttribute("id"),
                    ClassName = element.GetAttribute("class"),
                    Assembly = assembly,
                    Text = Text(element, texts),
                    Image = element.GetAttribute("image")
                };
            }
            foreach (XmlElement element in root.SelectNodes("Menu"))
                Merge(Menus, element, texts);
            foreach (XmlElement element in root.SelectNodes("Toolbar"))
                Merge(Toolbars, element, texts);
        }

        private static string Text(XmlElement element, ResourceManager texts)
        {
            string key = element.GetAttribute("textKey");
            if (key.Length > 0 && texts != null)
                return texts.GetString(key) ?? key;
            return element.GetAttribute("text");
        }

        /// <summary>A menu loaded twice under one id gets the items of both, in load order.</summary>
        private static void Merge(Dictionary<string, MenuDefinition> menus, XmlElement element, ResourceManager texts)
        {
            string id = element.GetAttribute("id");
            MenuDefinition menu;
            if (!menus.TryGetValue(id, out menu))
                menus[id] = menu = new MenuDefinition();
            ReadItems(menu, element, texts);
        }

        private static void ReadItems(MenuDefinition menu, XmlElement element, ResourceManager texts)
        {
            foreach (XmlNode node in element.ChildNodes)
            {
                var child = node as XmlElement;
                if (child == null)
                    continue;
                if (child.Name == "Separator")
                    menu.Items.Add(new MenuDefinition { IsSeparator = true });
                else if (child.Name == "Item")
                    menu.Items.Add(new MenuDefinition { CommandId = child.GetAttribute("command") });
                else if (child.Name == "Menu")
                {
                    // a sub-menu with the same text as one already there adds to it
                    string text = Text(child, texts);
                    MenuDefinition sub = menu.Items.Find(m => m.CommandId == null && !m.IsSeparator && m.Text == text);
                    if (sub == null)
                        menu.Items.Add(sub = new MenuDefinition { Text = text });
                    ReadItems(sub, child, texts);
                }
            }
        }
    }

    /// <summary>A context menu built from a command configuration.</summary>
    public class ExplorerContextMenu
    {
        internal ExplorerContextMenu(ContextMenuStrip menu)
        {
            Menu = menu;
        }

        public ContextMenuStrip Menu { get; private set; }
    }

    /// <summary>
    /// Builds the shell's menus from the command configuration and keeps every menu item in step
    /// with its command's state.
    /// </summary>
    public class CommandManager
    {
        private readonly List<KeyValuePair<ToolStripItem, ExplorerCommand>> m_items = new List<KeyValuePair<ToolStripItem, ExplorerCommand>>();

        /// <summary>Builds the context menu of the id given.</summary>
        public static ExplorerContextMenu CreateContextMenu(ExplorerForm form, CommandConfiguration configuration, string menuId)
        {
            var strip = new ContextMenuStrip();
            CommandConfiguration.MenuDefinition menu;
            if (configuration.Menus.TryGetValue(menuId, out menu))
                form.CommandManager.AddItems(strip.Items, menu, configuration);
            strip.Opening += (sender, e) => form.CommandManager.UpdateItems(strip.Items);
            return new ExplorerContextMenu(strip);
        }

        /// <summary>Fills a menu bar from the configuration's menu of the id given.</summary>
        internal void BuildMenu(MenuStrip menuStrip, CommandConfiguration configuration, string menuId)
        {
            CommandConfiguration.MenuDefinition menu;
            if (!configuration.Menus.TryGetValue(menuId, out menu))
                return;
            AddItems(menuStrip.Items, menu, configuration);
        }

        /// <summary>Fills a toolbar from the configuration's toolbar of the id given.</summary>
        internal void BuildToolbar(ToolStrip toolStrip, CommandConfiguration configuration, string toolbarId)
        {
            CommandConfiguration.MenuDefinition toolbar;
            if (!configuration.Toolbars.TryGetValue(toolbarId, out toolbar))
                return;
            foreach (CommandConfiguration.MenuDefinition entry in toolbar.Items)
            {
                if (entry.IsSeparator)
                {
                    toolStrip.Items.Add(new ToolStripSeparator());
                    continue;
                }
                CommandConfiguration.CommandDefinition command;
                if (entry.CommandId == null || !configuration.Commands.TryGetValue(entry.CommandId, out command))
                    continue;
                var button = new ToolStripButton(command.Text, Image(command)) { DisplayStyle = ToolStripItemDisplayStyle.ImageAndText };
                Bind(button, command);
                toolStrip.Items.Add(button);
            }
        }

        private void AddItems(ToolStripItemCollection items, CommandConfiguration.MenuDefinition menu, CommandConfiguration configuration)
        {
            foreach (CommandConfiguration.MenuDefinition entry in menu.Items)
            {
                if (entry.IsSeparator)
                {
                    items.Add(new ToolStripSeparator());
                }
                else if (entry.CommandId == null)
                {
                    var sub = new ToolStripMenuItem(entry.Text);
                    AddItems(sub.DropDownItems, entry, configuration);
                    sub.DropDownOpening += (sender, e) => UpdateItems(sub.DropDownItems);
                    items.Add(sub);
                }
                else
                {
                    CommandConfiguration.CommandDefinition command;
                    if (!configuration.Commands.TryGetValue(entry.CommandId, out command))
                        continue;
                    var item = new ToolStripMenuItem(command.Text, Image(command));
                    Bind(item, command);
                    items.Add(item);
                }
            }
        }

        private static System.Drawing.Image Image(CommandConfiguration.CommandDefinition command)
        {
            FrameworkImages.ImageIds16 id;
            return Enum.TryParse(command.Image, out id) ? FrameworkImages.GetImage(id) : null;
        }

        private void Bind(ToolStripItem item, CommandConfiguration.CommandDefinition command)
        {
            ExplorerCommand instance = command.Command;
            item.Click += (sender, e) =>
            {
                try
                {
                    instance.Execute();
                }
                catch (Exception ex)
                {
                    Connectivity.ClientShared.VaultManager.ManagerMessageBox.Show(ex);
                }
                UpdateItems();
            };
            m_items.Add(new KeyValuePair<ToolStripItem, ExplorerCommand>(item, instance));
        }

        /// <summary>Shows, enables and checks every menu item as its command's state says.</summary>
        public void UpdateItems()
        {
            foreach (var pair in m_items.ToArray())
            {
                if (pair.Key.IsDisposed)
                    m_items.Remove(pair);
                else
                    Update(pair.Key, pair.Value);
            }
        }

        private void UpdateItems(ToolStripItemCollection items)
        {
            foreach (var pair in m_items)
                if (items.Contains(pair.Key))
                    Update(pair.Key, pair.Value);
        }

        private static void Update(ToolStripItem item, ExplorerCommand command)
        {
            var state = new ExplorerCommand.CommandState();
            try
            {
                command.Update(ref state, true);
            }
            catch
            {
                state.Enabled = false;
            }
            item.Visible = state.Visible;
            item.Enabled = state.Enabled;
            var menuItem = item as ToolStripMenuItem;
            if (menuItem != null)
                menuItem.Checked = state.Checked;
        }
    }
}

namespace Connectivity.Explorer.Framework
{
    /// <summary>Shows the application's about box.</summary>
    public class AboutCommand : ExplorerCommand
    {
        public override void OnExecute(ExplorerCommandContext context)
        {
            ExplorerApp.Application.ShowAboutDialog();
        }

        public override void OnUpdate(ExplorerCommandContext context, ref CommandState commandState)
        {
            commandState.Visible = true;
            commandState.Enabled = true;
        }
    }

    /// <summary>Closes the application.</summary>
    public class ExitCommand : ExplorerCommand
    {
        public override void OnExecute(ExplorerCommandContext context)
        {
            ExplorerApp.Application.Exit();
        }

        public override void OnUpdate(ExplorerCommandContext context, ref CommandState commandState)
        {
            commandState.Visible = true;
            commandState.Enabled = true;
        }
    }
}
