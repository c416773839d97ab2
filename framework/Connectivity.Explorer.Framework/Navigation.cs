using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

using Connectivity.ClientShared.VaultManager;
using Connectivity.Common;

namespace Connectivity.Explorer.Framework
{
    /// <summary>
    /// The navigation pane: groups of panels, each panel hosting an explorer control such as a
    /// tree. Panels show in their sort order; all but the last take their share of the height.
    /// </summary>
    public class NavigationControl : Panel, IExplorerControl
    {
        public class NavigationGroup
        {
            private readonly NavigationControl m_owner;

            internal NavigationGroup(NavigationControl owner, string name, string text, object image)
            {
                m_owner = owner;
                Name = name;
                Text = text;
                Image = image as Image;
            }

            public string Name { get; private set; }
            public string Text { get; private set; }
            public Image Image { get; private set; }
            internal readonly List<NavigationPanel> Panels = new List<NavigationPanel>();

            /// <summary>Adds a panel; heightPercent is its share of the pane's height.</summary>
            public NavigationPanel AddPanel(string name, IExplorerControl control, string text, int sortOrder, int heightPercent)
            {
                var panel = new NavigationPanel(name, control, text, sortOrder, heightPercent);
                Panels.Add(panel);
                m_owner.LayoutPanels();
                return panel;
            }
        }

        public class NavigationPanel
        {
            internal NavigationPanel(string name, IExplorerControl control, string text, int sortOrder, int heightPercent)
            {
                Name = name;
                Control = control;
                Text = text;
                SortOrder = sortOrder;
                HeightPercent = heightPercent;
            }

            public string Name { get; private set; }
            public IExplorerControl Control { get; private set; }
            public string Text { get; private set; }
            public int SortOrder { get; private set; }
            public int HeightPercent { get; private set; }
        }

        private readonly ExplorerForm m_form;
        private readonly List<NavigationGroup> m_groups = new List<NavigationGroup>();

        internal NavigationControl(ExplorerForm form)
        {
            m_form = form;
            Dock = DockStyle.Fill;
        }

        internal ExplorerForm Form
        {
            get { return m_form; }
        }

        public NavigationGroup AddGroup(string name, string text, object image)
        {
            var group = new NavigationGroup(this, name, text, image);
            m_groups.Add(group);
            LayoutPanels();
            return group;
        }

        public void RemoveAllGroups()
        {
            foreach (NavigationPanel panel in m_groups.SelectMany(g => g.Panels))
                panel.Control.Deactivate();
            m_groups.Clear();
            LayoutPanels();
        }

        /// <summary>Reads every tree of the pane again from its objects.</summary>
        public void RefreshControl()
        {
            foreach (NavigationPanel panel in m_groups.SelectMany(g => g.Panels))
            {
                var tree = panel.Control as ExplorerTreeView;
                if (tree != null)
                    tree.RefreshTree();
            }
        }

        private void LayoutPanels()
        {
            SuspendLayout();
            Controls.Clear();
            List<NavigationPanel> panels = m_groups.SelectMany(g => g.Panels).OrderBy(p => p.SortOrder).ToList();
            for (int i = 0; i < panels.Count; i++)
            {
                var host = new Panel();
                if (!string.IsNullOrEmpty(panels[i].Text))
                    host.Controls.Add(new Label { Text = panels[i].Text, Dock = DockStyle.Top, Height = 20, Font = new Font(Font, FontStyle.Bold) });
                Control content = panels[i].Control.Control;
                content.Dock = DockStyle.Fill;
                host.Controls.Add(content);
                content.BringToFront();
                if (i == panels.Count - 1)
                    host.Dock = DockStyle.Fill;
                else
                {
                    host.Dock = DockStyle.Top;
                    host.Height = Math.Max(40, Height * panels[i].HeightPercent / 100);
                }
                Controls.Add(host);
                host.BringToFront();
            }
            ResumeLayout();
        }

        #region IExplorerControl Members

        public void Activate(IExplorerObject activator)
        {
        }

        public void Deactivate()
        {
        }

        public CommandProviderSet CommandProviders
        {
            get { return null; }
        }

