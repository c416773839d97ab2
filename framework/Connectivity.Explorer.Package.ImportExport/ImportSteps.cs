using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

using Autodesk.Connectivity.WebServices;
using Connectivity.Common;
using Connectivity.Explorer.Framework;
using Connectivity.Explorer.Package.ImportExport.Objects;
using Connectivity.Explorer.Package.ImportExport.Util;

namespace Connectivity.Explorer.Package.ImportExport.Forms
{
    /// <summary>A page of the item import wizard.</summary>
    public class ImportStep : WizardStep
    {
        protected ImportItemsWizard Wizard
        {
            get { return (ImportItemsWizard)DataModel; }
        }

        protected static string GetString(string key)
        {
            return GeneralUtil.ResourceUtil.GetString(key);
        }

        /// <summary>The page's explanation, at its top.</summary>
        protected Label AddExplanation(string text)
        {
            var label = new Label { Text = text, Dock = DockStyle.Top, Height = 52 };
            Controls.Add(label);
            return label;
        }

        protected static ListView NewList(params string[] columns)
        {
            var list = new ListView { Dock = DockStyle.Fill, View = View.Details, FullRowSelect = true, HideSelection = false, HeaderStyle = ColumnHeaderStyle.Nonclickable };
            foreach (string column in columns)
                list.Columns.Add(column, column == columns.Last() ? 260 : column == columns.First() && columns.Length > 1 ? 45 : 90);
            return list;
        }

        protected void ShowError(string message)
        {
            CommonMessageBox.Show(message, GetString("WIZARD_Import_Title"), ButtonType.OKonly, MessageBoxIcon.Error);
        }
    }

    /// <summary>The first page: whether the items come from a file or from a job the ERP system sent.</summary>
    public class ImportSpecifySourceStep : ImportStep
    {
        private readonly RadioButton m_fileSource = new RadioButton { Dock = DockStyle.Top, Height = 28, Checked = true };
        private readonly RadioButton m_jobSource = new RadioButton { Dock = DockStyle.Top, Height = 28 };

        public ImportSpecifySourceStep()
        {
            m_fileSource.Text = GetString("ImportSourceFile");
            m_jobSource.Text = GetString("ImportSourceJob");
            Controls.Add(m_jobSource);
            Controls.Add(m_fileSource);
            AddExplanation(GetString("ImportSourceExplanation"));
        }

        public override bool OnNext()
        {
            Wizard.Source = m_jobSource.Checked ? ImportItemsWizard.ImportSource.Job : ImportItemsWizard.ImportSource.File;
            return true;
        }
    }

    /// <summary>The file the items come from.</summary>
    public class ImportSpecifyFileStep : ImportStep
    {
        private readonly TextBox m_fileName = new TextBox { Dock = DockStyle.Fill };
        private readonly Button m_browseButton = new Button { Dock = DockStyle.Right, Width = 90 };

        public ImportSpecifyFileStep()
        {
            m_browseButton.Text = GetString("ImportBrowse");
            m_browseButton.Click += (sender, e) => Browse();
            m_fileName.TextChanged += (sender, e) => OnStateChanged();
            var line = new Panel { Dock = DockStyle.Top, Height = 26 };
            line.Controls.Add(m_fileName);
            line.Controls.Add(m_browseButton);
            Controls.Add(line);
            AddExplanation(GetString("ImportFileExplanation")).Height = 90;
        }

        public override bool Skip
        {
            get { return Wizard.Source != ImportItemsWizard.ImportSource.File; }
        }

        public override bool CanGoNext
        {
            get { return m_fileName.Text.Trim().Length > 0; }
        }

        public override bool OnNext()
        {
            try
            {
                Wizard.ReadFile(m_fileName.Text.Trim());
                return true;
            }
            catch (Exception ex)
            {
                ShowError(string.Format(GetString("ImportFileUnreadable"), m_fileName.Text.Trim(), ex.Message));
                return false;
            }
        }

        private void Browse()
        {
            using (var dialog = new OpenFileDialog { Filter = GetString("ImportFileFilter"), FileName = m_fileName.Text })
            {
                if (dialog.ShowDialog(FindForm()) == DialogResult.OK)
                    m_fileName.Text = dialog.FileName;
            }
        }
    }

    /// <summary>The job, of those the ERP system sent to the server's message queue, that the items come from.</summary>
    public class ImportSpecifyJobStep : ImportStep
    {
        private readonly ListView m_jobs;
        private readonly Label m_error = new Label { Dock = DockStyle.Bottom, Height = 60, ForeColor = Color.DarkRed };

        public ImportSpecifyJobStep()
        {
            m_jobs = NewList(GetString("ImportJobColumn"));
            m_jobs.MultiSelect = false;
            m_jobs.SelectedIndexChanged += (sender, e) => OnStateChanged();
            Controls.Add(m_jobs);
            Controls.Add(m_error);
            AddExplanation(GetString("ImportJobExplanation"));
        }

        public override bool Skip
        {
            get { return Wizard.Source != ImportItemsWizard.ImportSource.Job; }
        }

        public override bool CanGoNext
        {
            get { return m_jobs.SelectedItems.Count == 1; }
        }

