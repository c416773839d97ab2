/*
 * Lets an administrator edit three groups of settings in a modal dialog: the impersonating user's
 * name and password, the connection execution timeout in seconds, and how long console and server
 * logs are kept. On construction the form reads the current values from ConfigService and the log
 * file information classes into the controls, then clears the change flags that filling the text
 * boxes raised. Text edits set per-group flags, while log changes are found by comparing the check
 * boxes and spin editors with the values read at load. OK validates the fields, then saves only
 * changed groups in a fixed order; Cancel asks for confirmation when anything differs.
 */
using System;
using System.Windows.Forms;
using Autodesk.DataManagement.Client.Framework.Forms.Currency;
using Connectivity.ClientShared.VaultManager;
using Connectivity.Common;
using Connectivity.Core.Objects;
using Connectivity.Explorer.Framework;
using Connectivity.Server.Common.Util;
using Path = System.IO.Path;

namespace Connectivity.Application.FilestoreConsole
{
	public class AdvancedSettingsForm : ExplorerDialog
	{
		/// <summary>
		/// Bounds applied to both spin editors in ConfigLogFileSettings; an editor whose cleanup is
		/// off is parked at the minimum, 6.
		/// </summary>
		private const int MinLogFilesNumber = 6;
		private const int MaxLogFilesNumber = 99;
		private const int MinTaskHistoryNumber = 0;
		private const int MaxTaskHistoryNumber = 99;
		/// <summary>
		/// Sentinel for disabled log cleanup: a loaded value of -1 leaves the matching check box
		/// unchecked, and unchecking a box saves -1.
		/// </summary>
		private const int DefaultLogFileKeepNumberDays = -1;
		/// <summary>
		/// Key written into the logging section of the executable's configuration file to hold the
		/// console log retention.
		/// </summary>
		private const string LogFileKeepNumberDaysProperty = "keepnumberdays";

		/// <summary>
		/// Groups whose edits are tracked; Impersonation and Connection use flags set by
		/// text-change handlers, while LogFileConfiguration is computed on demand by comparing the
		/// controls with the loaded values.
		/// </summary>
		private enum ConfigurationState
		{
			Impersonation,
			Connection,
			LogFileConfiguration
		}

		private System.ComponentModel.Container components;
		private System.Windows.Forms.Button m_okButton;
		private System.Windows.Forms.Button m_cancelButton;
		private System.Windows.Forms.Button m_helpButton;
		private System.Windows.Forms.Button m_resetButton;
		private System.Windows.Forms.FolderBrowserDialog m_folderBrowserDialog;
		private System.Windows.Forms.GroupBox m_groupBoxImpersonation;
		private System.Windows.Forms.TextBox m_textBoxImpersonationPassword;
		private System.Windows.Forms.TextBox m_textBoxImpersonationUserName;
		private System.Windows.Forms.Label m_labelImpersonationPassword;
		private System.Windows.Forms.Label m_labelImpersonationUserName;
		private System.Windows.Forms.GroupBox m_groupBoxConnection;
		private System.Windows.Forms.Label m_labelConnectionTimeoutUnit;
		private System.Windows.Forms.TextBox m_textBoxConnectionTimeout;
		private System.Windows.Forms.Label m_labelConnectionTimeout;
		private System.Windows.Forms.TableLayoutPanel m_tableLayoutPanel;
		/// <summary>
		/// Objects read at load, then modified in place by the update methods and passed back to
		/// ConfigService when saving.
		/// </summary>
		private ImpersonatingUser m_impersonatingUserObj;
		private ConnectionParameter m_connectParameterObj;
		private System.Windows.Forms.GroupBox m_groupBoxLogConfig;
		private DevExpress.XtraEditors.SpinEdit m_serverSpinEdit;
		private DevExpress.XtraEditors.SpinEdit m_consoleSpinEdit;
		/// <summary>
		/// Captured in OnApply before saving and exposed through HasImpersonationSettingsChanged
		/// for whoever shows the dialog.
		/// </summary>
		private bool m_hasImpersonationSettingsChanged;
		private System.Windows.Forms.Label m_labelLogConfig;
		private System.Windows.Forms.CheckBox m_limitServerLogNumber;
		private System.Windows.Forms.CheckBox m_limitConsoleLogNumber;
		private Connectivity.Common.ExtendedErrorProvider m_errorProvider;
		/// <summary>
		/// Dirty flags raised by OnStateChange and cleared by ResetState after load or after a
		/// successful save of that group.
		/// </summary>
		private bool m_impersonationDataChanged;
		private bool m_connectionDataChanged;
		/// <summary>
		/// Retention values read at load; they are the baseline for log change detection and are
		/// not reread after saving.
		/// </summary>
		private int m_consoleLogFileNumber = DefaultLogFileKeepNumberDays;
		private int m_serverLogFileNumber = DefaultLogFileKeepNumberDays;
		/// <summary>
		/// Values the Reset button applies: console is always -1, server comes from
		/// ConfigService.GetServerLog(true).
		/// </summary>
		private int m_defaultConsoleLogKeepForDaysNumber = DefaultLogFileKeepNumberDays;
		private int m_defaultServerLogKeepForDaysNumber = DefaultLogFileKeepNumberDays;

