using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

using Connectivity.Application.VaultBase;
using Connectivity.Common;
using Connectivity.Explorer.Framework;
using Connectivity.Request.Foundation.Currency;
using Connectivity.Services.Item;

namespace Connectivity.Explorer.Document.Dialogs
{
    /// <summary>
    /// Finds the vault's items by the value of one of their properties (or of any property) and
    /// shows them as the explorer objects of the search provider's class; in selection mode, OK
    /// returns the objects picked in the results.
    /// </summary>
    public class AdvancedSearchForm : ExplorerDialog
    {
        /// <summary>
        /// The first choice is this plain string, not a DefinitionChoice, so Find searches all
        /// properties when it is picked.
        /// </summary>
        private const string AnyProperty = "(any property)";
        private readonly bool m_latestOnly;
        private readonly ComboBox m_property = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 180 };
        private readonly ComboBox m_operator = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 90 };
        private readonly TextBox m_value = new TextBox { Width = 180 };
        private readonly ListView m_results = new ListView { Dock = DockStyle.Fill, View = View.Details, FullRowSelect = true, HideSelection = false };
        private PropertyProvider m_provider;

        /// <param name="selectObjects">Whether the form returns the objects picked (OK and Cancel) or only shows them (Close).</param>
        /// <param name="latestOnly">Whether only the latest revision of each item is found.</param>
        public AdvancedSearchForm(bool selectObjects, bool latestOnly)
        {
            m_latestOnly = latestOnly;
            Text = "Find";
            Size = new Size(680, 420);
            StartPosition = FormStartPosition.CenterScreen;
            ShowInTaskbar = false;
            // The box holds the enum values themselves, so Find can cast SelectedItem back;
            // Contains is the default.
            m_operator.Items.AddRange(new object[] { SearchCondition.SearchOperatorType.Contains, SearchCondition.SearchOperatorType.Equals });
            m_operator.SelectedIndex = 0;
            m_results.Columns.Add("Name", 300);
            m_results.DoubleClick += (sender, e) =>
            {
                // Closes only when this is turned on and a row is picked.
                if (CloseOnDoubleClick && m_results.SelectedItems.Count > 0)
                {
                    DialogResult = DialogResult.OK;
                    Close();
                }
            };
            var find = new Button { Text = "Find Now", AutoSize = true };
            find.Click += (sender, e) => Find();
            // Enter runs the search rather than closing the form.
            AcceptButton = find;
            var conditions = new FlowLayoutPanel { Dock = DockStyle.Top, Height = 36, Padding = new Padding(4) };
            conditions.Controls.AddRange(new Control[] { m_property, m_operator, m_value, find });

            var buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, FlowDirection = FlowDirection.RightToLeft, Height = 40, Padding = new Padding(6) };
            if (selectObjects)
            {
                // The panel flows right to left, so Cancel sits at the right edge with OK to its
                // left. Close also answers Cancel.
                buttons.Controls.Add(new Button { Text = "Cancel", DialogResult = DialogResult.Cancel });
                buttons.Controls.Add(new Button { Text = "OK", DialogResult = DialogResult.OK });
            }
            else
                buttons.Controls.Add(new Button { Text = "Close", DialogResult = DialogResult.Cancel });
            // Added first so that, docked last, the list fills the room the top and bottom panels
            // leave.
            Controls.Add(m_results);
            Controls.Add(conditions);
            Controls.Add(buttons);
        }

        public bool MultiSelect
        {
            get { return m_results.MultiSelect; }
            set { m_results.MultiSelect = value; }
        }

        /// <summary>Whether double-clicking a result closes the form with OK.</summary>
        public bool CloseOnDoubleClick { get; set; }

        /// <summary>The results picked.</summary>
        public ExplorerSelectionSet SelectionSet
        {
            // Each row's Tag holds the explorer object Find made for it; nothing picked gives an
            // empty set.
            get { return new ExplorerSelectionSet(m_results.SelectedItems.Cast<ListViewItem>().Select(i => (IExplorerObject)i.Tag).ToArray()); }
        }

        /// <summary>The kind of object searched for: its properties are offered, and the results are its objects.</summary>
        public void SetInitialSearchProvider(PropertyProvider provider)
        {
            m_provider = provider;
            m_property.Items.Clear();
            m_property.Items.Add(AnyProperty);
            // Inactive and image properties are left out, and the rest are sorted by display name,
            // ignoring case, in the current culture.
            m_property.Items.AddRange(provider.Definitions.Values.Where(d => d.Active && d.DataType != PropertyDefinition.EDataType.Image)
                .OrderBy(d => d.DisplayName, StringComparer.CurrentCultureIgnoreCase).Select(d => new DefinitionChoice(d)).ToArray());
            // Must be called before Find, which builds results from m_provider's object type.
            m_property.SelectedIndex = 0;
        }

        private void Find()
        {
            var choice = m_property.SelectedItem as DefinitionChoice;
            var condition = new SearchCondition
            {
                PropertyDefinitionID = choice != null ? choice.Definition.Id : 0,
                PropSearchType = choice != null ? SearchCondition.PropertySearchType.SingleProperty : SearchCondition.PropertySearchType.AllProperties,
                SearchOperator = (long)(SearchCondition.SearchOperatorType)m_operator.SelectedItem,
                SearchText = m_value.Text
            };
            Cursor = Cursors.WaitCursor;
            try
            {
                var items = ConnectionManager.Instance.Connection.WebServiceManager.ItemService.FindItemsBySearchConditions(new[] { condition.ToWebService() }, null, m_latestOnly);
                m_results.BeginUpdate();
                // Each search replaces the earlier results.
                m_results.Items.Clear();
                foreach (var item in items)
                {
                    // The provider's object type must have a public constructor that takes an
                    // ItemRevision.
                    var found = (IExplorerObject)Activator.CreateInstance(m_provider.ObjectType, new ItemRevision(item));
                    m_results.Items.Add(new ListViewItem(found.Name) { Tag = found });
                }
                m_results.EndUpdate();
            }
            catch (Exception ex)
            {
                // A failed search is shown to the user and the form stays open; the finally block
                // restores the cursor.
                CommonMessageBox.Show(ex.Message, Text);
            }
            finally
            {
                Cursor = Cursors.Default;
            }
        }

        private class DefinitionChoice
        {
            public DefinitionChoice(PropertyDefinition definition)
            {
                Definition = definition;
            }

            public PropertyDefinition Definition { get; private set; }

            public override string ToString()
            {
                return Definition.DisplayName;
            }
        }
    }
}
