/*
 * Shows the transaction-charge rows for the session's current exchange segment in a DevExpress
 * grid, and lets the user export them, show a filter row or delete a row. Page_Load runs on every
 * request that has a user id. It looks up the exchange internal id for the session's last company
 * and segment, then binds the grid to one joined query filtered on that id. RowDeleting repeats
 * the id lookup, reads the clicked row's key columns and passes them to the
 * TransactionCharge_Delete stored procedure. It then rebinds the grid itself. Export, search and
 * callback handlers act on the grid as Page_Load bound it earlier in the same request.
 */
using System;
using System.Data;
using System.Configuration;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls; 

using System.Data.SqlClient;

using DevExpress.Web.ASPxEditors;
using DevExpress.Web.ASPxGridView.Export;
using DevExpress.Web.ASPxGridView;

public partial class management_TransactionCharge : System.Web.UI.Page
{
    /// <summary>
    /// Used by the access check in Page_PreInit and by the lookup and requery in RowDeleting;
    /// Page_Load builds its own instance from the DBConnectionDefault setting instead.
    /// </summary>
    DBEngine oDBEngine = new DBEngine(string.Empty);
    /// <summary>
    /// Set in Page_Load to Exch_SegmentID from the first row of the company detail.
    /// </summary>
    string companydetail = "";
   
