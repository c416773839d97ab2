using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

using Connectivity.ClientShared.VaultManager;
using Connectivity.Common;
using Connectivity.Request.Foundation.Currency;

namespace Connectivity.Explorer.Framework
{
    /// <summary>
    /// What the property pane shows of a selected object: the object, the values its provider
    /// loaded and the properties whose values break their policies.
    /// </summary>
    public abstract class VerticalGridBoundObject
    {
        private readonly Dictionary<PropertyDefinition, object> m_values = new Dictionary<PropertyDefinition, object>();

        protected VerticalGridBoundObject(object boundObject)
        {
            BoundObject = boundObject;
        }

        public object BoundObject { get; private set; }

        /// <summary>The property definition ids whose values break their policies, as an IEnumerable of long; null for none.</summary>
        public object Failures { get; set; }

        /// <summary>The values loaded, by definition.</summary>
        public IDictionary<PropertyDefinition, object> Values
        {
            get { return m_values; }
        }
    }

    /// <summary>A group of the selected objects that the pane shows together, such as the items of one category.</summary>
    public class WildcardListItem
    {
        public WildcardListItem(string text, List<VerticalGridBoundObject> boundObjects)
        {
            Text = text;
            BoundObjects = boundObjects;
        }

        public string Text { get; private set; }
        public List<VerticalGridBoundObject> BoundObjects { get; private set; }

        public override string ToString()
        {
            return Text;
        }
    }

    /// <summary>Gives the property pane the properties of a kind of object; modules register one per object class in CommonApp.Services.</summary>
    public interface IVerticalGridProvider
    {
        VerticalGridBoundObject GetBoundObject(object explorerObject);
        IList<WildcardListItem> GetWildcards(IList<VerticalGridBoundObject> boundObjects);
        bool CanEditProperties(IList<VerticalGridBoundObject> boundObjects);
        bool SupportsHeterogeneousEdits { get; }
        bool SupportsSelectedPropertyEditing { get; }
        void BulkLoadPropertyValues(IList<VerticalGridBoundObject> boundObjects, List<string> propertiesToIgnore, int maxObjectsPerRequest);
        void EditProperties(IList<VerticalGridBoundObject> boundObjects, List<PropertyDefinition> specificProperties);
    }

    /// <summary>
    /// The shell's property pane: the properties of the objects selected in the view (or in a window
    /// that provides the commands' context, such as the item form), through the providers registered
    /// for their classes; the shell has one where the application registers providers. With several objects, a list chooses the group
    /// shown and a property shows its value where all of them have it; the edit button edits them.
    /// </summary>
    public class PropertyPane : UserControl
    {
        private const int MaxObjectsPerRequest = 100;
        private readonly ComboBox m_groups = new ComboBox { Dock = DockStyle.Top, DropDownStyle = ComboBoxStyle.DropDownList };
        private readonly ListView m_properties = new ListView { Dock = DockStyle.Fill, View = View.Details, FullRowSelect = true, HeaderStyle = ColumnHeaderStyle.Nonclickable };
        private readonly Button m_edit = new Button { Dock = DockStyle.Bottom, Text = "Edit Properties...", Enabled = false };
        private IVerticalGridProvider m_provider;

        public PropertyPane()
        {
            m_properties.Columns.Add("Property", 130);
            m_properties.Columns.Add("Value", 150);
            m_groups.SelectedIndexChanged += (sender, e) => ShowGroup();
            m_edit.Click += (sender, e) => EditSelected();
            Controls.Add(m_properties);
            Controls.Add(m_groups);
            Controls.Add(m_edit);
        }

        /// <summary>Shows the properties of the objects; nothing when no provider is registered for them.</summary>
        public void ShowObjects(IList<IExplorerObject> objects)
        {
            m_groups.Items.Clear();
            m_properties.Items.Clear();
            m_edit.Enabled = false;
            m_provider = objects.Count > 0 ? CommonApp.Instance.Services.Get<IVerticalGridProvider, Type>(objects[0].GetType()) : null;
            if (m_provider == null)
                return;
            try
            {
                List<VerticalGridBoundObject> bound = objects.Select(o => m_provider.GetBoundObject(o)).Where(b => b != null).ToList();
                if (bound.Count == 0)
                    return;
                m_provider.BulkLoadPropertyValues(bound, new List<string>(), MaxObjectsPerRequest);
                IList<WildcardListItem> groups = bound.Count > 1 ? m_provider.GetWildcards(bound) : new List<WildcardListItem>();
                if (groups.Count == 0)
                    groups = new List<WildcardListItem> { new WildcardListItem(string.Empty, bound) };
                foreach (WildcardListItem group in groups)
                    m_groups.Items.Add(group);
                m_groups.Visible = bound.Count > 1;
                m_groups.SelectedIndex = 0;
            }
            catch (Exception ex)
            {
                ManagerMessageBox.Show(ex);
            }
        }

        private WildcardListItem Group
        {
            get { return (WildcardListItem)m_groups.SelectedItem; }
        }

        /// <summary>The group's properties by display name; a value is shown where every object of the group has it, a failing one is marked.</summary>
        private void ShowGroup()
        {
            m_properties.Items.Clear();
            List<VerticalGridBoundObject> bound = Group.BoundObjects;
            foreach (PropertyDefinition definition in bound[0].Values.Keys.OrderBy(d => d.DisplayName, StringComparer.CurrentCultureIgnoreCase))
            {
                var values = bound.Select(b => b.Values.ContainsKey(definition) ? Convert.ToString(b.Values[definition]) : string.Empty).Distinct().ToList();
                bool failing = bound.Any(b => b.Failures is IEnumerable<long> && ((IEnumerable<long>)b.Failures).Contains(definition.Id));
                var row = new ListViewItem(new[] { definition.DisplayName, values.Count == 1 ? values[0] : "<varies>" }) { Tag = definition };
                if (failing)
                    row.ForeColor = Color.Red;
                m_properties.Items.Add(row);
            }
            m_edit.Enabled = m_provider.CanEditProperties(bound);
        }

        /// <summary>Edits the group's objects: the selected properties only, where the provider supports that.</summary>
        private void EditSelected()
        {
            List<PropertyDefinition> selected = m_provider.SupportsSelectedPropertyEditing
                ? m_properties.SelectedItems.Cast<ListViewItem>().Select(i => (PropertyDefinition)i.Tag).ToList() : new List<PropertyDefinition>();
            m_provider.EditProperties(Group.BoundObjects, selected.Count > 0 ? selected : null);
            ExplorerApp.Application.ExplorerForm.RefreshNavigationTreeAndViews();
        }
    }
}
