using System;
using System.ComponentModel;
using System.Web;
using System.Web.SessionState;
using System.Collections.Generic;
using Connectivity.Services.Job;
using Connectivity.Proxies.Utils;
using Connectivity.WebClient.Framework;
using Connectivity.Services.Document;
using Autodesk.DataManagement.Client.Framework.Vault.Results;
using Autodesk.DataManagement.Client.Framework.Vault.Currency.Connections;
using static Autodesk.DataManagement.Client.Framework.Vault.Library;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

/// <summary>
/// Logs in with the entered credentials, queues a DWF creation job for the file given by "fileid",
/// then logs out again.
/// </summary>
public class Forms_Prompt : Connectivity.WebClient.Application.BasePage, IRequiresSessionState
  {
  private long m_fileIterationId = 0;
  protected Label Label2;
  protected TextBox m_userTextBox;
  protected Label Label3;
  protected TextBox m_passwordInput;
  protected Button loginBtn;
  protected HtmlInputButton cancelButton;
  protected HtmlGenericControl logInDiv;
  protected Label msgLable;
  protected Button m_closeButton;
  protected HtmlGenericControl messageDiv;
  protected HtmlForm form1;

  protected void Page_Load(object sender, System.EventArgs e)
    {
    string fileIterationId = Request.QueryString["fileid"];
    // A missing or non-numeric fileid throws here, outside any try block.
    m_fileIterationId = long.Parse(fileIterationId);

    loginBtn.Text = GetLocalizedString("IDS_LOGIN_LOGINBTN_TEXT");
    cancelButton.Value = GetLocalizedString("IDS_CONFIG_CANCELBTN_TEXT");
    Label2.Text = GetLocalizedString("IDS_LOGIN_LABEL2_TEXT");
    Label3.Text = GetLocalizedString("IDS_LOGIN_LABEL3_TEXT");
    m_closeButton.Text = GetLocalizedString("IDS_INFOFORM_OK_BUTTON_TEXT");
    }

  protected void loginBtn_Click(object sender, System.EventArgs e)
    {      
    Connection myCon = null;

    try
      {
      AuthenticationFlags myAuthFlags;
      // A backslash in the user name selects ExternalUser authentication. Any other name uses
      // Standard.
      if ((m_userTextBox.Text).IndexOf('\\') < 0)
        myAuthFlags = AuthenticationFlags.Standard;
      else
        myAuthFlags = AuthenticationFlags.ExternalUser; 

      // A null password is sent as an empty string.
      LogInResult myLogInResult = ConnectionManager.LogIn(BasePSSecurityContext.Server, BasePSSecurityContext.Vault, m_userTextBox.Text, m_passwordInput.Text == null ? string.Empty : m_passwordInput.Text, myAuthFlags, null);
      if (myLogInResult.Success == true)
        {
        //Log the user in
        myCon = myLogInResult.Connection;

        Connectivity.Services.Document.File file = FileGateway.GetFileByVersionId(m_fileIterationId);
        DwfCreateJob DwfJob = new DwfCreateJob(myCon.Vault, m_fileIterationId, file.Name);

        // The capacity of 2 is only initial; every job parameter is copied.
        List<JobParamInfo> JobParams = new List<JobParamInfo>(2);
        foreach (string key in DwfJob.Params.Keys)
          {
          JobParams.Add(new JobParamInfo(key, DwfJob.Params[key]));
          }

        // Create the common proxy info
        CommonProxyInfo info = new CommonProxyInfo();

        // Add a new job to the job queue
        JobQueue queue = new JobQueue(info);
        queue.AddJob(myCon, DwfJob.JobType, JobParams, DwfJob.Description, 10);

        msgLable.Text = GetLocalizedString("IDS_FILEGENERAL_UPDATEINFO_TEXT");
        this.Page.Title = GetLocalizedString("IDS_INFOFORM_TITLE_TEXT");

        messageDiv.Visible = true;
        logInDiv.Visible = false;
        m_closeButton.Focus(); 
        }
      else
        {
        // On a failed login the connection stays null, so nothing is logged out below.
        ExplorerMessageBox.Show(myLogInResult.Exception);
        }
      }
    catch (Exception ex)
      {
      ExplorerMessageBox.Show(ex);
      }
    finally
      {
      // Runs whether queueing succeeded or threw, so a successful login never leaves its
      // connection open.
      if (myCon != null)
        {
        ConnectionManager.LogOut(myCon);
        }
      }
    }

  #region Properties
  protected new System.Web.Profile.DefaultProfile Profile
    {
    get { return (System.Web.Profile.DefaultProfile)this.Context.Profile; }
    }

  protected new ASP.global_asax ApplicationInstance
    {
    get { return (ASP.global_asax)this.Context.ApplicationInstance; }
    }
  #endregion
  }
