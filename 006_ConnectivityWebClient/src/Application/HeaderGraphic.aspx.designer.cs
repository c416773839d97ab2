namespace Connectivity.WebClient.Application
{
    public partial class GraphicUpload
    {
        protected System.Web.UI.WebControls.Label displayLabel;

        protected System.Web.UI.WebControls.Label nameLabel;

        protected System.Web.UI.HtmlControls.HtmlInputFile m_uploadFileField;

        protected System.Web.UI.WebControls.Label imageSizeLabel;

        protected System.Web.UI.WebControls.Button doneBtn;

        protected System.Web.UI.WebControls.Button cancelBtn;
    }
}
