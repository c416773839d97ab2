using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

using Connectivity.Common;
using Connectivity.Explorer.Admin;
using Connectivity.Explorer.Framework;
using Connectivity.Request.Foundation.Currency;
using Connectivity.Services.Item;
using Connectivity.Services.LifeCyclesAndRevisions;

namespace Connectivity.Explorer.Item.Admin
{
    /// <summary>
    /// The items page of the administration dialog: it opens the item lifecycle's transitions,
    /// state names and security, the units of measure and the ERP link, and lists the revision
    /// schemes, to which a scheme read from a text file is added.
    /// </summary>
    public class ItemsAdminPage : UserControl, IAdminInitializer
    {
        /// <summary>
        /// Items are the RevisionScheme objects themselves, shown by their Name; AddRevisionScheme
        /// casts them back, so nothing else may be added to this list.
        /// </summary>
        private readonly ListBox m_schemes = new ListBox { DisplayMember = "Name", Location = new Point(10, 190), Size = new Size(200, 90), IntegralHeight = false };

        public ItemsAdminPage()
        {
            Text = Resource.IDS_ITEMSADMINPAGE_TITLE;
            Controls.Add(new HeaderLabelControl { Text = Resource.IDS_ITEMSADMINPAGE_TITLE, Location = new Point(10, 10), Size = new Size(420, 22) });
            // Each button opens its dialog only when clicked. The row index here sets where the
            // button is placed.
            AddButton("Lifecycle Transitions...", 0, () => ShowDialog(new LifecycleDialog(new ItemLifeCycleController())));
            AddButton("Lifecycle State Names...", 1, () => ShowDialog(new LifeCycleSchemeNamesDialog(new ItemLifeCycleNamesController())));
            AddButton("Lifecycle State Security...", 2, () => ShowDialog(new ConfigureLifeCycleSecurity()));
            AddButton("Units of Measure...", 3, () => ShowDialog(new ManageUnitsDialog(new MetricMgr())));
            AddButton("ERP Link...", 4, () => ShowDialog(new ErpAdministrationDialog()));
            Controls.Add(new Label { Text = "Revision schemes:", Location = new Point(10, 170), AutoSize = true });
            Controls.Add(m_schemes);
            var add = new Button { Text = "Add from File...", Location = new Point(220, 190), Size = new Size(130, 26) };
            add.Click += (sender, e) => AddRevisionScheme();
            Controls.Add(add);
        }

        private void AddButton(string text, int row, Action open)
        {
            // Two buttons to a row: an even index goes in the left column and an odd one 210 px to
            // the right, with 32 px between rows. Row 3 gives (220, 72); row 4 gives (10, 104).
            var button = new Button { Text = text, Location = new Point(10 + row % 2 * 210, 40 + row / 2 * 32), Size = new Size(200, 26) };
            button.Click += (sender, e) =>
            {
                // An error while building or showing a dialog is reported here and goes no further
                // than the click.
                try
                {
                    open();
                }
                catch (Exception ex)
                {
                    CommonMessageBox.Show(ex);
                }
            };
            Controls.Add(button);
        }

        private void ShowDialog(Form dialog)
        {
            // A form shown with ShowDialog is not disposed when it closes, so the using statement
            // disposes it. FindForm makes the admin window its owner.
            using (dialog)
                dialog.ShowDialog(FindForm());
        }

        public bool Initialize(AdminToolRightsTypeEnum rightsType)
        {
            try
            {
                // If the schemes cannot be read, the error is shown and false is returned.
                ShowSchemes();
            }
            catch (Exception ex)
            {
                CommonMessageBox.Show(ex);
                return false;
            }
            return true;
        }

        private void ShowSchemes()
        {
            // The list is cleared first so that a reload does not list a scheme twice.
            m_schemes.Items.Clear();
            m_schemes.Items.AddRange(ItemServices.Instance.GetAllRevisionSchemes().Cast<object>().ToArray());
        }

        /// <summary>A new revision scheme from a text file of values, stored on the server.</summary>
        private void AddRevisionScheme()
        {
            try
            {
                // The dialog is given the schemes listed now. Every item must be a RevisionScheme,
                // or the cast throws.
                using (var dialog = new AddRevisionSequence(m_schemes.Items.Cast<RevisionScheme>().ToList()))
                {
                    // Cancel stores nothing and leaves the list as it is.
                    if (dialog.ShowDialog(FindForm()) != DialogResult.OK)
                        return;
                    ItemServices.Instance.AddRevisionScheme(dialog.SequenceName, dialog.ListValues.Cast<string>().ToList(), dialog.Delimiter);
                }
                // The list is read again only after the server stored the scheme; after a failure
                // it stays as it was.
                ShowSchemes();
            }
            catch (Exception ex)
            {
                CommonMessageBox.Show(ex);
            }
        }
    }