		public AdvancedSettingsForm()
		{
			// Controls must exist before OnFormLoad fills them; the load result is not checked, so
			// a failed load still shows the dialog with whatever was filled in.
			InitializeComponent();
			ConfigLogFileEditors();
			OnFormLoad();
		}

		#region Dispose

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#endregion

		#region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AdvancedSettingsForm));
			this.m_cancelButton = new System.Windows.Forms.Button();
			this.m_okButton = new System.Windows.Forms.Button();
			this.m_helpButton = new System.Windows.Forms.Button();
			this.m_resetButton = new System.Windows.Forms.Button();
			this.m_folderBrowserDialog = new System.Windows.Forms.FolderBrowserDialog();
			this.m_labelConnectionTimeout = new System.Windows.Forms.Label();
			this.m_textBoxConnectionTimeout = new System.Windows.Forms.TextBox();
			this.m_labelConnectionTimeoutUnit = new System.Windows.Forms.Label();
			this.m_groupBoxConnection = new System.Windows.Forms.GroupBox();
			this.m_labelImpersonationUserName = new System.Windows.Forms.Label();
			this.m_labelImpersonationPassword = new System.Windows.Forms.Label();
			this.m_textBoxImpersonationUserName = new System.Windows.Forms.TextBox();
			this.m_textBoxImpersonationPassword = new System.Windows.Forms.TextBox();
			this.m_groupBoxImpersonation = new System.Windows.Forms.GroupBox();
			this.m_tableLayoutPanel = new System.Windows.Forms.TableLayoutPanel();
			this.m_groupBoxLogConfig = new System.Windows.Forms.GroupBox();
			this.m_limitServerLogNumber = new System.Windows.Forms.CheckBox();
			this.m_limitConsoleLogNumber = new System.Windows.Forms.CheckBox();
			this.m_serverSpinEdit = new DevExpress.XtraEditors.SpinEdit();
			this.m_consoleSpinEdit = new DevExpress.XtraEditors.SpinEdit();
			this.m_labelLogConfig = new System.Windows.Forms.Label();
			this.m_errorProvider = new Connectivity.Common.ExtendedErrorProvider();
			this.m_groupBoxConnection.SuspendLayout();
			this.m_groupBoxImpersonation.SuspendLayout();
			this.m_tableLayoutPanel.SuspendLayout();
			this.m_groupBoxLogConfig.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.m_serverSpinEdit.Properties)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.m_consoleSpinEdit.Properties)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.m_errorProvider)).BeginInit();
			this.SuspendLayout();
			// 
			// m_cancelButton
			// 
			resources.ApplyResources(this.m_cancelButton, "m_cancelButton");
			this.m_cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.m_cancelButton.Name = "m_cancelButton";
			this.m_helpProviderDialog.SetShowHelp(this.m_cancelButton, ((bool)(resources.GetObject("m_cancelButton.ShowHelp"))));
			this.m_cancelButton.Click += new System.EventHandler(this.m_cancelButton_Click);
			// 
			// m_okButton
			// 
			resources.ApplyResources(this.m_okButton, "m_okButton");
			this.m_okButton.Name = "m_okButton";
			this.m_helpProviderDialog.SetShowHelp(this.m_okButton, ((bool)(resources.GetObject("m_okButton.ShowHelp"))));
			this.m_okButton.Click += new System.EventHandler(this.m_okButton_Click);
			// 
			// m_helpButton
			// 
			resources.ApplyResources(this.m_helpButton, "m_helpButton");
			this.m_helpProviderDialog.SetHelpKeyword(this.m_helpButton, resources.GetString("m_helpButton.HelpKeyword"));
			this.m_helpProviderDialog.SetHelpNavigator(this.m_helpButton, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("m_helpButton.HelpNavigator"))));
			this.m_helpButton.Name = "m_helpButton";
			this.m_helpProviderDialog.SetShowHelp(this.m_helpButton, ((bool)(resources.GetObject("m_helpButton.ShowHelp"))));
			this.m_helpButton.Click += new System.EventHandler(this.m_helpButton_Click);
			// 
			// m_resetButton
			// 
			resources.ApplyResources(this.m_resetButton, "m_resetButton");
			this.m_resetButton.Name = "m_resetButton";
			this.m_resetButton.TextChanged += new System.EventHandler(this.m_resetButton_Click);
			this.m_resetButton.Click += new System.EventHandler(this.m_resetButton_Click);
			// 
			// m_labelConnectionTimeout
			// 
			resources.ApplyResources(this.m_labelConnectionTimeout, "m_labelConnectionTimeout");
			this.m_labelConnectionTimeout.Name = "m_labelConnectionTimeout";
			this.m_helpProviderDialog.SetShowHelp(this.m_labelConnectionTimeout, ((bool)(resources.GetObject("m_labelConnectionTimeout.ShowHelp"))));
			// 
			// m_textBoxConnectionTimeout
			// 
			resources.ApplyResources(this.m_textBoxConnectionTimeout, "m_textBoxConnectionTimeout");
			this.m_textBoxConnectionTimeout.Name = "m_textBoxConnectionTimeout";
			this.m_helpProviderDialog.SetShowHelp(this.m_textBoxConnectionTimeout, ((bool)(resources.GetObject("m_textBoxConnectionTimeout.ShowHelp"))));
			this.m_textBoxConnectionTimeout.TextChanged += new System.EventHandler(this.m_textBoxConnectionTimeout_TextChanged);
			this.m_textBoxConnectionTimeout.Leave += new System.EventHandler(this.m_textBoxConnectionTimeout_Leave);
			// 
			// m_labelConnectionTimeoutUnit
			// 
			resources.ApplyResources(this.m_labelConnectionTimeoutUnit, "m_labelConnectionTimeoutUnit");
			this.m_labelConnectionTimeoutUnit.Name = "m_labelConnectionTimeoutUnit";
			this.m_helpProviderDialog.SetShowHelp(this.m_labelConnectionTimeoutUnit, ((bool)(resources.GetObject("m_labelConnectionTimeoutUnit.ShowHelp"))));
			// 
			// m_groupBoxConnection
			// 
			this.m_groupBoxConnection.Controls.Add(this.m_labelConnectionTimeoutUnit);
			this.m_groupBoxConnection.Controls.Add(this.m_textBoxConnectionTimeout);
			this.m_groupBoxConnection.Controls.Add(this.m_labelConnectionTimeout);
			resources.ApplyResources(this.m_groupBoxConnection, "m_groupBoxConnection");
			this.m_groupBoxConnection.Name = "m_groupBoxConnection";
			this.m_helpProviderDialog.SetShowHelp(this.m_groupBoxConnection, ((bool)(resources.GetObject("m_groupBoxConnection.ShowHelp"))));
			this.m_groupBoxConnection.TabStop = false;
			// 
			// m_labelImpersonationUserName
			// 
			resources.ApplyResources(this.m_labelImpersonationUserName, "m_labelImpersonationUserName");
			this.m_labelImpersonationUserName.Name = "m_labelImpersonationUserName";
			this.m_helpProviderDialog.SetShowHelp(this.m_labelImpersonationUserName, ((bool)(resources.GetObject("m_labelImpersonationUserName.ShowHelp"))));
			// 
			// m_labelImpersonationPassword
			// 
			resources.ApplyResources(this.m_labelImpersonationPassword, "m_labelImpersonationPassword");
			this.m_labelImpersonationPassword.Name = "m_labelImpersonationPassword";
			this.m_helpProviderDialog.SetShowHelp(this.m_labelImpersonationPassword, ((bool)(resources.GetObject("m_labelImpersonationPassword.ShowHelp"))));
			// 
			// m_textBoxImpersonationUserName
			// 
			resources.ApplyResources(this.m_textBoxImpersonationUserName, "m_textBoxImpersonationUserName");
			this.m_textBoxImpersonationUserName.Name = "m_textBoxImpersonationUserName";
			this.m_helpProviderDialog.SetShowHelp(this.m_textBoxImpersonationUserName, ((bool)(resources.GetObject("m_textBoxImpersonationUserName.ShowHelp"))));
			this.m_textBoxImpersonationUserName.TextChanged += new System.EventHandler(this.m_textBoxImpersonationUserName_TextChanged);
			// 
			// m_textBoxImpersonationPassword
			// 
			resources.ApplyResources(this.m_textBoxImpersonationPassword, "m_textBoxImpersonationPassword");
			this.m_textBoxImpersonationPassword.Name = "m_textBoxImpersonationPassword";
			this.m_helpProviderDialog.SetShowHelp(this.m_textBoxImpersonationPassword, ((bool)(resources.GetObject("m_textBoxImpersonationPassword.ShowHelp"))));
			this.m_textBoxImpersonationPassword.TextChanged += new System.EventHandler(this.m_textBoxImpersonationPassword_TextChanged);
			// 
			// m_groupBoxImpersonation
			// 
			this.m_groupBoxImpersonation.Controls.Add(this.m_textBoxImpersonationPassword);
			this.m_groupBoxImpersonation.Controls.Add(this.m_textBoxImpersonationUserName);
			this.m_groupBoxImpersonation.Controls.Add(this.m_labelImpersonationPassword);
			this.m_groupBoxImpersonation.Controls.Add(this.m_labelImpersonationUserName);
			resources.ApplyResources(this.m_groupBoxImpersonation, "m_groupBoxImpersonation");
			this.m_groupBoxImpersonation.Name = "m_groupBoxImpersonation";
			this.m_helpProviderDialog.SetShowHelp(this.m_groupBoxImpersonation, ((bool)(resources.GetObject("m_groupBoxImpersonation.ShowHelp"))));
			this.m_groupBoxImpersonation.TabStop = false;
			// 
			// m_tableLayoutPanel
			// 
			resources.ApplyResources(this.m_tableLayoutPanel, "m_tableLayoutPanel");
			this.m_tableLayoutPanel.Controls.Add(this.m_groupBoxConnection, 1, 1);
			this.m_tableLayoutPanel.Controls.Add(this.m_groupBoxLogConfig, 1, 3);
			this.m_tableLayoutPanel.Controls.Add(this.m_groupBoxImpersonation, 1, 0);
			this.m_tableLayoutPanel.Name = "m_tableLayoutPanel";
			this.m_helpProviderDialog.SetShowHelp(this.m_tableLayoutPanel, ((bool)(resources.GetObject("m_tableLayoutPanel.ShowHelp"))));
			// 
			// m_groupBoxLogConfig
			// 
			this.m_groupBoxLogConfig.Controls.Add(this.m_limitServerLogNumber);
			this.m_groupBoxLogConfig.Controls.Add(this.m_limitConsoleLogNumber);
			this.m_groupBoxLogConfig.Controls.Add(this.m_serverSpinEdit);
			this.m_groupBoxLogConfig.Controls.Add(this.m_consoleSpinEdit);
			this.m_groupBoxLogConfig.Controls.Add(this.m_labelLogConfig);
			resources.ApplyResources(this.m_groupBoxLogConfig, "m_groupBoxLogConfig");
			this.m_groupBoxLogConfig.Name = "m_groupBoxLogConfig";
			this.m_groupBoxLogConfig.TabStop = false;
			// 
			// m_limitServerLogNumber
			// 
			resources.ApplyResources(this.m_limitServerLogNumber, "m_limitServerLogNumber");
			this.m_limitServerLogNumber.Name = "m_limitServerLogNumber";
			this.m_limitServerLogNumber.UseVisualStyleBackColor = true;
			this.m_limitServerLogNumber.CheckedChanged += new System.EventHandler(this.m_limitServerLogNumber_CheckedChanged);
			// 
			// m_limitConsoleLogNumber
			// 
			resources.ApplyResources(this.m_limitConsoleLogNumber, "m_limitConsoleLogNumber");
			this.m_limitConsoleLogNumber.Name = "m_limitConsoleLogNumber";
			this.m_limitConsoleLogNumber.UseVisualStyleBackColor = true;
			this.m_limitConsoleLogNumber.CheckedChanged += new System.EventHandler(this.m_limitConsoleLogNumber_CheckedChanged);
			// 
			// m_serverSpinEdit
			// 
			resources.ApplyResources(this.m_serverSpinEdit, "m_serverSpinEdit");
			this.m_serverSpinEdit.Name = "m_serverSpinEdit";
			this.m_serverSpinEdit.Properties.Mask.EditMask = resources.GetString("m_serverSpinEdit.Properties.Mask.EditMask");
			// 
			// m_consoleSpinEdit
			// 
			resources.ApplyResources(this.m_consoleSpinEdit, "m_consoleSpinEdit");
			this.m_consoleSpinEdit.Name = "m_consoleSpinEdit";
			this.m_consoleSpinEdit.Properties.Mask.EditMask = resources.GetString("m_consoleSpinEdit.Properties.Mask.EditMask");
			// 
			// m_labelLogConfig
			// 
			resources.ApplyResources(this.m_labelLogConfig, "m_labelLogConfig");
			this.m_labelLogConfig.Name = "m_labelLogConfig";
			this.m_helpProviderDialog.SetShowHelp(this.m_labelLogConfig, ((bool)(resources.GetObject("m_labelLogConfig.ShowHelp"))));
			// 
			// m_errorProvider
			// 
			this.m_errorProvider.ContainerControl = this;
			// 
			// AdvancedSettingsForm
			// 
			this.AcceptButton = this.m_okButton;
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this.m_cancelButton;
			this.Controls.Add(this.m_tableLayoutPanel);
			this.Controls.Add(this.m_resetButton);
			this.Controls.Add(this.m_helpButton);
			this.Controls.Add(this.m_okButton);
			this.Controls.Add(this.m_cancelButton);
			this.HelpKeyword = "ID_advancedSettings.htm";
			this.m_helpProviderDialog.SetHelpKeyword(this, resources.GetString("$this.HelpKeyword"));
			this.m_helpProviderDialog.SetHelpNavigator(this, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("$this.HelpNavigator"))));
			this.Name = "AdvancedSettingsForm";
			this.m_helpProviderDialog.SetShowHelp(this, ((bool)(resources.GetObject("$this.ShowHelp"))));
			this.m_groupBoxConnection.ResumeLayout(false);
			this.m_groupBoxConnection.PerformLayout();
			this.m_groupBoxImpersonation.ResumeLayout(false);
			this.m_groupBoxImpersonation.PerformLayout();
			this.m_tableLayoutPanel.ResumeLayout(false);
			this.m_groupBoxLogConfig.ResumeLayout(false);
			this.m_groupBoxLogConfig.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.m_serverSpinEdit.Properties)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.m_consoleSpinEdit.Properties)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.m_errorProvider)).EndInit();
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// Gets the flag whether the impersonation settings are changed
		/// </summary>
		public bool HasImpersonationSettingsChanged
		{
			// Set in OnApply before any saving happens, so it is true after an impersonation edit
			// even if a later save step fails; it stays false until OK passes validation.
			get { return m_hasImpersonationSettingsChanged; }
		}

		#region Control updated event handlers

		private void m_textBoxImpersonationUserName_TextChanged(object sender, EventArgs e)
		{
			// Marks the group dirty on every text change, including those caused by PopulateUI,
			// which is why loading clears the flags afterwards.
			OnStateChange(ConfigurationState.Impersonation);
			ValidationUtil.ValidateUserInput(m_errorProvider, m_textBoxImpersonationUserName,
				ValidationChecks.ValidateInvalidChars);
		}

		private void m_textBoxImpersonationPassword_TextChanged(object sender, EventArgs e)
		{
			OnStateChange(ConfigurationState.Impersonation);
			// Only clears a previous error marker; the password is checked for emptiness when OK
			// is pressed.
			m_errorProvider.SetError(m_textBoxImpersonationPassword, null);
		}

		private void m_textBoxConnectionTimeout_TextChanged(object sender, EventArgs e)
		{
			OnStateChange(ConfigurationState.Connection);
			// While typing, an empty box is allowed; emptiness is checked on Leave and on OK, and
			// zero only on OK.
			ValidationUtil.ValidateUserInput(m_errorProvider, m_textBoxConnectionTimeout,
				ValidationChecks.ValidateIsPositiveNumber
				| ValidationChecks.ValidateInvalidChars);
		}

		private void m_textBoxConnectionTimeout_Leave(object sender, EventArgs e)
		{
			if (!ValidationUtil.ValidateUserInput(m_errorProvider, m_textBoxConnectionTimeout,
				ValidationChecks.ValidateNotEmpty
				| ValidationChecks.ValidateIsPositiveNumber
				| ValidationChecks.ValidateInvalidChars))
			{
				// Focus is moved back to the invalid box, with its error marker still shown.
				m_textBoxConnectionTimeout.Select();
			}
		}

		private void m_resetButton_Click(object sender, EventArgs e)
		{
			OnResetConfiguration();
		}

		private void m_okButton_Click(object sender, EventArgs e)
		{
			// A failed validation or save leaves the dialog open with error markers or a message,
			// so the user can correct the input and press OK again.
			bool success = OnApply();

			if (!success)
				return;

			this.DialogResult = DialogResult.OK;
			this.Close();
		}

		private void m_cancelButton_Click(object sender, EventArgs e)
		{
			// The log check runs a comparison, so edits to the log controls count here even though
			// they raise no flag.
			if (HasStateChanged(ConfigurationState.Impersonation)
				|| HasStateChanged(ConfigurationState.Connection)
				|| HasStateChanged(ConfigurationState.LogFileConfiguration))
			{
				DialogResult result = ManagerMessageBox.Show(
					Resource.ResourceUtil.GetString("confirmCancelMsg"),
					ButtonConfiguration.YesNo);

				if (result == DialogResult.Yes)
				{
					// Setting DialogResult on a modal form closes it, so no Close call is needed
					// on this path.
					this.DialogResult = DialogResult.Cancel;
				}
				else
				{
					// The button's own DialogResult of Cancel is applied to the form before its
					// Click handlers run, so None is what keeps the dialog open after No.
					this.DialogResult = DialogResult.None;
				}
			}
			else
			{
				this.DialogResult = DialogResult.Cancel;
				this.Close();
			}
		}

		private void m_helpButton_Click(object sender, EventArgs e)
		{
			ShowHelp();
		}

		private void m_limitConsoleLogNumber_CheckedChanged(object sender, EventArgs e)
		{
			CheckBoxCheckedChanged(m_limitConsoleLogNumber, m_consoleSpinEdit);
		}

		private void m_limitServerLogNumber_CheckedChanged(object sender, EventArgs e)
		{
			CheckBoxCheckedChanged(m_limitServerLogNumber, m_serverSpinEdit);
		}

		#endregion

		#region methods

		private bool OnFormLoad()
		{
			bool success = true;

			try
			{
				// These objects are kept in fields and later edited in place by
				// UpdateImpersonatingUser and UpdateConnectionParameters.
				m_impersonatingUserObj = ConfigService.GetImpersonatingUser(false);
				m_connectParameterObj = ConfigService.GetConnectionParam(false);
				PopulateUI(m_impersonatingUserObj, m_connectParameterObj);
				GetKeepForDaysNumberForLogFiles();
				ConfigLogFileSettings(m_consoleLogFileNumber, m_serverLogFileNumber);

				// Initialize state machine
				ResetState(ConfigurationState.Impersonation);
				ResetState(ConfigurationState.Connection);
			}
			catch (Exception ex)
			{
				ManagerMessageBox.Show(ex);
				// Flips true to false; the exception is shown instead of escaping from the
				// constructor.
				success = !success;
			}

			return success;
		}

		private void GetKeepForDaysNumberForLogFiles()
		{
			GetCurrentKeepForDaysNumbers();
			GetDefaultKeepForDaysNumbers();
		}

		private void GetCurrentKeepForDaysNumbers()
		{
			m_consoleLogFileNumber = new ConsoleLogFileInformation().KeepForDaysNumber;
			m_serverLogFileNumber = new FilestoreLogFileInformation().KeepForDaysNumber;
		}

		private void GetDefaultKeepForDaysNumbers()
		{
			m_defaultConsoleLogKeepForDaysNumber = DefaultLogFileKeepNumberDays;
			m_defaultServerLogKeepForDaysNumber = ConfigService.GetServerLog(true).KeepFor;
		}

		private bool HasLogFileConfigurationChanged()
		{
			bool hasChanged = false;
			// True if either the console or the server log settings differ from what was loaded.
			hasChanged |= HasLogFileConfigurationChanged(m_consoleLogFileNumber, m_limitConsoleLogNumber, m_consoleSpinEdit);
			hasChanged |= HasLogFileConfigurationChanged(m_serverLogFileNumber, m_limitServerLogNumber, m_serverSpinEdit);
			return hasChanged;
		}

		private bool HasLogFileConfigurationChanged(int originalValue, CheckBox relatedheckBox, DevExpress.XtraEditors.SpinEdit editor)
		{
			// Three cases count as a change: cleanup was off (-1) and the box is now checked;
			// cleanup was on and the box is now unchecked; or it stays on but the spin value
			// differs. Example: loaded 10, checked, spin 12 gives true; loaded -1 and unchecked
			// gives false whatever the spin shows.
			if (originalValue == DefaultLogFileKeepNumberDays && relatedheckBox.Checked ||
				(originalValue != DefaultLogFileKeepNumberDays && !relatedheckBox.Checked) ||
				(originalValue != DefaultLogFileKeepNumberDays && relatedheckBox.Checked && originalValue != Convert.ToInt32(editor.Value)))
			{
				return true;
			}

			return false;
		}

		private void CheckBoxCheckedChanged(CheckBox changedCheckBox, DevExpress.XtraEditors.SpinEdit editor)
		{
			// The value stays in a disabled editor but is ignored on save, which writes -1 for an
			// unchecked box.
			editor.Enabled = changedCheckBox.Checked;
		}

		private void ConfigLogFileSettings(int consoleLogKeepForDaysNumber, int serverLogKeepForDaysNumber)
		{
			// Initialize Console Log Editor
			bool enableCheckBoxNumberControl1 = IsCleanupEnabled(consoleLogKeepForDaysNumber);

			// Setting Checked raises CheckedChanged only when the state actually changes, so
			// Enabled is also set explicitly below.
			m_limitConsoleLogNumber.Checked = enableCheckBoxNumberControl1;
			m_consoleSpinEdit.Properties.MinValue = MinLogFilesNumber;
			m_consoleSpinEdit.Properties.MaxValue = MaxLogFilesNumber;
			// MinValue and MaxValue are set before Value so the range is in place when the value
			// arrives. Example: 20 gives a checked box and an enabled editor showing 20; -1 gives
			// an unchecked box and a disabled editor showing 6.
			m_consoleSpinEdit.Value = enableCheckBoxNumberControl1 ? consoleLogKeepForDaysNumber : MinLogFilesNumber;
			m_consoleSpinEdit.Enabled = enableCheckBoxNumberControl1;

			// Initialize Filestore Server Log Editor
			bool enableCheckBoxNumberControl2 = IsCleanupEnabled(serverLogKeepForDaysNumber);

			m_limitServerLogNumber.Checked = enableCheckBoxNumberControl2;
			m_serverSpinEdit.Properties.MinValue = MinLogFilesNumber;
			m_serverSpinEdit.Properties.MaxValue = MaxLogFilesNumber;
			m_serverSpinEdit.Value = enableCheckBoxNumberControl2 ? serverLogKeepForDaysNumber : MinLogFilesNumber;
			m_serverSpinEdit.Enabled = enableCheckBoxNumberControl2;
		}

		private bool IsCleanupEnabled(int keepForDaysNumber)
		{
			// Any value other than -1 counts as enabled, including 0.
			return keepForDaysNumber != DefaultLogFileKeepNumberDays;
		}

		private void ConfigLogFileEditors()
		{
		}

		private bool OnResetConfiguration()
		{
			bool success = true;

			try
			{
				// Filling the boxes raises TextChanged, which marks a group dirty only where the
				// text actually differs, so OK later saves just the groups the reset altered;
				// nothing is saved until then.
				PopulateUI(ConfigService.GetImpersonatingUser(true), ConfigService.GetConnectionParam(true));
				ResetDefaultLogFileSettings();
			}
			catch (Exception value)
			{
				ManagerMessageBox.Show(value);
				success = !success;
			}

			return success;
		}

		private void ResetDefaultLogFileSettings()
		{
			// Applies the defaults read at load; whether they differ from the loaded values is
			// decided later by comparison.
			ConfigLogFileSettings(m_defaultConsoleLogKeepForDaysNumber, m_defaultServerLogKeepForDaysNumber);
		}

		private bool OnApply()
		{
			// Validation must pass first; the impersonation flag is read before saving because
			// UpdateImpersonatingUser clears it once saved.
			if (!ValidateAllUserInputs())
				return false;

			// flag the impersonation settings have changed
			m_hasImpersonationSettingsChanged = HasStateChanged(ConfigurationState.Impersonation);

			return UpdateServerSettings();
		}

		private void OnStateChange(ConfigurationState state)
		{
			switch (state)
			{
				case ConfigurationState.Impersonation:
					if (m_impersonationDataChanged == false)
						m_impersonationDataChanged = true;
					break;
				case ConfigurationState.Connection:
					if (m_connectionDataChanged == false)
						m_connectionDataChanged = true;
					break;
			}
		}

		private bool HasStateChanged(ConfigurationState state)
		{
			switch (state)
			{
				case ConfigurationState.Impersonation:
					return m_impersonationDataChanged;
				case ConfigurationState.Connection:
					return m_connectionDataChanged;
				case ConfigurationState.LogFileConfiguration:
					return HasLogFileConfigurationChanged();
				default:
					return true;
			}
		}

		private void ResetState(ConfigurationState state)
		{
			switch (state)
			{
				case ConfigurationState.Impersonation:
					m_impersonationDataChanged = false;
					break;
				case ConfigurationState.Connection:
					m_connectionDataChanged = false;
					break;
			}
		}

		private bool UpdateServerSettings()
		{
			bool success = true;

			try
			{
				// Steps run in this order and stop at the first exception; a group saved before it
				// has its flag cleared, so a retry does not save it again.
				UpdateImpersonatingUser();
				UpdateConnectionParameters();
				UpdateLogFileNumbers();
			}
			catch (Exception ex)
			{
				ManagerMessageBox.Show(ex);

				success = !success;
			}

			return success;
		}

		private void UpdateLogFileNumbers()
		{
			// Update Filestore Server LogFile Number
			if (HasLogFileConfigurationChanged(m_serverLogFileNumber, m_limitServerLogNumber,
																				 m_serverSpinEdit))
			{
				// An unchecked box writes -1 to turn cleanup off; a checked one writes the spin
				// value, within 6 to 99.
				int newValue = m_limitServerLogNumber.Checked
														 ? Convert.ToInt32(m_serverSpinEdit.Value)
														 : DefaultLogFileKeepNumberDays;
				ConfigService.SetServerLogRetention(newValue);
			}

			// Update Console Log Number
			if (HasLogFileConfigurationChanged(m_consoleLogFileNumber, m_limitConsoleLogNumber,
																				 m_consoleSpinEdit))
			{
				var c = System.Configuration.ConfigurationManager.OpenExeConfiguration(System.Configuration.ConfigurationUserLevel.None);
				if (c != null)
				{
					var config = c.GetSection("connectivity.server.common/logging") as DictionarySection;
					if (config != null)
					{
						// update the keep-days option in the logging section
						int newValue = m_limitConsoleLogNumber.Checked ? Convert.ToInt32(m_consoleSpinEdit.Value) : DefaultLogFileKeepNumberDays;
						// Removing first leaves at most one entry for the key before the new value
						// is added.
						config.Entries.Remove(LogFileKeepNumberDaysProperty);
						config.Entries.Add(LogFileKeepNumberDaysProperty, newValue.ToString());
						c.Save();
						// Save writes the file; RefreshSection drops the cached section so later
						// reads in this process see the new value.
						System.Configuration.ConfigurationManager.RefreshSection("connectivity.server.common/logging");
					}
				}
			}
		}

		private void UpdateImpersonatingUser()
		{
			if (!HasStateChanged(ConfigurationState.Impersonation))
				return;

			// The user name is trimmed before saving; the password is saved exactly as typed.
			string username = m_textBoxImpersonationUserName.Text.Trim();
			string password = m_textBoxImpersonationPassword.Text;

			// ResetUserInfo runs in finally, so it happens whether or not saving succeeds, while
			// the dirty flag is cleared only after a successful save.
			try
			{
				m_impersonatingUserObj.UserName = username;
				m_impersonatingUserObj.Password = password;
				ConfigService.SetImpersonatingUser(m_impersonatingUserObj);
			}
			finally
			{
				// always reload the impersonating user info.
				ImpersonateUser.Instance.ResetUserInfo();
			}

			ResetState(ConfigurationState.Impersonation);
		}

		private void UpdateConnectionParameters()
		{
			if (!HasStateChanged(ConfigurationState.Connection))
				return;

			string connectionTimeout = m_textBoxConnectionTimeout.Text.Trim();
			try
			{
				// The text is read as whole seconds, so "30" becomes a 30-second TimeSpan; a parse
				// failure propagates to UpdateServerSettings without setting an error marker.
				m_connectParameterObj.ExecutionTimeout = TimeSpan.FromSeconds(int.Parse(connectionTimeout));

				ConfigService.SetConnectionParam(m_connectParameterObj);
			}
			catch (System.Configuration.ConfigurationErrorsException ex)
			{
				// 	The consumer of the configuration object has tried to modify a setting 
				// to a value that is invalid. You can catch this exception in the calling 
				// code so the user can try again.

				// https://msdn.microsoft.com/en-us/library/system.configuration.configurationerrorsexception.aspx
				// Typically, this exception is thrown when a user tries to update a section or element 
				// to a value that is not permitted, or when configuration data cannot be evaluated or 
				// parsed.
				m_errorProvider.SetError(m_textBoxConnectionTimeout, ex.Message);
				// Rethrown so UpdateServerSettings shows the message and reports failure; the
				// dirty flag stays set for the next attempt.
				throw;
			}

			ResetState(ConfigurationState.Connection);
		}

		private void PopulateUI(ImpersonatingUser userObj, ConnectionParameter connObj)
		{
			PopulateImpersonationGroup(userObj);
			PopulateConnectionGroup(connObj);
		}

		private bool PopulateImpersonationGroup(ImpersonatingUser userObj)
		{
			bool success = true;

			try
			{
				// A null object becomes an exception that is shown right here, so PopulateUI still
				// goes on to the connection group.
				if (userObj == null)
					throw new Exception(Resource.ResourceUtil.GetString("undefinedImpersonatingUser"));

				m_textBoxImpersonationUserName.Text = userObj.UserName;
				m_textBoxImpersonationPassword.Text = userObj.Password;
				ValidationUtil.ValidateUserInput(m_errorProvider, m_textBoxImpersonationUserName, ValidationChecks.None);
				ValidationUtil.ValidateUserInput(m_errorProvider, m_textBoxImpersonationPassword, ValidationChecks.None);
			}
			catch (Exception ex)
			{
				ManagerMessageBox.Show(ex);
				success = !success;
			}

			return success;
		}

		private bool PopulateConnectionGroup(ConnectionParameter connObj)
		{
			bool success = true;

			try
			{
				if (connObj == null)
					throw new Exception(Resource.ResourceUtil.GetString("undefinedConnectionParameter"));

				// The timeout is shown in seconds, so a 90-second timeout displays "90".
				m_textBoxConnectionTimeout.Text = connObj.ExecutionTimeout.TotalSeconds.ToString();

			}
			catch (Exception ex)
			{
				ManagerMessageBox.Show(ex);
				success = !success;
			}

			return success;
		}

		private bool ValidateAllUserInputs()
		{
			bool validated = true;

			// &= rather than && so both groups are validated and show their error markers even
			// when the first fails.
			validated &= ValidateImpersonationGroupInput();
			validated &= ValidateConnectionGroupInput();

			return validated;
		}

		private bool ValidateImpersonationGroupInput()
		{
			bool validated = true;

			validated &= ValidationUtil.ValidateUserInput(m_errorProvider, m_textBoxImpersonationUserName,
				ValidationChecks.ValidateNotEmpty
				| ValidationChecks.ValidateInvalidChars);

			validated &= ValidationUtil.ValidateUserInput(m_errorProvider, m_textBoxImpersonationPassword,
				ValidationChecks.ValidatePasswordNotEmpty);

			// The credential check is attempted only once both fields pass their basic checks.
			if (!validated)
				return false;

			validated &= ValidationUtil.ValidateImpersonateUser(m_errorProvider, m_textBoxImpersonationUserName,
				m_textBoxImpersonationPassword);

			return validated;
		}

		private bool ValidateConnectionGroupInput()
		{
			bool validated = true;

			// Adds the non-zero check that the typing and Leave checks omit, so "0" is rejected
			// only when OK is pressed.
			validated &= ValidationUtil.ValidateUserInput(m_errorProvider, m_textBoxConnectionTimeout,
				ValidationChecks.ValidateNotEmpty
				| ValidationChecks.ValidateIsPositiveNumber
				| ValidationChecks.ValidateInvalidChars
				| ValidationChecks.ValidateIsNonZeroNumber);

			return validated;
		}

		protected override void CommonDialog_Load(object sender, EventArgs e)
		{
			base.CommonDialog_Load(sender, e);
		}


		#endregion methods

	}
}
