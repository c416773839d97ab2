// Stand-in for the Janus web edit controls: a combo box of items with images, and a calendar
// combo, over plain HTML inputs.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Janus.Web.GridEX.EditControls
{
    public class ComboBoxItem
    {
        public string Text { get; set; }
        public string Image { get; set; }
        public object Value { get; set; }
    }

    /// <summary>A drop-down list of items, each shown with its image's address as a data attribute; the values are the items' values as text.</summary>
    public class ComboBox : WebControl, IPostBackDataHandler
    {
        private readonly List<ComboBoxItem> m_items = new List<ComboBoxItem>();

        public ComboBox()
            : base(HtmlTextWriterTag.Select)
        {
        }

        public List<ComboBoxItem> Items
        {
            get { return m_items; }
        }

        public ComboBoxItem SelectedItem { get; set; }

        protected override void AddAttributesToRender(HtmlTextWriter writer)
        {
            writer.AddAttribute(HtmlTextWriterAttribute.Name, UniqueID);
            base.AddAttributesToRender(writer);
        }

        protected override void RenderContents(HtmlTextWriter writer)
        {
            foreach (ComboBoxItem item in m_items)
            {
                writer.Write("<option value=\"" + HttpUtility.HtmlAttributeEncode(Convert.ToString(item.Value)) + "\"");
                if (!string.IsNullOrEmpty(item.Image))
                    writer.Write(" data-image=\"" + HttpUtility.HtmlAttributeEncode(item.Image) + "\"");
                writer.Write((item == SelectedItem ? " selected=\"selected\">" : ">") + HttpUtility.HtmlEncode(item.Text) + "</option>");
            }
        }

        public bool LoadPostData(string postDataKey, NameValueCollection postCollection)
        {
            SelectedItem = m_items.Find(i => Convert.ToString(i.Value) == postCollection[postDataKey]) ?? SelectedItem;
            return false;
        }

        public void RaisePostDataChangedEvent()
        {
        }
    }
}

namespace Janus.Web.GridEX.EditControls.CalendarCombo
{
    /// <summary>A date input; a disabled one keeps its date through post-backs.</summary>
    public class CalendarCombo : WebControl, IPostBackDataHandler
    {
        public CalendarCombo()
            : base(HtmlTextWriterTag.Input)
        {
        }

        public DateTime Value
        {
            get { return ViewState["Value"] is DateTime ? (DateTime)ViewState["Value"] : DateTime.Today; }
            set { ViewState["Value"] = value; }
        }

        protected override void AddAttributesToRender(HtmlTextWriter writer)
        {
            writer.AddAttribute(HtmlTextWriterAttribute.Type, "date");
            writer.AddAttribute(HtmlTextWriterAttribute.Name, UniqueID);
            writer.AddAttribute(HtmlTextWriterAttribute.Value, Value.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture));
            base.AddAttributesToRender(writer);
        }

        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
            if (Page != null)
                Page.RegisterRequiresPostBack(this);
        }

        public bool LoadPostData(string postDataKey, NameValueCollection postCollection)
        {
            DateTime date;
            if (DateTime.TryParseExact(postCollection[postDataKey], "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out date))
                Value = date;
            return false;
        }

        public void RaisePostDataChangedEvent()
        {
        }
    }
}
