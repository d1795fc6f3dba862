// Stand-in for the DevExpress ASP.NET editors, which can't be had here: only the members the pages
// and their markup use, each doing its work as a plain HTML input posted back.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace DevExpress.Web.ASPxEditors
{
    public class ASPxTextBox : TextBox
    {
        public object Value
        {
            get { return Text == "" ? null : Text; }
            set { Text = Convert.ToString(value, CultureInfo.InvariantCulture); }
        }
    }

    // The date travels as yyyy-MM-dd in a text input.
    public class ASPxDateEdit : ASPxTextBox
    {
        public DateTime Date
        {
            get { return Text == "" ? DateTime.MinValue : DateTime.Parse(Text, CultureInfo.InvariantCulture); }
            set { Text = value.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture); }
        }

        public new object Value
        {
            get { return Text == "" ? null : (object)Date; }
            set { Date = Convert.ToDateTime(value); }
        }
    }

    public class ListEditItem
    {
        public string Text { get; set; }
        public object Value { get; set; }
    }

    [ParseChildren(true), PersistChildren(false)]
    public class ASPxComboBox : WebControl, IPostBackDataHandler
    {
        readonly List<ListEditItem> items = new List<ListEditItem>();

        [PersistenceMode(PersistenceMode.InnerProperty)]
        public List<ListEditItem> Items { get { return items; } }

        public bool AutoPostBack { get; set; }

        public int SelectedIndex
        {
            get { return (int)(ViewState["SelectedIndex"] ?? -1); }
            set { ViewState["SelectedIndex"] = value; }
        }

        public ListEditItem SelectedItem { get { return SelectedIndex >= 0 && SelectedIndex < items.Count ? items[SelectedIndex] : null; } }

        public object Value { get { return SelectedItem == null ? null : SelectedItem.Value; } }

        public event EventHandler SelectedIndexChanged;

        protected override HtmlTextWriterTag TagKey { get { return HtmlTextWriterTag.Select; } }

        protected override void AddAttributesToRender(HtmlTextWriter writer)
        {
            writer.AddAttribute(HtmlTextWriterAttribute.Name, UniqueID);
            if (AutoPostBack) writer.AddAttribute("onchange", Page.ClientScript.GetPostBackEventReference(this, ""));
            base.AddAttributesToRender(writer);
        }

        protected override void RenderContents(HtmlTextWriter writer)
        {
            if (SelectedIndex < 0) writer.Write("<option value=\"\" selected=\"selected\"></option>");
            for (int i = 0; i < items.Count; i++)
            {
                writer.AddAttribute(HtmlTextWriterAttribute.Value, Convert.ToString(items[i].Value));
                if (i == SelectedIndex) writer.AddAttribute(HtmlTextWriterAttribute.Selected, "selected");
                writer.RenderBeginTag(HtmlTextWriterTag.Option);
                writer.WriteEncodedText(items[i].Text);
                writer.RenderEndTag();
            }
        }

        public bool LoadPostData(string postDataKey, NameValueCollection postCollection)
        {
            int index = items.FindIndex(item => Convert.ToString(item.Value) == postCollection[postDataKey]);
            if (index == SelectedIndex) return false;
            SelectedIndex = index;
            return true;
        }

        public void RaisePostDataChangedEvent()
        {
            if (SelectedIndexChanged != null) SelectedIndexChanged(this, EventArgs.Empty);
        }
    }
}

namespace DevExpress.Web.ASPxPopupControl
{
    public class ASPxPopupControl : Panel { }
}
