/*
 * Lets a user pick an issue-date range, clients and slip numbers, then runs the stored procedure
 * "Export_DISMasterUpload" to show the result in a grid or write it to a file. Client selection
 * goes through ASP.NET client callbacks: Page_Load registers CallServer1, RaiseCallbackEvent fills
 * the data field, and GetCallbackResult hands it back. DataFetchandGridBind turns session values
 * and control state into nine pipe-delimited parameters. btnGenerate_Click binds the first result
 * table to GvShow, while btnExport_Click writes tables 0 and 1 to a file named by table 2.
 */
using System;
using System.Data;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;


public partial class Management_Export_DISMasterUpload : System.Web.UI.Page,System.Web.UI.ICallbackEventHandler
{
    AspxHelper oAspxHelper;
    GenericStoreProcedure oGenericStoreProcedure;
    GenericMethod oGenericMethod;
    /// <summary>
    /// Holds the five '$'-separated query parts built by CallUserList, or an empty string when the
    /// request has no query.
    /// </summary>
    string CombinedGroupByQuery = string.Empty;
    /// <summary>
    /// Callback response text; ASP.NET calls RaiseCallbackEvent before GetCallbackResult on the
    /// same page instance, so this field carries the result between them.
    /// </summary>
    string data;
    /// <summary>
    /// Being static, this value is shared by every request and session in the application rather
    /// than kept per page instance.
    /// </summary>
    static string Clients;
    protected void Page_Load(object sender, EventArgs e)
    {
        Page.ClientScript.RegisterStartupScript(GetType(), "heightL", "<script>height();</script>");
        Page.ClientScript.RegisterStartupScript(GetType(), "pageload", "<script>PageLoad();</script>");
        if (!IsPostBack)
        {
            // Both dates default to the session's server date only on the first load, so postbacks
            // keep the dates the user picked.
            dtIssueFrom.Date = Convert.ToDateTime(Session["serverdate"].ToString());
            dtIssueTo.Date = Convert.ToDateTime(Session["serverdate"].ToString());
        }
        // Registered on every load: client script calls CallServer1(arg, context), and the
        // server's reply is passed to the ReceiveSvrData script function.
        String callbackRef = Page.ClientScript.GetCallbackEventReference(this, "arg", "ReceiveSvrData", "context");
        String callbackScript = "function CallServer1(arg, context){ " + callbackRef + ";}";
        Page.ClientScript.RegisterClientScriptBlock(GetType(), "CallServer1", callbackScript, true);


    }

    #region Call Back

    string ICallbackEventHandler.GetCallbackResult()
    {
        return data;
    }

    void ICallbackEventHandler.RaiseCallbackEvent(String eventArgument)
    {
        string WhichCall = eventArgument.ToString();
        // ISIN and Settlement requests match by substring, the others only by exact text; only
        // "CallAjax-Client" makes CallUserList build a query, so the other kinds reply
        // "AjaxQuery~" with nothing after it.
        if (WhichCall.Contains("CallAjax-ISIN") || WhichCall.Contains("CallAjax-Settlement") || WhichCall == "CallAjax-Client" || WhichCall == "CallAjax-Branch" || WhichCall == "CallAjax-Group")
        {
            CallUserList(WhichCall);
            // Removes the backslash escaping CallUserList added for the onkeyup attribute, so the
            // callback reply carries plain single quotes.
            CombinedGroupByQuery = CombinedGroupByQuery.Replace("\\'", "'");
            data = "AjaxQuery~" + CombinedGroupByQuery;
        }
        else
        {
            string Vals = WhichCall;
            // Any other argument must look like "Type~item,item,...", with each item "key;label";
            // a missing '~' or ';' throws IndexOutOfRangeException.
            string[] WhichCallarr = Vals.Split('~');
            string[] values = WhichCallarr[1].Split(',');
            string filterValue = "";
            string filtervalueList = "";
            for (int i = 0; i < values.Length; i++)
            {
                // For non-client types, keys are joined: "Branch~5;Main,7;East" gives filterValue
                // "5,7" and filtervalueList "5;Main,7;East".
                if (WhichCallarr[0] != "Clients")
                {
                    string str = values[i];
                    string[] items = str.Split(';');
                    if (filterValue == "")
                    {
                        filterValue = items[0];
                        filtervalueList = items[0] + ";" + items[1];
                    }
                    else
                    {
                        filterValue = filterValue + "," + items[0];
                        filtervalueList = filtervalueList + "," + items[0] + ";" + items[1];
                    }
                }
                else
                {
                    string str = values[i];
                    string[] cuslist = str.Split(';');
                    // Only the text before the first '-' is kept, so "ABC-1;X,DEF-2;Y" yields
                    // filterValue "ABC,DEF".
                    string[] cusname = cuslist[0].Split('-');
                    if (filterValue == "")
                    {
                        if (WhichCallarr[0] == "Clients")
                        {
                            filterValue = cusname[0];
                        }
                        else
                        {
                            filterValue = "'" + cusname[0] + "'";
                            filtervalueList = "'" + cusname[0] + "';" + cuslist[1];
                        }
                    }
                    else
                    {
                        if (WhichCallarr[0] == "Clients")
                        {
                            filterValue = filterValue + "," + cusname[0];

                        }
                        else
                        {
                            filterValue = filterValue + ",'" + cusname[0] + "'";
                            filtervalueList = filtervalueList + ",'" + cusname[0] + "';" + cuslist[1];
                        }
                    }
                }
            }
            // Only a Clients selection is stored and echoed, prefixed "Clients~" so the reply can
            // be told apart from "AjaxQuery~" replies.
            if (WhichCallarr[0] == "Clients")
            {
                Clients = filterValue;                
                data = "Clients~" + filterValue; ;
            }
        }
    }