        Control IExplorerControl.Control
        {
            get { return this; }
        }

        public ICustomizer Customizer
        {
            get { return null; }
        }

        public ISelectionProvider SelectionProvider
        {
            get { return null; }
        }

        public ExplorerSelectionSet SelectionSet
        {
            get { return null; }
        }

        /// <summary>Selects the object in the first tree of the pane that shows it.</summary>
        public void SetSelection(IExplorerObject selection, SetSelectionCallback callback)
        {
            foreach (NavigationPanel panel in m_groups.SelectMany(g => g.Panels))
            {
                var tree = panel.Control as ExplorerTreeView;
                if (tree != null && tree.Select(selection))
                {
                    if (callback != null)
                        callback(selection);
                    return;
                }
            }
        }

        #endregion
    }

    /// <summary>
    /// A tree of explorer nodes from a treenode provider. Children are read when a node is first
    /// expanded; the selected node is shown in the shell's view and gets its type's context menu.
    /// </summary>
    public class ExplorerTreeView : IExplorerControl
    {
        private readonly ITreenodeProvider m_provider;
        private readonly TreeView m_tree = new TreeView { HideSelection = false, ImageList = new ImageList() };
        private IExplorerTreenode m_root;

        public ExplorerTreeView(ITreenodeProvider provider)
        {
            m_provider = provider;
            m_tree.ImageList.ColorDepth = ColorDepth.Depth32Bit;
            m_tree.BeforeExpand += (sender, e) => LoadChildren(e.Node);
            m_tree.AfterSelect += (sender, e) => OnSelect(e.Node);
            m_tree.NodeMouseClick += OnNodeMouseClick;
        }

        /// <summary>Builds the tree from the provider's root and selects the root.</summary>
        public void Activate(IExplorerObject activator)
        {
            m_root = m_provider.GetRootnode();
            m_tree.Nodes.Clear();
            if (m_root == null)
                return;
            TreeNode root = CreateNode(m_root);
            m_tree.Nodes.Add(root);
            root.Expand();
            m_tree.SelectedNode = root;
        }

        /// <summary>
        /// Refreshes the root and reads every expanded node's children again, keeping what was
        /// expanded and selected.
        /// </summary>
        internal void RefreshTree()
        {
            if (m_root == null)
                return;
            List<string> selectedPath = PathOf(m_tree.SelectedNode);
            try
            {
                m_root.RefreshState();
            }
            catch (Exception ex)
            {
                ManagerMessageBox.Show(ex);
            }

            m_tree.BeginUpdate();
            TreeNode root = m_tree.Nodes[0];
            UpdateNode(root, m_root);
            Reload(root);
            m_tree.EndUpdate();

            TreeNode selected = Find(root, selectedPath) ?? root;
            if (m_tree.SelectedNode != selected)
                m_tree.SelectedNode = selected;
        }

        private void Reload(TreeNode node)
        {
            if (!node.IsExpanded)
            {
                ResetChildren(node);
                return;
            }
            var expanded = new HashSet<string>(node.Nodes.Cast<TreeNode>().Where(n => n.IsExpanded).Select(n => n.Text));
            LoadChildren(node, true);
            foreach (TreeNode child in node.Nodes)
            {
                if (expanded.Contains(child.Text))
                {
                    child.Expand();
                    Reload(child);
                }
            }
        }

        private TreeNode CreateNode(IExplorerTreenode obj)
        {
            var node = new TreeNode();
            UpdateNode(node, obj);
            ResetChildren(node);
            return node;
        }

        private void UpdateNode(TreeNode node, IExplorerTreenode obj)
        {
            node.Tag = obj;
            node.Text = obj.DisplayName;
            ImageInfo image = obj.GetImage();
            if (image != null && image.Image != null)
            {
                if (!m_tree.ImageList.Images.ContainsKey(image.Key))
                    m_tree.ImageList.Images.Add(image.Key, image.Image);
                node.ImageKey = node.SelectedImageKey = image.Key;
            }
        }