    protected void Page_PreInit(object sender, EventArgs e)
    {
        // The access check runs only on the first request, with the full URL including any query
        // string, and not on postbacks or callbacks.
        if (!IsPostBack)
        {
            string filename = HttpContext.Current.Request.Url.ToString();
            oDBEngine.Call_CheckPageaccessebility(filename);
        }
    }

   
    protected void Page_Load(object sender, EventArgs e)
    {
        // With no user id in session, the page registers a client SignOff() call and returns, so
        // the queries below never run and the grid stays unbound.
        if (HttpContext.Current.Session["userid"] == null)
        {
            this.Page.ClientScript.RegisterStartupScript(this.GetType(), "SighOff", "<script>SignOff();</script>");
            return;
        }

        //exch-segment ID
        DBEngine dbengine = new DBEngine(ConfigurationManager.AppSettings["DBConnectionDefault"]);
      
        // Rows[0] expects at least one company-detail row for the LastCompany and usersegid
        // session values; an empty table throws here.
        DataTable dtLastcompany = dbengine.GetCompanyDetail(HttpContext.Current.Session["LastCompany"].ToString(), HttpContext.Current.Session["usersegid"].ToString());
        companydetail = dtLastcompany.Rows[0]["Exch_SegmentID"].ToString();

        string exch_id = "NULL"; // no segment matched: "=NULL" lists no row
       

        // Subquery K pairs each exchange of LastCompany with a name built as exchange short name,
        // '-', segment id, and falls back to membership type when no exchange row joins. For
        // example, short name NSE and segment CM give NSE-CM. Only rows whose trimmed name equals
        // a trimmed seg_name for userlastsegment are kept.
        string[,] exchID = dbengine.GetFieldValue("(select A.EXCH_INTERNALID AS exch_internalId ,isnull((TME.EXH_ShortName + '-' + A.EXCH_SEGMENTID),exch_membershipType) AS segment_name from (SELECT TMCE.* FROM TBL_MASTER_COMPANYEXCHANGE AS TMCE WHERE  TMCE.EXCH_COMPID='" + Session["LastCompany"].ToString() + "' ) AS A LEFT OUTER JOIN   TBL_MASTER_EXCHANGE AS TME ON TME.EXH_CNTID=A.EXCH_EXCHID) as K", "exch_internalId", " ltrim(rtrim(segment_name)) in(select ltrim(rtrim(seg_name)) from tbl_master_segment where seg_id='" + System.Web.HttpContext.Current.Session["userlastsegment"].ToString() + "')", 1);
        // The string "n" in the first cell is read as "no match". When several segments match,
        // only the first cell is used.
        if (exchID[0, 0] != "n")
        {
            exch_id = exchID[0, 0];
        }


        DataTable dt = new DataTable();
        // Rate is cast to decimal(18,4) and the dates are formatted with style 106. A null group
        // shows as empty and a null product type as ALL. The product name is ALL when the series
        // id is null or 0, and the asset name is ALL when no product matches. r is the name of a
        // type '2' charge group, and ddd is short name, '_', segment id. exch_id is pasted into
        // the text unquoted, so it must be numeric text or NULL.
        dt = dbengine.GetDataTable("SELECT b.*,c.ddd FROM (SELECT a.*,MC.cmp_Name "
         + "  FROM (SELECT TC.TranCharge_CompanyID,cast(TC.TranCharge_Rate1 as decimal(18,4))as TranCharge_Rate1,TC.TranCharge_ExchangeSegmentID,TC.TranCharge_ID,Convert(varchar(12),TranCharge_DateFrom,106) as TranCharge_DateFrom,Convert(varchar(12),TranCharge_DateTo,106) as TranCharge_DateTo,TC.TranCharge_STApplicable,TC.TranCharge_ApplicableFor ,isnull(TC.TranCharge_Group,'') [TranCharge_Group],isnull(TC.TranCharge_PrdType,'ALL') [TranCharge_PrdType],TranCharge_ChargeGroupID,TranCharge_ProductSeriesID,case when TranCharge_ProductSeriesID is null then 'ALL' when TranCharge_ProductSeriesID=0 then 'ALL' else (select (isnull(Products_Name,''))+' [ ' + Products_Shortname+' ] ' from Master_Products where Products_ID=TC.TranCharge_ProductSeriesID ) end as produtname,isnull((select (isnull(Products_Name,''))+' [ ' + Products_Shortname+' ] ' from Master_Products where Products_ID=TC.TranCharge_AssetID ),'ALL') as assetname,(select ChargeGroup_Name from Master_ChargeGroup as mcg where mcg.ChargeGroup_Code=TC.TranCharge_ChargeGroupID and  mcg.ChargeGroup_Type='2') as r FROM Config_TranCharge AS TC) AS a "
         + "  LEFT OUTER JOIN tbl_master_company as MC ON a.TranCharge_CompanyID=MC.cmp_internalid)as b    LEFT OUTER JOIN "
         + "(SELECT TMCE.exch_internalID, convert(varchar,TME.exh_shortName)+'_' +convert(varchar,TMCE.exch_segmentId) as 'ddd' FROM tbl_master_companyExchange "
        + "AS TMCE  LEFT OUTER JOIN tbl_master_exchange AS TME ON TME.exh_cntId=TMCE.exch_exchId) AS C ON b.TranCharge_ExchangeSegmentID=c.exch_internalID where TranCharge_ExchangeSegmentID="+exch_id);
        // Binding happens on every request, postbacks included, so export, callback and delete
        // handlers later in the same request find data already in place.
        TransactionGrid.DataSource = dt.DefaultView;
        TransactionGrid.DataBind();
        this.Page.ClientScript.RegisterStartupScript(this.GetType(),"heightL","<script>height();</script>");
    }

    protected void cmbExport_SelectedIndexChanged(object sender, EventArgs e)
    {
        // The item value must parse as an int, or this throws.
        int index = int.Parse(cmbExport.SelectedItem.Value.ToString());

        // 1 writes PDF, 2 XLS, 3 RTF and 4 CSV from the exporter; any other value writes nothing.
        switch (index)
        {
            case 1:
                exporter.WritePdfToResponse();
                break;
            case 2:
                exporter.WriteXlsToResponse();
                break;
            case 3:
                exporter.WriteRtfToResponse();
                break;
            case 4:
                exporter.WriteCsvToResponse();
                break;
        }
    }

    protected void btnSearch(object sender, EventArgs e)
    {
        // Only turns on the filter row. The grid keeps the data Page_Load bound.
        TransactionGrid.Settings.ShowFilterRow = true;  
    }

    protected void TransactionGrid_CustomCallback(object sender, ASPxGridViewCustomCallbackEventArgs e)
    {
        // Rebinds to the DataSource Page_Load set earlier in this callback, with any user sort
        // removed.
        TransactionGrid.ClearSort();
        TransactionGrid.DataBind();
    }

