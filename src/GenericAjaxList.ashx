<%@ WebHandler Language="C#" Class="GenericAjaxList" %>
using System.Data;
using System.Data.SqlClient;
using System.Text.RegularExpressions;
using System.Web;

/// <summary>
/// The list behind CallAjax: runs the query a page built ("source$columns$where$group by$order by")
/// with the typed text as a parameter in place of RequestLetter; one "text TAB value" line a row.
/// </summary>
public class GenericAjaxList : IHttpHandler
{
    public bool IsReusable { get { return true; } }

    public void ProcessRequest(HttpContext context)
    {
        string[] parts = context.Request["search"].Split('$');
        SqlCommand cmd = new SqlCommand();
        string where = Regex.Replace(parts[2], "'([^']*)RequestLetter([^']*)'", m =>
        {
            string name = "@Letters" + cmd.Parameters.Count;
            cmd.Parameters.AddWithValue(name, m.Groups[1].Value + context.Request["letters"] + m.Groups[2].Value);
            return name;
        });
        cmd.CommandText = "select " + parts[1] + " from " + parts[0] + " where " + where
            + (parts[3].Trim() != "" ? " group by " + parts[3] : "") + (parts[4].Trim() != "" ? " order by " + parts[4] : "");
        DataTable dt = new DataTable();
        using (cmd.Connection = new SqlConnection(System.Configuration.ConfigurationManager.AppSettings["DBConnectionDefault"]))
            new SqlDataAdapter(cmd).Fill(dt);
        context.Response.ContentType = "text/plain";
        foreach (DataRow row in dt.Rows)
            context.Response.Write(row[0] + "\t" + row[1] + "\n");
    }
}
