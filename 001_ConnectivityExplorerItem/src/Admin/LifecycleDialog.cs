/*
 * Shows lifecycle state transitions in a read-only DevExpress grid, with the data coming from the
 * ILifeCycleController passed to the constructor. Construction builds the designer layout first.
 * Init then fills a combo box with definition names and binds the grid to the extended definitions
 * for the chosen name. It also sets captions and column order, hides the two id columns and sorts
 * by FromState. Changing the combo selection rebinds the grid, and the Edit button opens
 * LifecycleEditDialog for exactly one selected row. Right-clicks in the grid are marked handled so
 * they get no default processing.
 */
using System;
using System.Drawing;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Data;

using DevExpress.Data.Filtering;
using DevExpress.Utils;
using DevExpress.XtraBars;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Base;
using DevExpress.XtraGrid.Views.Grid;
using DevExpress.XtraGrid.Views.Layout;
using DevExpress.XtraPrinting;

using Connectivity.Explorer.Framework;
using Connectivity.Services.LifeCyclesAndRevisions;


namespace Connectivity.Explorer.Item.Admin
{
    /// <summary>
    /// The dialog that shows the Lifecycle-state mappings.
    /// </summary>
    public class LifecycleDialog : ExplorerDialog
    {
        /// <summary>
        /// The gridview that displays Lifecycle-state mappings.
        /// </summary>
        private GridView m_lifecycleStateGridView;

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.Container components;

        /// <summary>
        /// The gridcontrol that displays Lifecycle-state mappings.
        /// </summary>
        private DevExpress.XtraGrid.GridControl m_lifecycleGridControl;

        private System.Windows.Forms.Button m_okButton;
        private System.Windows.Forms.Button m_helpButton;
        private Button m_editButton;
        private ComboBox m_defComboBox;
        private Label m_defLabel;

        private ILifeCycleController m_controller;

        /// <summary>
        /// Constructor.
        /// </summary>
        public LifecycleDialog(ILifeCycleController controller)
        {
            // Required for Windows Form Designer support
            InitializeComponent();

            // The controller must be stored before Init runs, because Init queries it for names
            // and rows.
            m_controller = controller;

            // Instantiate and setup the repositoryitem that will
            // be used as the column editor for the description column.
            Init();
        }