        public override void OnEnter()
        {
            m_jobs.Items.Clear();
            m_error.Text = string.Empty;
            try
            {
                foreach (ImportJob job in Wizard.GetJobs())
                    m_jobs.Items.Add(new ListViewItem(job.Name) { Tag = job });
            }
            catch (Exception ex)
            {
                m_error.Text = string.Format(GetString("ImportJobsUnreadable"), ex.Message);
            }
        }

        public override bool OnNext()
        {
            try
            {
                Wizard.ReadJob((ImportJob)m_jobs.SelectedItems[0].Tag);
                return true;
            }
            catch (Exception ex)
            {
                ShowError(ex.Message);
                return false;
            }
        }
    }

    /// <summary>Which item property each column of the file gives.</summary>
    public class ImportSpecifyMappingStep : ImportStep
    {
        private readonly TableLayoutPanel m_mapping = new TableLayoutPanel { Dock = DockStyle.Top, ColumnCount = 2, AutoSize = true, AutoSizeMode = AutoSizeMode.GrowAndShrink };

        public ImportSpecifyMappingStep()
        {
            var scroller = new Panel { Dock = DockStyle.Fill, AutoScroll = true };
            scroller.Controls.Add(m_mapping);
            Controls.Add(scroller);
            AddExplanation(GetString("ImportMappingExplanation"));
        }

        public override void OnEnter()
        {
            m_mapping.Controls.Clear();
            m_mapping.Controls.Add(new Label { Text = GetString("ImportMappingColumn"), AutoSize = true, Font = new Font(Font, FontStyle.Bold) });
            m_mapping.Controls.Add(new Label { Text = GetString("ImportMappingProperty"), AutoSize = true, Font = new Font(Font, FontStyle.Bold) });
            string none = GetString("ImportMappingNone");
            for (int column = 0; column < Wizard.Columns.Length; column++)
            {
                var property = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 180, Tag = column };
                property.Items.Add(none);
                property.Items.AddRange(ImportItemsWizard.ItemProperties);
                property.SelectedItem = Wizard.Mapping[column] ?? none;
                property.SelectedIndexChanged += (sender, e) =>
                {
                    var box = (ComboBox)sender;
                    Wizard.Map((int)box.Tag, box.SelectedIndex > 0 ? (string)box.SelectedItem : null);
                };
                m_mapping.Controls.Add(new Label { Text = Wizard.Columns[column], AutoSize = true, Anchor = AnchorStyles.Left });
                m_mapping.Controls.Add(property);
            }
        }

        public override bool OnNext()
        {
            string problem = Wizard.CheckMapping();
            if (problem != null)
                ShowError(problem);
            return problem == null;
        }
    }

    /// <summary>The records as they will be imported, and why those that will not be are left out; Next imports them.</summary>
    public class ImportPreviewResultsStep : ImportStep
    {
        private readonly ListView m_rows;
        private readonly Label m_summary;

        public ImportPreviewResultsStep()
        {
            m_rows = NewList(GetString("ImportRowColumn"), "Number", "Title", "Description", "Units", "Category", GetString("ImportStatusColumn"));
            Controls.Add(m_rows);
            m_summary = AddExplanation(string.Empty);
        }

        public override bool CanGoNext
        {
            get { return Wizard.Rows != null && Wizard.Rows.Any(r => r.Error == null); }
        }

        public override void OnEnter()
        {
            m_rows.Items.Clear();
            try
            {
                Wizard.Preview();
            }
            catch (Exception ex)
            {
                m_summary.Text = ex.Message;
                return;
            }
            foreach (ItemImportRow row in Wizard.Rows)
                m_rows.Items.Add(new ListViewItem(new[] { row.Row.ToString(), row.Number, row.Title, row.Description, row.Units, row.Category, row.Error ?? GetString("ImportRowReady") })
                    { ForeColor = row.Error == null ? SystemColors.WindowText : Color.DarkRed });
            m_summary.Text = string.Format(GetString("ImportPreviewSummary"), Wizard.Rows.Count(r => r.Error == null), Wizard.Rows.Count);
        }

        public override bool OnNext()
        {
            Cursor cursor = Cursor.Current;
            Cursor.Current = Cursors.WaitCursor;
            try
            {
                Wizard.Import();
            }
            finally
            {
                Cursor.Current = cursor;
            }
            return true;
        }
    }

    /// <summary>What became of each record: the item stored from it, or why there is none.</summary>
    public class ViewImportResultsStep : ImportStep
    {
        private readonly ListView m_results;
        private readonly Label m_summary;

        public ViewImportResultsStep()
        {
            m_results = NewList(GetString("ImportRowColumn"), "Number", "Title", GetString("ImportResultColumn"));
            Controls.Add(m_results);
            m_summary = AddExplanation(string.Empty);
        }

        /// <summary>The items are stored: there is no going back.</summary>
        public override bool CanGoBack
        {
            get { return false; }
        }

        public override void OnEnter()
        {
            m_results.Items.Clear();
            foreach (ItemImportRow row in Wizard.Rows)
                m_results.Items.Add(new ListViewItem(new[] { row.Row.ToString(), row.Item != null ? row.Item.ItemNumber : row.Number, row.Title,
                    row.Item != null ? GetString("ImportRowImported") : row.Error }) { ForeColor = row.Item != null ? SystemColors.WindowText : Color.DarkRed });
            int imported = Wizard.Rows.Count(r => r.Item != null);
            m_summary.Text = string.Format(GetString("ImportResultsSummary"), imported, Wizard.Rows.Count - imported);
        }
    }
}
