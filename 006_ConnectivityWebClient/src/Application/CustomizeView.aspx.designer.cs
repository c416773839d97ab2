namespace Connectivity.WebClient.Application
{
    public partial class CustomizeView
    {
        protected System.Web.UI.WebControls.Label labelTitle;

        protected System.Web.UI.WebControls.Label discriptionlabel1;

        protected System.Web.UI.WebControls.Label discriptionlabel2;

        protected System.Web.UI.WebControls.Label Label1;

        protected System.Web.UI.WebControls.Label Label2;

        protected System.Web.UI.HtmlControls.HtmlSelect m_allFieldsListBox;

        protected System.Web.UI.HtmlControls.HtmlInputButton m_addButton;

        protected System.Web.UI.HtmlControls.HtmlInputButton m_removeButton;

        protected System.Web.UI.HtmlControls.HtmlInputButton m_moveUpButton;

        protected System.Web.UI.HtmlControls.HtmlInputButton m_moveDownButton;

        protected System.Web.UI.HtmlControls.HtmlInputHidden m_hiddenSelectedList;

        protected System.Web.UI.HtmlControls.HtmlSelect m_selFieldsListBox;

        protected System.Web.UI.WebControls.Button doneBtn;

        protected System.Web.UI.WebControls.Button cancelBtn;
    }
}
