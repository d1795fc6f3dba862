// Stand-in for the DevExpress ASP.NET grid, which can't be had here: only the members the pages and
// their markup use. The grid renders a plain HTML table; sorting, filtering, Delete and the
// client-side PerformCallback are ordinary postbacks to the grid.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Text.RegularExpressions;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace DevExpress.Web.Data
{
    public class ASPxDataDeletingEventArgs : CancelEventArgs
    {
        readonly OrderedDictionary keys = new OrderedDictionary();
        public OrderedDictionary Keys { get { return keys; } }
    }

    public delegate void ASPxDataDeletingEventHandler(object sender, ASPxDataDeletingEventArgs e);
}

namespace DevExpress.Web.ASPxGridView
{
    using DevExpress.Web.Data;

    public class GridViewColumn
    {
        public string Caption { get; set; }
        public int VisibleIndex { get; set; }
    }

    public class GridViewDataColumn : GridViewColumn
    {
        public string FieldName { get; set; }
    }

    public class GridViewDataTextColumn : GridViewDataColumn { }

    public class GridViewCommandColumnButton
    {
        public bool Visible { get; set; }
    }

    public class GridViewCommandColumn : GridViewColumn
    {
        readonly GridViewCommandColumnButton deleteButton = new GridViewCommandColumnButton();

        [PersistenceMode(PersistenceMode.InnerProperty)]
        public GridViewCommandColumnButton DeleteButton { get { return deleteButton; } }
    }

    public class ASPxGridViewSettings
    {
        readonly StateBag state;
        internal ASPxGridViewSettings(StateBag state) { this.state = state; }

        public bool ShowFilterRow
        {
            get { return (bool)(state["ShowFilterRow"] ?? false); }
            set { state["ShowFilterRow"] = value; }
        }
    }

    public class ASPxGridViewCommandButtonEventArgs : EventArgs
    {
        public ASPxGridViewCommandButtonEventArgs(int visibleIndex) { VisibleIndex = visibleIndex; Enabled = true; }
        public int VisibleIndex { get; private set; }
        public bool Enabled { get; set; }
    }

    public class ASPxGridViewCustomCallbackEventArgs : EventArgs
    {
        public ASPxGridViewCustomCallbackEventArgs(string parameters) { Parameters = parameters; }
        public string Parameters { get; private set; }
    }

    public class ASPxGridViewClientJSPropertiesEventArgs : EventArgs
    {
        readonly Dictionary<string, object> properties = new Dictionary<string, object>();
        public Dictionary<string, object> Properties { get { return properties; } }
    }

    public delegate void ASPxGridViewCommandButtonEventHandler(object sender, ASPxGridViewCommandButtonEventArgs e);
    public delegate void ASPxGridViewCustomCallbackEventHandler(object sender, ASPxGridViewCustomCallbackEventArgs e);
    public delegate void ASPxGridViewClientJSPropertiesEventHandler(object sender, ASPxGridViewClientJSPropertiesEventArgs e);

    [ParseChildren(true), PersistChildren(false)]
    public class ASPxGridView : WebControl, IPostBackEventHandler
    {
        readonly List<GridViewColumn> columns = new List<GridViewColumn>();
        DataView bound;
        DataView rendered;

        [PersistenceMode(PersistenceMode.InnerProperty)]
        public List<GridViewColumn> Columns { get { return columns; } }

        public ASPxGridViewSettings Settings { get { return new ASPxGridViewSettings(ViewState); } }
        public string KeyFieldName { get; set; }
        public string ClientInstanceName { get; set; }
        public object DataSource { get; set; }

        public event ASPxDataDeletingEventHandler RowDeleting;
        public event ASPxGridViewCommandButtonEventHandler CommandButtonInitialize;
        public event ASPxGridViewCustomCallbackEventHandler CustomCallback;
        public event ASPxGridViewClientJSPropertiesEventHandler CustomJSProperties;

        public override void DataBind()
        {
            bound = DataSource as DataView ?? (DataSource as DataTable ?? new DataTable()).DefaultView;
        }

        public void ClearSort() { ViewState.Remove("Sort"); }

        internal IEnumerable<GridViewDataColumn> DataColumns
        {
            get { return columns.OfType<GridViewDataColumn>().OrderBy(c => c.VisibleIndex); }
        }

        string FilterValue(GridViewDataColumn column)
        {
            return Settings.ShowFilterRow ? Page.Request.Form[UniqueID + "$Filter$" + column.FieldName] ?? "" : "";
        }

        // The rows as shown: the filter row's texts match literally anywhere in the cell ([, ], * and %
        // bracketed, as a DataView pattern escapes them), then the header's sort.
        internal DataView VisibleRows()
        {
            if (bound == null) DataBind();
            string filter = string.Join(" and ", DataColumns.Where(c => FilterValue(c) != "")
                .Select(c => "Convert([" + c.FieldName + "], 'System.String') like '%" + Regex.Replace(FilterValue(c), @"[\[\]*%]", "[$0]").Replace("'", "''") + "%'"));
            return new DataView(bound.Table, filter, (string)ViewState["Sort"] ?? "", DataViewRowState.CurrentRows);
        }

