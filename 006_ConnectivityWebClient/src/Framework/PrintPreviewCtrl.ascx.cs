/*
 * Shows a print-preview control only when the hosting page implements IPrintPreviewConsumer and
 * reports itself enabled, and hides it in print view. The control becomes visible in Page_Load and
 * may be hidden again at PreRender, after the page has run its own load. GetAction builds the
 * preview request URL, and GetFormData forwards to the page, returning an empty array rather than
 * null.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;

using Connectivity.WebClient.Application;
using Connectivity.WebClient.Framework;

namespace Connectivity.WebClient.Framework
{
    /// <summary>
    /// The print preview user control.
    /// </summary>
    public partial class PrintPreviewCtrl : BaseUserControl
    {
        #region Non-Public Events

        /// <summary>
        /// Determine if the print preview control is enable.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void Page_Load(object sender, EventArgs e)
        {
            PreRender += new EventHandler(OnPreRender);
            this.Visible = true;
        }

        private void OnPreRender(object sender, EventArgs e)
        {
            IPrintPreviewConsumer consumer = Consumer;
            // A page that does not implement the interface hides the control just like one that is
            // disabled.
            if (consumer == null || !consumer.Enabled)
            {
                this.Visible = false;
            }

            // Print view always hides the control, even for an enabled consumer.
            if (GenericUtil.IsPrintView())
            {
                this.Visible = false;
            }
        }

        #endregion

        #region Protected Events

        /// <summary>
        /// Get a reference to IPrintPreviewConsumer
        /// </summary>
        protected IPrintPreviewConsumer Consumer
        {
            get { return Page as IPrintPreviewConsumer; }
        }

        /// <summary>
        /// Get action URL
        /// </summary>
        /// <returns>String</returns>
        protected string GetAction()
        {
            string url = Request.RawUrl;

            // Picks '&' when the request already has parameters. Example:
            // "/Item.aspx?iterationId=5" becomes "/Item.aspx?iterationId=5&preview=true", and
            // "/Item.aspx" becomes "/Item.aspx?preview=true".
            url += (Request.QueryString.Count > 0) ? '&' : '?';
            url += "preview=true";

            return url;
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Get html form
        /// </summary>
        /// <returns>FormData[]</returns>
        public FormData[] GetFormData()
        {
            FormData[] newFormData = null;
            IPrintPreviewConsumer consumer = Consumer;
            if (consumer != null)
            {
                newFormData = consumer.GetFormData();
            }

            // Callers always get an array: no consumer, or a null answer from it, gives zero
            // elements.
            if (newFormData == null)
            {
                newFormData = new FormData[0];
            }

            return newFormData;
        }

        #endregion
    }
}