    private void CallUserList(string WhichCall)
    {
        
        string[] strarr;
        // An argument containing '@' needs at least six '@'-separated parts, or the indexing below
        // throws.
        if (WhichCall != null && WhichCall.Contains("@"))
        {
            strarr = WhichCall.Split('@');
            strarr[1].ToString();
            strarr[2].ToString();
            strarr[3].ToString();
            strarr[4].ToString();
            strarr[5].ToString();
        }

        string query = string.Empty;
        // Reset first so that any argument other than "CallAjax-Client" leaves an empty query.
        CombinedGroupByQuery = query;
        //Clients
        if (WhichCall == "CallAjax-Client")
        {
            string Cnt = "(Select  distinct NsdlClients_BenFirstHolderName,NsdlClients_BenAccountID from Master_NsdlClients,Trans_NsdlTransaction where NsdlClients_BenAccountID = NsdlTransaction_BenAccountNumber) as DD ";
            // Builds a display name "name [id]" and an id string "Clients@name [id]@id"; the
            // account id is cast to Varchar(8).
            string columns = " top 10 isNull(ltrim(rtrim(NsdlClients_BenFirstHolderName)),'')+' ['+cast(NsdlClients_BenAccountID as Varchar(8))+']' as ClientName,'Clients@'+ltrim(rtrim(NsdlClients_BenFirstHolderName))+' ['+cast(NsdlClients_BenAccountID as Varchar(8))+']@'+cast(NsdlClients_BenAccountID as Varchar(8)) as ClientID  ";
            string WhereClause = " NsdlClients_BenAccountID Like '%RequestLetter%' or NsdlClients_BenFirstHolderName Like 'RequestLetter%'";
            string GroupByClause = "";
            string OrderClause = " NsdlClients_BenFirstHolderName ";
            // Joins the parts in the fixed order source, columns, where, group by, order; an empty
            // group-by still keeps its '$' slot.
            query = Cnt + "$" + columns + "$" + WhereClause + "$" + GroupByClause + "$" + OrderClause;
            // Backslash-escapes single quotes so the query can sit inside the single-quoted script
            // argument in the onkeyup handler below.
            query = query.Replace("'", "\\'");
            CombinedGroupByQuery = query;

            txtSelection.Attributes.Add("onkeyup", "CallAjax(this,'GenericAjaxList',event,'" + CombinedGroupByQuery + "')");
        }        
    }   
    #endregion