        /// <summary>
        /// Initializes the explorer dialog.
        /// </summary>
        private void Init()
        {
            // Set cursor to a wait cursor.
            Cursor.Current = Cursors.WaitCursor;

            // Instantiate the repositoryitem. 
            DevExpress.XtraEditors.Repository.RepositoryItemMemoEdit descriptionColumnEditor =
                new DevExpress.XtraEditors.Repository.RepositoryItemMemoEdit();

            // Associate the repositoryitem with the grid control.
            m_lifecycleGridControl.RepositoryItems.Add(descriptionColumnEditor);

            try
            {
                List<String> lifecycleDefNames = m_controller.GetLifeCycleDefNames();

                // A null list hides the name chooser and label and moves the grid up into their
                // space. An empty list keeps them visible with nothing selected.
                if (lifecycleDefNames == null)
                {
                    m_defComboBox.Hide();
                    m_defLabel.Hide();

                    // The offset must be taken before Top changes. For example, with the grid at
                    // 40 and the label at 10, diff is 30, so the grid moves to 10 and grows by 30
                    // and its bottom edge stays put.
                    int diff = m_lifecycleGridControl.Top - m_defLabel.Top;

                    m_lifecycleGridControl.Top = m_defLabel.Top;
                    m_lifecycleGridControl.Height += diff;


                    
                }
                else
                {
                    foreach (String name in lifecycleDefNames)
                    {
                        m_defComboBox.Items.Add(name);
                    }
                    if (m_defComboBox.Items.Count > 0)
                    {
                        // Setting SelectedIndex raises SelectedIndexChanged, whose handler is
                        // already wired in InitializeComponent. So the grid is bound here as well
                        // as on the next step.
                        m_defComboBox.SelectedIndex = 0;
                    }
                }


                // With no names, SelectedItem is null and the controller receives null as the
                // definition name.
                m_lifecycleGridControl.DataSource = m_controller.GetLifeCycleExtDefs(m_defComboBox.SelectedItem as String);
                // These lookups use the column names generated from the bound data, so they must
                // match that data's field names.
                m_lifecycleStateGridView.Columns["Description"].ColumnEdit = descriptionColumnEditor;
                m_lifecycleStateGridView.Columns["Description"].Caption = Resource.IDS_LIFECYCLEDIALOG_DESCRIPTION_GRIDCOLUMN_CAPTION;
                m_lifecycleStateGridView.Columns["FromState"].Caption = Resource.IDS_LIFECYCLEDIALOG_FROMSTATE_GRIDCOLUMN_CAPTION;
                m_lifecycleStateGridView.Columns["ToState"].Caption = Resource.IDS_LIFECYCLEDIALOG_TOSTATE_GRIDCOLUMN_CAPTION;
                m_lifecycleStateGridView.Columns["LifecycleType"].Caption = Resource.IDS_LIFECYCLEDIALOG_LIFECYCLETYPE_GRIDCOLUMN_CAPTION;

                m_lifecycleStateGridView.Columns["FromState"].VisibleIndex = 0;
                m_lifecycleStateGridView.Columns["ToState"].VisibleIndex = 1;
                m_lifecycleStateGridView.Columns["Description"].VisibleIndex = 2;
                m_lifecycleStateGridView.Columns["LifecycleType"].VisibleIndex = 3;
                // VisibleIndex -1 hides the id columns, and the next two lines keep them out of
                // the customization form so users cannot bring them back.
                m_lifecycleStateGridView.Columns["FromStateId"].VisibleIndex = -1;
                m_lifecycleStateGridView.Columns["ToStateId"].VisibleIndex = -1;
                m_lifecycleStateGridView.Columns["FromStateId"].OptionsColumn.ShowInCustomizationForm = false;
                m_lifecycleStateGridView.Columns["ToStateId"].OptionsColumn.ShowInCustomizationForm = false;

                // Existing sorts are cleared first so that FromState descending is the only sort
                // applied.
                m_lifecycleStateGridView.ClearSorting();
                m_lifecycleStateGridView.Columns["FromState"].SortOrder = DevExpress.Data.ColumnSortOrder.Descending;
            }
            catch (Exception ex)
            {
                // A failure leaves the constructor by exception, which skips the title and cursor
                // reset below.
                throw ex;
            }

            // Set the title on the dialog.
            this.Text = Resource.IDS_LIFECYCLEDIALOG_FORM_TITLE;

            // Set cursor to a normal pointer.
            Cursor.Current = Cursors.Default;
        }


        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Owned components are released only on an explicit Dispose, not during finalization.
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// This method is required for Windows Forms designer support.
        /// Do not change the method contents inside the source code editor. The Forms designer might
        /// not be able to load this method if it was changed manually.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(LifecycleDialog));
            this.m_lifecycleGridControl = new DevExpress.XtraGrid.GridControl();
            this.m_lifecycleStateGridView = new DevExpress.XtraGrid.Views.Grid.GridView();
            this.m_okButton = new System.Windows.Forms.Button();
            this.m_helpButton = new System.Windows.Forms.Button();
            this.m_editButton = new System.Windows.Forms.Button();
            this.m_defComboBox = new System.Windows.Forms.ComboBox();
            this.m_defLabel = new System.Windows.Forms.Label();
            ((System.ComponentModel.ISupportInitialize)(this.m_lifecycleGridControl)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.m_lifecycleStateGridView)).BeginInit();
            this.SuspendLayout();
            // 
            // m_lifecycleGridControl
            // 
            resources.ApplyResources(this.m_lifecycleGridControl, "m_lifecycleGridControl");
            this.m_lifecycleGridControl.EmbeddedNavigator.Name = "";
            this.m_lifecycleGridControl.MainView = this.m_lifecycleStateGridView;
            this.m_lifecycleGridControl.Name = "m_lifecycleGridControl";
            this.m_helpProviderDialog.SetShowHelp(this.m_lifecycleGridControl, ((bool)(resources.GetObject("m_lifecycleGridControl.ShowHelp"))));
            this.m_lifecycleGridControl.ViewCollection.AddRange(new DevExpress.XtraGrid.Views.Base.BaseView[] {
            this.m_lifecycleStateGridView});
            // 
            // m_lifecycleStateGridView
            // 
            this.m_lifecycleStateGridView.FocusRectStyle = DevExpress.XtraGrid.Views.Grid.DrawFocusRectStyle.RowFocus;
            this.m_lifecycleStateGridView.GridControl = this.m_lifecycleGridControl;
            this.m_lifecycleStateGridView.Name = "m_lifecycleStateGridView";
            this.m_lifecycleStateGridView.OptionsBehavior.Editable = false;
            this.m_lifecycleStateGridView.OptionsCustomization.AllowColumnMoving = false;
            this.m_lifecycleStateGridView.OptionsCustomization.AllowGroup = false;
            this.m_lifecycleStateGridView.OptionsNavigation.UseTabKey = false;
            this.m_lifecycleStateGridView.OptionsView.RowAutoHeight = true;
            this.m_lifecycleStateGridView.OptionsView.ShowGroupPanel = false;
            this.m_lifecycleStateGridView.ShowButtonMode = DevExpress.XtraGrid.Views.Base.ShowButtonModeEnum.ShowAlways;
            this.m_lifecycleStateGridView.MouseDown += new System.Windows.Forms.MouseEventHandler(this.m_lifecycleStateGridView_MouseDown);
            // 
            // m_okButton
            // 
            resources.ApplyResources(this.m_okButton, "m_okButton");
            this.m_okButton.BackColor = System.Drawing.SystemColors.Control;
            this.m_okButton.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.m_okButton.Name = "m_okButton";
            this.m_helpProviderDialog.SetShowHelp(this.m_okButton, ((bool)(resources.GetObject("m_okButton.ShowHelp"))));
            this.m_okButton.UseVisualStyleBackColor = false;
            // 
            // m_helpButton
            // 
            resources.ApplyResources(this.m_helpButton, "m_helpButton");
            this.m_helpButton.BackColor = System.Drawing.SystemColors.Control;
            this.m_helpButton.Name = "m_helpButton";
            this.m_helpProviderDialog.SetShowHelp(this.m_helpButton, ((bool)(resources.GetObject("m_helpButton.ShowHelp"))));
            this.m_helpButton.UseVisualStyleBackColor = false;
            this.m_helpButton.Click += new System.EventHandler(this.m_helpButton_Click);
            // 
            // m_editButton
            // 
            resources.ApplyResources(this.m_editButton, "m_editButton");
            this.m_editButton.Name = "m_editButton";
            this.m_helpProviderDialog.SetShowHelp(this.m_editButton, ((bool)(resources.GetObject("m_editButton.ShowHelp"))));
            this.m_editButton.Click += new System.EventHandler(this.m_editButton_Click);
            // 
            // m_defComboBox
            // 
            this.m_defComboBox.FormattingEnabled = true;
            resources.ApplyResources(this.m_defComboBox, "m_defComboBox");
            this.m_defComboBox.Name = "m_defComboBox";
            this.m_defComboBox.SelectedIndexChanged += new System.EventHandler(this.m_defComboBox_SelectedIndexChanged);
            // 
            // m_defLabel
            // 
            resources.ApplyResources(this.m_defLabel, "m_defLabel");
            this.m_defLabel.Name = "m_defLabel";
            this.m_helpProviderDialog.SetShowHelp(this.m_defLabel, ((bool)(resources.GetObject("m_defLabel.ShowHelp"))));
            // 
            // LifecycleDialog
            // 
            this.AcceptButton = this.m_okButton;
            resources.ApplyResources(this, "$this");
            this.BackColor = System.Drawing.SystemColors.Control;
            this.CancelButton = this.m_okButton;
            this.Controls.Add(this.m_defLabel);
            this.Controls.Add(this.m_defComboBox);
            this.Controls.Add(this.m_editButton);
            this.Controls.Add(this.m_helpButton);
            this.Controls.Add(this.m_okButton);
            this.Controls.Add(this.m_lifecycleGridControl);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.Sizable;
            this.m_helpProviderDialog.SetHelpKeyword(this, resources.GetString("$this.HelpKeyword"));
            this.HelpKeyword = "ID_psadminlifecycleref.htm";
            this.m_helpProviderDialog.SetHelpNavigator(this, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("$this.HelpNavigator"))));
            this.Name = "LifecycleDialog";
            this.PersistLocation = true;
            this.m_helpProviderDialog.SetShowHelp(this, ((bool)(resources.GetObject("$this.ShowHelp"))));
            ((System.ComponentModel.ISupportInitialize)(this.m_lifecycleGridControl)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.m_lifecycleStateGridView)).EndInit();
            this.ResumeLayout(false);

        }
        #endregion

        private void m_helpButton_Click(object sender, EventArgs e)
        {
            // Delegates to the inherited ShowHelp of the base dialog.
            ShowHelp();
        }

        /// <summary>
        /// Handles the mousedown event on the lifecycle state gridview.
        /// </summary>
        private void m_lifecycleStateGridView_MouseDown(object sender, MouseEventArgs e)
        {
            // Usability requirement. When the user right clicks in the grid, prevent
            // the menu from being displayed.
            if (e.Button == System.Windows.Forms.MouseButtons.Right)
            {
                // DXMouseEventArgs exposes Handled for the grid's own mouse processing; setting it
                // stops the grid's right-click handling.
                DXMouseEventArgs dxargs = DXMouseEventArgs.GetMouseArgs(e);
                dxargs.Handled = true;
            }
        }

        private void m_editButton_Click(object sender, EventArgs e)
        {
            try {
                // Returns row handles, and the checks below require exactly one before an editor
                // opens.
                int[] selectedRowIDs = m_lifecycleStateGridView.GetSelectedRows();

                // no selection, nothing to edit
                if (selectedRowIDs.Length == 0)
                {
                    return;
                }

                // more than one selection, nothing to edit
                if (selectedRowIDs.Length > 1)
                {
                    return;
                }

                int selectedID = selectedRowIDs[0];
                // A negative handle is not a data row, so only real data rows are edited.
                if (m_lifecycleStateGridView.IsValidRowHandle(selectedID) && selectedID >= 0)
                {
                    // The as cast gives null if the row object is not a LifeCycleDefEx, and that
                    // null is passed on to the edit dialog.
                    LifeCycleDefEx selectedItem = m_lifecycleStateGridView.GetRow(selectedID) as LifeCycleDefEx;
                    LifecycleEditDialog createDlg = new LifecycleEditDialog(selectedItem, m_controller);
                    createDlg.ShowDialog();
                }
            }
            catch (Exception ex)
            {
                // Errors are shown in a message box rather than escaping the click handler.
                Connectivity.Common.CommonMessageBox.Show(ex);
            }
        }

        private void m_defComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            string selectedItem = m_defComboBox.SelectedItem as String;
            // Rebinds to the rows of the newly chosen definition, then forces the grid to reload
            // them.
            m_lifecycleGridControl.DataSource = m_controller.GetLifeCycleExtDefs(selectedItem);
            m_lifecycleGridControl.RefreshDataSource();
        }
    }
}
