using System;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;
using System.Web;
using System.Web.UI.WebControls;

/// <summary>
/// The pages' access to the database: plain queries, field lookups and the page access check.
/// </summary>
public class DBEngine
{
    readonly string connectionString;

    public DBEngine(string connection)
    {
        connectionString = string.IsNullOrEmpty(connection) ? ConfigurationManager.AppSettings["DBConnectionDefault"] : connection;
    }

    DataTable Fill(SqlCommand command)
    {
        DataTable dt = new DataTable();
        using (SqlConnection con = new SqlConnection(connectionString))
        {
            command.Connection = con;
            new SqlDataAdapter(command).Fill(dt);
        }
        return dt;
    }

    public DataTable GetDataTable(string query)
    {
        return Fill(new SqlCommand(query));
    }

    /// <summary>
    /// Runs exactly "select {fields} from {table} where {where}", so a caller may split a subquery
    /// between table and where.
    /// </summary>
    public DataTable GetDataTable(string table, string fields, string where)
    {
        return GetDataTable("select " + fields + " from " + table + (where != null ? " where " + where : ""));
    }

    /// <summary>
    /// The first n fields of every matching row; "n" at [0,0] when no row matches.
    /// </summary>
    public string[,] GetFieldValue(string table, string fields, string where, int n)
    {
        DataTable dt = GetDataTable(table, fields, where);
        string[,] values = new string[Math.Max(dt.Rows.Count, 1), n];
        values[0, 0] = "n";
        for (int r = 0; r < dt.Rows.Count; r++)
            for (int c = 0; c < n; c++)
                values[r, c] = dt.Rows[r][c].ToString();
        return values;
    }

    /// <summary>
    /// Fills the list with column 0 as the value and column 1 as the text.
    /// </summary>
    public void AddDataToDropDownList(string[,] data, DropDownList list)
    {
        list.Items.Clear();
        for (int r = 0; r < data.GetLength(0); r++)
            list.Items.Add(new ListItem(data[r, 1], data[r, 0]));
    }

    public DateTime GetDate()
    {
        return Convert.ToDateTime(GetDataTable("select getdate()").Rows[0][0]);
    }

    public DataTable GetCompanyDetail(string company, string segment)
    {
        SqlCommand cmd = new SqlCommand("select * from tbl_master_companyExchange where exch_compId=@company and exch_internalId=@segment");
        cmd.Parameters.AddWithValue("@company", company);
        cmd.Parameters.AddWithValue("@segment", segment);
        return Fill(cmd);
    }

    /// <summary>
    /// The page is open when tbl_trans_menu links it in the user's segment; else the response ends
    /// with 403. A session without a user is left to the page, which signs off.
    /// </summary>
    public void Call_CheckPageaccessebility(string url)
    {
        if (HttpContext.Current.Session["userid"] == null)
            return;
        SqlCommand cmd = new SqlCommand("select mnu_id from tbl_trans_menu where mnu_menuLink like @link and mnu_segmentid=@segment");
        string[] segments = new Uri(url).Segments;
        cmd.Parameters.AddWithValue("@link", "%" + segments[segments.Length - 1] + "%");
        cmd.Parameters.AddWithValue("@segment", HttpContext.Current.Session["userlastsegment"].ToString());
        if (Fill(cmd).Rows.Count == 0)
        {
            HttpContext.Current.Response.StatusCode = 403;
            HttpContext.Current.Response.End();
        }
    }
}