        /// <summary>A node that has children gets a placeholder until it is expanded.</summary>
        private static void ResetChildren(TreeNode node)
        {
            node.Nodes.Clear();
            var obj = (IExplorerTreenode)node.Tag;
            bool hasChildren;
            try
            {
                hasChildren = obj.HasChildren;
            }
            catch
            {
                hasChildren = false;
            }
            if (hasChildren)
                node.Nodes.Add(new TreeNode { Tag = null });
        }

        private void LoadChildren(TreeNode node, bool force = false)
        {
            if (!force && (node.Nodes.Count != 1 || node.Nodes[0].Tag != null))
                return;
            var obj = (IExplorerTreenode)node.Tag;
            node.Nodes.Clear();
            ArrayList children;
            try
            {
                children = obj.GetChildren();
            }
            catch (Exception ex)
            {
                ManagerMessageBox.Show(ex);
                return;
            }
            if (children == null)
                return;
            IEnumerable<IExplorerTreenode> nodes = children.OfType<IExplorerTreenode>();
            if (obj.SortChildren)
                nodes = nodes.OrderBy(n => n.DisplayName, StringComparer.CurrentCultureIgnoreCase);
            foreach (IExplorerTreenode child in nodes.ToList())
                node.Nodes.Add(CreateNode(child));
        }

        private void OnSelect(TreeNode node)
        {
            ExplorerForm form = ExplorerApp.Application.ExplorerForm;
            if (form != null)
                form.OnNavigationSelection(node != null ? node.Tag as IExplorerObject : null);
        }

        private void OnNodeMouseClick(object sender, TreeNodeMouseClickEventArgs e)
        {
            if (e.Button != MouseButtons.Right || e.Node.Tag == null)
                return;
            m_tree.SelectedNode = e.Node;
            CommonApp.Instance.ContextManager.ShowContextMenu(e.Node.Tag.GetType(), m_tree, e.Location);
        }

        private static List<string> PathOf(TreeNode node)
        {
            var path = new List<string>();
            for (; node != null; node = node.Parent)
                path.Insert(0, node.Text);
            return path;
        }

        /// <summary>The node at the path of display names, or the deepest one that is still there.</summary>
        private TreeNode Find(TreeNode root, List<string> path)
        {
            TreeNode node = root;
            for (int i = 1; i < path.Count; i++)
            {
                LoadChildren(node);
                TreeNode next = node.Nodes.Cast<TreeNode>().FirstOrDefault(n => n.Text == path[i]);
                if (next == null)
                    break;
                node = next;
            }
            return node;
        }

        #region IExplorerControl Members

        public void Deactivate()
        {
        }

        public CommandProviderSet CommandProviders
        {
            get { return null; }
        }

        public Control Control
        {
            get { return m_tree; }
        }

        public ICustomizer Customizer
        {
            get { return null; }
        }

        public ISelectionProvider SelectionProvider
        {
            get { return null; }
        }

        public ExplorerSelectionSet SelectionSet
        {
            get
            {
                TreeNode node = m_tree.SelectedNode;
                return new ExplorerSelectionSet(node != null ? node.Tag as IExplorerObject : null);
            }
        }

        public void SetSelection(IExplorerObject selection, SetSelectionCallback callback)
        {
            if (Select(selection) && callback != null)
                callback(selection);
        }

        public void Refresh()
        {
            RefreshTree();
        }

        /// <summary>Selects the node of the object, looking through the root's expanded levels and its children; false if none shows it.</summary>
        internal bool Select(IExplorerObject selection)
        {
            if (m_tree.Nodes.Count == 0 || selection == null)
                return false;
            var pending = new Queue<TreeNode>(new[] { m_tree.Nodes[0] });
            while (pending.Count > 0)
            {
                TreeNode node = pending.Dequeue();
                if (selection.Equals(node.Tag))
                {
                    m_tree.SelectedNode = node;
                    return true;
                }
                if (node == m_tree.Nodes[0] || node.IsExpanded)
                {
                    LoadChildren(node);
                    foreach (TreeNode child in node.Nodes)
                        pending.Enqueue(child);
                }
            }
            return false;
        }

        #endregion
    }
}