        public object GetRowValues(int visibleIndex, string fieldName)
        {
            return (rendered ?? VisibleRows())[visibleIndex][fieldName];
        }

        public void RaisePostBackEvent(string eventArgument)
        {
            string[] parts = eventArgument.Split(new[] { '|' }, 2);
            if (parts[0] == "Sort")
                ViewState["Sort"] = (string)ViewState["Sort"] == "[" + parts[1] + "] ASC" ? "[" + parts[1] + "] DESC" : "[" + parts[1] + "] ASC";
            else if (parts[0] == "Delete" && RowDeleting != null)
            {
                var e = new ASPxDataDeletingEventArgs();
                e.Keys[KeyFieldName] = parts[1];
                // The stub reads nothing back from e after the handler: Cancel is ignored and no
                // row is removed. The DevExpress grid instead goes on to delete through its data
                // source unless Cancel is set.
                RowDeleting(this, e);
            }
            else if (parts[0] == "Callback" && CustomCallback != null)
                CustomCallback(this, new ASPxGridViewCustomCallbackEventArgs(parts[1]));
        }

        string PostBack(string argument)
        {
            return Page.ClientScript.GetPostBackEventReference(this, argument);
        }

        protected override void Render(HtmlTextWriter writer)
        {
            var properties = new ASPxGridViewClientJSPropertiesEventArgs();
            if (CustomJSProperties != null) CustomJSProperties(this, properties);
            writer.Write("<script type=\"text/javascript\">window['" + (ClientInstanceName ?? ClientID) + "'] = { PerformCallback: function (arg) { "
                + PostBack("Callback|") .Replace("'Callback|'", "'Callback|' + arg") + "; }"
                + string.Concat(properties.Properties.Select(p => ", " + p.Key + ": '" + Convert.ToString(p.Value).Replace("'", "\\'") + "'")) + " };</script>");
            writer.AddAttribute(HtmlTextWriterAttribute.Id, ClientID);
            writer.AddAttribute(HtmlTextWriterAttribute.Border, "1");
            writer.RenderBeginTag(HtmlTextWriterTag.Table);
            var ordered = columns.OrderBy(c => c.VisibleIndex).ToList();
            writer.RenderBeginTag(HtmlTextWriterTag.Tr);
            foreach (var column in ordered)
            {
                writer.RenderBeginTag(HtmlTextWriterTag.Th);
                var data = column as GridViewDataColumn;
                if (data != null) writer.AddAttribute(HtmlTextWriterAttribute.Href, "javascript:" + PostBack("Sort|" + data.FieldName));
                writer.RenderBeginTag(data != null ? HtmlTextWriterTag.A : HtmlTextWriterTag.Span);
                writer.WriteEncodedText(column.Caption ?? (data != null ? data.FieldName : ""));
                writer.RenderEndTag();
                writer.RenderEndTag();
            }
            writer.RenderEndTag();
            if (Settings.ShowFilterRow)
            {
                writer.RenderBeginTag(HtmlTextWriterTag.Tr);
                foreach (var column in ordered)
                {
                    writer.RenderBeginTag(HtmlTextWriterTag.Td);
                    var data = column as GridViewDataColumn;
                    if (data != null)
                    {
                        writer.AddAttribute(HtmlTextWriterAttribute.Name, UniqueID + "$Filter$" + data.FieldName);
                        writer.AddAttribute(HtmlTextWriterAttribute.Value, FilterValue(data));
                        writer.AddAttribute("onchange", PostBack("Filter|"));
                        writer.RenderBeginTag(HtmlTextWriterTag.Input);
                        writer.RenderEndTag();
                    }
                    writer.RenderEndTag();
                }
                writer.RenderEndTag();
            }
            var rows = rendered = VisibleRows();
            for (int i = 0; i < rows.Count; i++)
            {
                writer.RenderBeginTag(HtmlTextWriterTag.Tr);
                foreach (var column in ordered)
                {
                    writer.RenderBeginTag(HtmlTextWriterTag.Td);
                    var data = column as GridViewDataColumn;
                    if (data != null) writer.WriteEncodedText(Convert.ToString(rows[i][data.FieldName]));
                    else if (((GridViewCommandColumn)column).DeleteButton.Visible)
                    {
                        var e = new ASPxGridViewCommandButtonEventArgs(i);
                        if (CommandButtonInitialize != null) CommandButtonInitialize(this, e);
                        if (e.Enabled) writer.AddAttribute(HtmlTextWriterAttribute.Href, "javascript:" + PostBack("Delete|" + rows[i][KeyFieldName]));
                        else writer.AddAttribute(HtmlTextWriterAttribute.Disabled, "disabled");
                        writer.RenderBeginTag(HtmlTextWriterTag.A);
                        writer.Write("Delete");
                        writer.RenderEndTag();
                    }
                    writer.RenderEndTag();
                }
                writer.RenderEndTag();
            }
            writer.RenderEndTag();
        }
    }
}