    /// <summary>
    /// Each parameter is a string "Name|DBType|Size|Value|Direction"; type is "G" from the Generate
    /// button or ddlMode's value from Export.
    /// </summary>
    public DataSet DataFetchandGridBind(string type)
    {
        oAspxHelper = new AspxHelper();
        string[] TotPara = new string[9];
        TotPara[0] = "DpID|" + GenericStoreProcedure.ParamDBType.Varchar + "|10|" + HttpContext.Current.Session["usersegid"].ToString() + "|" + GenericStoreProcedure.ParamType.Input + "";
        TotPara[1] = "UserID|" + GenericStoreProcedure.ParamDBType.Varchar + "|10|" + HttpContext.Current.Session["userid"].ToString() + "|" + GenericStoreProcedure.ParamType.Input + "";
        TotPara[2] = "CreateOrModifyFlag|" + GenericStoreProcedure.ParamDBType.Varchar + "|1|" + type + "|" + GenericStoreProcedure.ParamType.Input + "";
        TotPara[3] = "IssueDateFrom|" + GenericStoreProcedure.ParamDBType.DateTime + "|20|" + dtIssueFrom.Value + "|" + GenericStoreProcedure.ParamType.Input + "";
        TotPara[4] = "IssueDateTo|" + GenericStoreProcedure.ParamDBType.DateTime + "|20|" + dtIssueTo.Value + "|" + GenericStoreProcedure.ParamType.Input + "";

        // "A" sends the literal "All"; any other choice sends the client list held in
        // HiddenField_Client.
        if (rbUser.SelectedItem.Value.ToString() == "A")
        {
            TotPara[5] = "ClientID|" + GenericStoreProcedure.ParamDBType.Varchar + "|250|All|" + GenericStoreProcedure.ParamType.Input + "";
        }
        else
        {
            TotPara[5] = "ClientID|" + GenericStoreProcedure.ParamDBType.Varchar + "|250|" + HiddenField_Client.Value + "|" + GenericStoreProcedure.ParamType.Input + "";
        }

        TotPara[6] = "SlipType|" + GenericStoreProcedure.ParamDBType.Varchar + "|2|" + ComboSlipType.Value.ToString() + "|" + GenericStoreProcedure.ParamType.Input + "";

        // When not "A", the slip bounds follow rbSliptype: "S" sends TxtSlipFrom as both bounds,
        // so it selects one slip, and "R" sends a From/To range.
        if (rbSlip.SelectedItem.Value.ToString() == "A")
        {
            TotPara[7] = "SlipNumberFrom|" + GenericStoreProcedure.ParamDBType.Varchar + "|250|All|" + GenericStoreProcedure.ParamType.Input + "";
            TotPara[8] = "SlipNumberTo|" + GenericStoreProcedure.ParamDBType.Varchar + "|250|All|" + GenericStoreProcedure.ParamType.Input + "";
        }
        else if (rbSliptype.SelectedItem.Value.ToString() == "S")
        {
            TotPara[7] = "SlipNumberFrom|" + GenericStoreProcedure.ParamDBType.Varchar + "|50|" + TxtSlipFrom.Text.Trim() + "|" + GenericStoreProcedure.ParamType.Input + "";
            TotPara[8] = "SlipNumberTo|" + GenericStoreProcedure.ParamDBType.Varchar + "|50|" + TxtSlipFrom.Text.Trim() + "|" + GenericStoreProcedure.ParamType.Input + "";
        }
        else if (rbSliptype.SelectedItem.Value.ToString() == "R")
        {
            TotPara[7] = "SlipNumberFrom|" + GenericStoreProcedure.ParamDBType.Varchar + "|50|" + TxtSlipFrom.Text.Trim() + "|" + GenericStoreProcedure.ParamType.Input + "";
            TotPara[8] = "SlipNumberTo|" + GenericStoreProcedure.ParamDBType.Varchar + "|50|" + TxtSlipTo.Text.Trim() + "|" + GenericStoreProcedure.ParamType.Input + "";
        }

        oGenericStoreProcedure = new GenericStoreProcedure();
        return oGenericStoreProcedure.Procedure_DataSet(TotPara, "Export_DISMasterUpload");
    }

    protected void btnGenerate_Click(object sender, EventArgs e)
    {
        // ShowExport is registered before the query runs; HideExport is added later only when the
        // first table has no rows.
        Page.ClientScript.RegisterStartupScript(GetType(), "showExportL", "<script>ShowExport();</script>");
        DataSet ds = new DataSet();
        ds = DataFetchandGridBind("G");

        if (ds != null && ds.Tables.Count > 0)
        {
            if (ds.Tables[0].Rows.Count > 0)
            {
                // A first table with a single column is not assigned as the grid source, though
                // DataBind still runs.
                if (ds.Tables[0].Columns.Count > 1)
                {
                    GvShow.DataSource = ds;
                }
                GvShow.DataBind();
            }
            else
            {
                Page.ClientScript.RegisterStartupScript(GetType(), "hideExportL", "<script>HideExport();</script>");
            }

        }
    }

    protected void btnExport_Click(object sender, EventArgs e)
    {
        DataSet ds = new DataSet();
        ds = DataFetchandGridBind(ddlMode.SelectedValue);
        // Requires at least three result tables: the file name is the trimmed first cell of table
        // 2, placed under "../ExportFiles/DP BATCH/".
        string filepath = "../ExportFiles/DP BATCH/" + ds.Tables[2].Rows[0][0].ToString().Trim();
        oGenericMethod = new GenericMethod();
        // Table 0 is written first and table 1 is appended after it, so swapping these calls
        // changes the order of the file's contents.
        oGenericMethod.WriteFile(ds.Tables[0], filepath, false);
        oGenericMethod.AppendFile(ds.Tables[1], filepath, true);
    }
}