    protected void TransactionGrid_CustomJSProperties(object sender, ASPxGridViewClientJSPropertiesEventArgs e)
    {
        // Sent to the client script as cpEND on each render or callback.
        e.Properties["cpEND"] = "2";
    }

    protected void TransactionGrid_RowDeleting(object sender, DevExpress.Web.Data.ASPxDataDeletingEventArgs e)
    {
        string exch_id = "NULL"; // no segment matched: "=NULL" lists no row


        string[,] exchID = oDBEngine.GetFieldValue("(select A.EXCH_INTERNALID AS exch_internalId ,isnull((TME.EXH_ShortName + '-' + A.EXCH_SEGMENTID),exch_membershipType) AS segment_name from (SELECT TMCE.* FROM TBL_MASTER_COMPANYEXCHANGE AS TMCE WHERE  TMCE.EXCH_COMPID='" + Session["LastCompany"].ToString() + "' ) AS A LEFT OUTER JOIN   TBL_MASTER_EXCHANGE AS TME ON TME.EXH_CNTID=A.EXCH_EXCHID) as K", "exch_internalId", " ltrim(rtrim(segment_name)) in(select ltrim(rtrim(seg_name)) from tbl_master_segment where seg_id='" + System.Web.HttpContext.Current.Session["userlastsegment"].ToString() + "')", 1);
        if (exchID[0, 0] != "n")
        {
            exch_id = exchID[0, 0];
        }

        // Key of the clicked row; the row is read back by this id so the procedure gets every
        // column it needs.
        string TranCharge_ID = e.Keys[0].ToString();
        DataTable dt = new DataTable();
        using (SqlConnection selCon = new SqlConnection(ConfigurationManager.AppSettings["DBConnectionDefault"]))
        {
            // The isnull defaults match the grid query, so group and product type reach the
            // procedure as '' and ALL when null.
            SqlCommand selCmd = new SqlCommand("select TranCharge_CompanyID,TranCharge_ExchangeSegmentID,TranCharge_ChargeGroupID,TranCharge_ProductSeriesID,TranCharge_ID,isnull(TranCharge_Group,'') [TranCharge_Group],isnull(TranCharge_PrdType,'ALL') [TranCharge_PrdType],TranCharge_AssetID  from Config_TranCharge where TranCharge_ID=@TranCharge_ID", selCon);
            selCmd.Parameters.AddWithValue("@TranCharge_ID", TranCharge_ID);
            SqlDataAdapter selAdapter = new SqlDataAdapter(selCmd);
            selAdapter.Fill(dt);
        }
        // Rows[0] throws if no row has this id. Null columns such as product series or asset
        // become empty strings through ToString.
        string TranCharge_CompanyID = dt.Rows[0]["TranCharge_CompanyID"].ToString();
        string TranCharge_ChargeGroupID = dt.Rows[0]["TranCharge_ChargeGroupID"].ToString();
        string TranCharge_ExchangeSegmentID = dt.Rows[0]["TranCharge_ExchangeSegmentID"].ToString();
        string TranCharge_ProductSeriesID = dt.Rows[0]["TranCharge_ProductSeriesID"].ToString();
        string TranCharge_IDs = dt.Rows[0]["TranCharge_ID"].ToString();
        string TranCharge_Group = dt.Rows[0]["TranCharge_Group"].ToString();
        string TranCharge_PrdType = dt.Rows[0]["TranCharge_PrdType"].ToString();
        string TranCharge_AssetID = dt.Rows[0]["TranCharge_AssetID"].ToString();
        string connectionString = ConfigurationManager.AppSettings["DBConnectionDefault"];
        using (SqlConnection con = new SqlConnection(connectionString))
        {
        con.Open();
        SqlCommand cmd = new SqlCommand("TransactionCharge_Delete", con);
        cmd.CommandType = CommandType.StoredProcedure;
        cmd.Parameters.AddWithValue("@TranCharge_ID", TranCharge_ID);
        // Only the company id is trimmed before it is passed.
        cmd.Parameters.AddWithValue("@TranCharge_CompanyID", TranCharge_CompanyID.ToString().Trim());
        cmd.Parameters.AddWithValue("@TranCharge_ExchangeSegmentID", TranCharge_ExchangeSegmentID);
        cmd.Parameters.AddWithValue("@TranCharge_ChargeGroupID", TranCharge_ChargeGroupID);
        cmd.Parameters.AddWithValue("@TranCharge_ProductSeriesID", TranCharge_ProductSeriesID);
        cmd.Parameters.AddWithValue("@TranCharge_ChargeGroup", TranCharge_Group);
        cmd.Parameters.AddWithValue("@TranCharge_PrdType", TranCharge_PrdType);
        cmd.Parameters.AddWithValue("@TranCharge_AssetID", TranCharge_AssetID);
        cmd.ExecuteNonQuery();
        con.Close();
        }


        DataTable dt1 = new DataTable();
        // Same query as Page_Load, so the grid shows the table as it is after the delete.
        dt1 = oDBEngine.GetDataTable("SELECT b.*,c.ddd FROM (SELECT a.*,MC.cmp_Name "
         + "  FROM (SELECT TC.TranCharge_CompanyID,cast(TC.TranCharge_Rate1 as decimal(18,4))as TranCharge_Rate1,TC.TranCharge_ExchangeSegmentID,TC.TranCharge_ID,Convert(varchar(12),TranCharge_DateFrom,106) as TranCharge_DateFrom,Convert(varchar(12),TranCharge_DateTo,106) as TranCharge_DateTo,TC.TranCharge_STApplicable,TC.TranCharge_ApplicableFor ,isnull(TC.TranCharge_Group,'') [TranCharge_Group],isnull(TC.TranCharge_PrdType,'ALL') [TranCharge_PrdType],TranCharge_ChargeGroupID,TranCharge_ProductSeriesID,case when TranCharge_ProductSeriesID is null then 'ALL' when TranCharge_ProductSeriesID=0 then 'ALL' else (select (isnull(Products_Name,''))+' [ ' + Products_Shortname+' ] ' from Master_Products where Products_ID=TC.TranCharge_ProductSeriesID ) end as produtname,isnull((select (isnull(Products_Name,''))+' [ ' + Products_Shortname+' ] ' from Master_Products where Products_ID=TC.TranCharge_AssetID ),'ALL') as assetname,(select ChargeGroup_Name from Master_ChargeGroup as mcg where mcg.ChargeGroup_Code=TC.TranCharge_ChargeGroupID and  mcg.ChargeGroup_Type='2') as r FROM Config_TranCharge AS TC) AS a "
         + "  LEFT OUTER JOIN tbl_master_company as MC ON a.TranCharge_CompanyID=MC.cmp_internalid)as b    LEFT OUTER JOIN "
         + "(SELECT TMCE.exch_internalID, convert(varchar,TME.exh_shortName)+'_' +convert(varchar,TMCE.exch_segmentId) as 'ddd' FROM tbl_master_companyExchange "
         + "AS TMCE  LEFT OUTER JOIN tbl_master_exchange AS TME ON TME.exh_cntId=TMCE.exch_exchId) AS C ON b.TranCharge_ExchangeSegmentID=c.exch_internalID where TranCharge_ExchangeSegmentID=" + exch_id);
        TransactionGrid.DataSource = dt1.DefaultView;
        TransactionGrid.ClearSort();
        TransactionGrid.DataBind();
        // Stops the grid's own delete, since the procedure has already removed the row and the
        // grid is rebound above.
        e.Cancel = true;
    }

    protected void TransactionGrid_CommandButtonInitialize(object sender, ASPxGridViewCommandButtonEventArgs e)
    {
        int index = e.VisibleIndex;
        String colVal;
        // Convert.ToString turns a null end date into "". Rows that show an end date get disabled
        // command buttons, so only rows with no end date keep them.
        colVal = Convert.ToString(TransactionGrid.GetRowValues(index, "TranCharge_DateTo"));
        if (colVal != "")
        {
            e.Enabled=false;
        }
    }

    
}