    /// <summary>Sets what a lifecycle transition does besides changing the state.</summary>
    public class LifecycleEditDialog : ExplorerDialog
    {
        public LifecycleEditDialog(LifeCycleDefEx transition, ILifeCycleController controller)
        {
            Text = Resource.IDS_LIFECYCLEDIALOG_FORM_TITLE;
            Size = new Size(380, 170);
            StartPosition = FormStartPosition.CenterScreen;
            MinimizeBox = MaximizeBox = false;
            ShowInTaskbar = false;
            // The current action is read once, when the dialog opens, and is passed back as the
            // old value on OK.
            long current = controller.GetLifeCycleTransitionAction(transition);
            string currentName = controller.GetActionDescription(current);
            var actions = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Location = new Point(12, 42), Size = new Size(340, 21) };
            actions.Items.AddRange(controller.GetLifeCycleActions().Cast<object>().ToArray());
            // The current action is found by name, not by id. If no action has that name, nothing
            // is selected.
            actions.SelectedItem = controller.GetLifeCycleActions().FirstOrDefault(a => a.Name == currentName);
            var buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, FlowDirection = FlowDirection.RightToLeft, Height = 40, Padding = new Padding(6) };
            var ok = new Button { Text = "OK", DialogResult = DialogResult.OK };
            ok.Click += (sender, e) =>
            {
                try
                {
                    // With nothing selected, OK closes the dialog and changes nothing.
                    if (actions.SelectedItem != null)
                        controller.SetLifeCycleTransitionAction(transition, current, ((ILifeCycleAction)actions.SelectedItem).Id);
                }
                catch (Exception ex)
                {
                    CommonMessageBox.Show(ex);
                    // None keeps the dialog open after a failed save, so the user can change the
                    // choice or cancel.
                    DialogResult = DialogResult.None;
                }
            };
            buttons.Controls.Add(new Button { Text = "Cancel", DialogResult = DialogResult.Cancel });
            buttons.Controls.Add(ok);
            Controls.Add(new Label { Text = transition.HintLabel, Location = new Point(12, 12), Size = new Size(340, 24) });
            Controls.Add(actions);
            Controls.Add(buttons);
        }
    }

    /// <summary>The link to an ERP system: its message queues, which the server tests and keeps.</summary>
    public class ErpAdministrationDialog : ExplorerDialog
    {
        private readonly TextBox m_machine = new TextBox { Location = new Point(130, 12), Size = new Size(230, 20) };
        private readonly TextBox m_inbound = new TextBox { Location = new Point(130, 42), Size = new Size(230, 20) };
        private readonly TextBox m_outbound = new TextBox { Location = new Point(130, 72), Size = new Size(230, 20) };

        public ErpAdministrationDialog()
        {
            Text = Resource.IDS_ERPADMINISTRATIONDIALOG_FORM_TITLE;
            Size = new Size(390, 200);
            StartPosition = FormStartPosition.CenterScreen;
            MinimizeBox = MaximizeBox = false;
            ShowInTaskbar = false;
            ERP erp = ERPs.GetMSMQConfig();
            // With no stored configuration, the three boxes start empty.
            if (erp != null)
            {
                m_machine.Text = erp.Proxy.MachineName;
                m_inbound.Text = erp.Proxy.InboundQueue;
                m_outbound.Text = erp.Proxy.OutboundQueue;
            }
            AddRow("Queue machine:", m_machine, 12);
            AddRow("Inbound queue:", m_inbound, 42);
            AddRow("Outbound queue:", m_outbound, 72);
            var buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, FlowDirection = FlowDirection.RightToLeft, Height = 40, Padding = new Padding(6) };
            var ok = new Button { Text = "OK", DialogResult = DialogResult.OK };
            var test = new Button { Text = "Test" };
            ok.Click += (sender, e) =>
            {
                try
                {
                    ERPs.SaveMSMQConfig(Settings());
                }
                catch (Exception ex)
                {
                    CommonMessageBox.Show(ex);
                    // None keeps the dialog open after the server refuses the settings.
                    DialogResult = DialogResult.None;
                }
            };
            test.Click += (sender, e) => Test();
            buttons.Controls.Add(new Button { Text = "Cancel", DialogResult = DialogResult.Cancel });
            buttons.Controls.Add(ok);
            buttons.Controls.Add(test);
            Controls.Add(buttons);
        }

        private void AddRow(string label, TextBox box, int y)
        {
            Controls.Add(new Label { Text = label, Location = new Point(12, y + 2), AutoSize = true });
            Controls.Add(box);
        }

        private ERP Settings()
        {
            // Test and OK both use this, so both send the trimmed text of the boxes.
            return new ERP(new Autodesk.Connectivity.WebServices.MSMQSettings { MachineName = m_machine.Text.Trim(), InboundQueue = m_inbound.Text.Trim(), OutboundQueue = m_outbound.Text.Trim() });
        }

        /// <summary>Asks the server to reach the queues and says whether it could.</summary>
        private void Test()
        {
            string message;
            try
            {
                // The server tests the values typed in, not the stored ones, and nothing is saved.
                message = ERPs.TestMSMQConfig(Settings()) ? Resource.IDS_TESTMBS_MESSAGE_INFO_SUCCESS : Resource.IDS_TESTMBS_MESSAGE_INFO_FAILED;
            }
            catch (Exception ex)
            {
                // A thrown error counts as a failure, and its text follows on a new line.
                message = Resource.IDS_TESTMBS_MESSAGE_INFO_FAILED + Environment.NewLine + Connectivity.ClientShared.VaultManager.ManagerMessageBox.ParseErrorMessage(ex);
            }
            CommonMessageBox.Show(message, Resource.IDS_TESTMBS_MESSAGE_TITLE);
        }
    }
}
