/*
 * Previews and posts client fund, stock and inter-account transfers for the session's company and
 * financial year. Showing a preview runs a fetch procedure for the chosen date, bank account and
 * type. It stores the returned DataSet in ViewState and renders it as HTML tables into two
 * server-side divs. The Generate buttons and the Excel export later read that same ViewState copy,
 * so a show has to come before them on the same page. Posting turns one table of the stored set
 * into XML and passes it to stored procedures over one connection, while the inter-account type
 * skips the preview and runs its procedure straight from the show button.
 */
using System;
using System.Configuration;
using System.Data;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.Services;
using BusinessLogicLayer;
using DevExpress.Web.ASPxPopupControl;
using System.Data.SqlClient;
using EntityLayer.CommonELS;
using System.Drawing;
using System.Data.OleDb;

public partial class management_GenerateQtrTransfers : System.Web.UI.Page, System.Web.SessionState.IRequiresSessionState
{
        string data;
        Converter oconverter = new Converter();
        /// <summary>
        /// Database helper built from the DBConnectionDefault app setting; here it serves the bank
        /// list, the default date, the menu lookup and the company name.
        /// </summary>
        DBEngine oDBEngine = new DBEngine(ConfigurationManager.AppSettings["DBConnectionDefault"]);
        /// <summary>
        /// Holds the fetched set for one request only; it is refilled by procedure() or reloaded
        /// from ViewState before each use, since a page instance does not survive between
        /// postbacks.
        /// </summary>
        DataSet ds = new DataSet();
        ExcelFile objExcel = new ExcelFile();
        /// <summary>
        /// Without a userid in session the page only queues the client SignOff script and stops, so
        /// nothing is bound. On the first request it fills the bank list and takes the default
        /// settlement date from oDBEngine; on postbacks the controls keep their posted values.
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {
            if (HttpContext.Current.Session["userid"] == null)
            {
                this.Page.ClientScript.RegisterStartupScript(this.GetType(), "SighOff", "<script>SignOff();</script>");
                return;
            }
            if (!IsPostBack)
            {
                this.Page.ClientScript.RegisterStartupScript(this.GetType(), "JScript", "<script language='javascript'>Page_Load();</script>");
                BindBankAccount();
                dtSettlementDate.Date = oDBEngine.GetDate();
            }
        }

        /// <summary>
        /// Lists the company's client bank accounts for the user's segment plus segment '0'. Each
        /// entry shows as 'name [bank account number] -code', and its value is the trimmed account
        /// code, which procedure() and FundsRelease() send as the bank. Session values have their
        /// apostrophes doubled because the filter is built as text. With no rows the list is left
        /// cleared and empty.
        /// </summary>
        public void BindBankAccount()
        {
            DdlBankAc.Items.Clear();
            DataTable dtbank = oDBEngine.GetDataTable("master_mainaccount", "distinct rtrim(mainaccount_Name)+' ['+ rtrim(mainaccount_bankacnumber)+'] -'+ rtrim(mainaccount_accountcode) as AcName, rtrim(mainaccount_accountcode ) as AcCode", "mainaccount_bankaccounttype='Client' and mainaccount_bankcompany='" + Session["LastCompany"].ToString().Replace("'", "''") + "' and mainaccount_exchangesegment in ('" + Session["usersegid"].ToString().Replace("'", "''") + "','0') and mainaccount_bankcashtype='bank'");
            if (dtbank.Rows.Count > 0)
            {
                DdlBankAc.DataSource = dtbank;
                DdlBankAc.DataTextField = "AcName";
                DdlBankAc.DataValueField = "AcCode";
                DdlBankAc.DataBind();
                dtbank.Dispose();
            }
        }
        /// <summary>
        /// Type 'I' posts its journal at once and returns with no preview. For the other types the
        /// fetch result sets the button state. A GeneRate value of '0' in the first row of table 0
        /// enables both Generate buttons, '1' disables them, and any other value leaves them as
        /// they were. FnGenerate(2) is queued when rows came back and FnGenerate(1) when none did.
        /// </summary>
        protected void btnshow_Click(object sender, EventArgs e)
        {

            if (DdlType.SelectedItem.Value.ToString().Trim() == "I")
            {
                InterAccountTransferJV();
                return;
            }

            procedure();
            // This reads back what procedure() stored. When no menu row matched, it is the
            // previous request's DataSet, or null on the first show, which shows as an empty
            // result.
            ds = (DataSet)ViewState["dataset"];

            // The null check covers a first show with no menu match; reading Tables[0] still needs
            // the procedure to have returned at least one table.
            if (ds != null && ds.Tables[0].Rows.Count > 0)
            {
                if (ds.Tables[0].Rows[0]["GeneRate"].ToString().Trim() == "0")
                {
                    btnGenerate1.Text = "Geneate";
                    btnGenerate2.Text = "Geneate";

                    btnGenerate1.ForeColor = Color.Green;
                    btnGenerate2.ForeColor = Color.Green;

                    btnGenerate1.Enabled = true;
                    btnGenerate2.Enabled = true;
                }
                if (ds.Tables[0].Rows[0]["GeneRate"].ToString().Trim() == "1")
                {
                    btnGenerate1.Text = "Already Geneated";
                    btnGenerate2.Text = "Already Geneated";

                    btnGenerate1.ForeColor = Color.Red;
                    btnGenerate2.ForeColor = Color.Red;

                    btnGenerate1.Enabled = false;
                    btnGenerate2.Enabled = false;
                }



                // Funds and stocks read different tables of the same set: funds take the summary
                // from table 0 and the grid from table 1, while stocks build the grid from table 0
                // itself.
                if (DdlType.SelectedItem.Value.ToString().Trim() == "F")
                {
                    FnHtml_Funds(ds);
                }
                if (DdlType.SelectedItem.Value.ToString().Trim() == "S")
                {
                    FnHtml_Stocks(ds);
                }

                ScriptManager.RegisterStartupScript(this, GetType(), "FnGenerate", "FnGenerate(2);", true);
            }
            else
            {
                ScriptManager.RegisterStartupScript(this, GetType(), "FnGenerate", "FnGenerate(1);", true);
            }
        }


        /// <summary>
        /// Finds the menu id for this page and the session's last segment, then runs the fetch
        /// procedure with the settlement date, bank code, type, financial year and that id. The URL
        /// is split on '/', so for a scheme, a host and three path segments, the empty string
        /// between the two slashes puts the third path segment at index 5. The lookup matches that
        /// text anywhere in mnu_menuLink and uses the first row. With no match nothing is fetched
        /// and ViewState keeps its old value.
        /// </summary>
        private void procedure()
        {
            string url = HttpContext.Current.Request.Url.ToString();
            System.Data.DataTable dtTable;
            string PageLink = url.ToString();
            string[] PgLK = PageLink.Split('/');

            dtTable = oDBEngine.GetDataTable("tbl_trans_menu ", "mnu_id ", " mnu_menuLink like '%" + PgLK[5].Replace("'", "''") + "%' and mnu_segmentid='" + Convert.ToString(HttpContext.Current.Session["userlastsegment"]).Replace("'", "''") + "'");

            if (dtTable.Rows.Count > 0)
            {
                using (SqlConnection sqlCon = new SqlConnection(ConfigurationManager.AppSettings["DBConnectionDefault"]))
                {
                    SqlCommand sqlcmd = new SqlCommand();
                    sqlcmd.Connection = sqlCon;
                    sqlcmd.CommandText = "[Process_geneRateQtrTransfersFetch]";
                    sqlcmd.CommandType = CommandType.StoredProcedure;
                    sqlcmd.Parameters.AddWithValue("@fordate", Convert.ToDateTime(dtSettlementDate.Value).ToString("yyyy-MM-dd"));
                    sqlcmd.Parameters.AddWithValue("@BankId", DdlBankAc.SelectedItem.Value.ToString().Trim());
                    sqlcmd.Parameters.AddWithValue("@Type", DdlType.SelectedItem.Value.ToString().Trim());

                    sqlcmd.Parameters.AddWithValue("@Finyear", HttpContext.Current.Session["LastFinYear"].ToString().Trim());
                    sqlcmd.Parameters.AddWithValue("@MenuId", dtTable.Rows[0]["mnu_id"].ToString());

                    SqlDataAdapter sqlda = new SqlDataAdapter();
                    sqlda.SelectCommand = sqlcmd;

                    // A timeout of 0 lets the procedure run with no time limit.
                    sqlcmd.CommandTimeout=0;
                   
                    // Reset clears any tables already in ds, so Fill starts from an empty set and
                    // builds each result table afresh.
                    ds.Reset();
                    sqlda.Fill(ds);
                    sqlda.Dispose();
                    // The whole set, every table, goes into ViewState so the Generate and export
                    // postbacks use the rows the user previewed without fetching again.
                    ViewState["dataset"] = ds;
                }
            }
        }

        /// <summary>
        /// Builds two HTML strings. The header holds the title line and a boxed summary of posting
        /// bank, current balance and total release from the first row of table 0. The grid lists
        /// client, branch, bank details and amount from table 1. Data values are HTML-encoded and a
        /// DBNull value becomes a blank cell.
        /// </summary>
        private void FnHtml_Funds(DataSet ds)
        {
            string strHeader_Html = string.Empty;
            string strHeader = null;
            strHeader = "For :" + Convert.ToDateTime(dtSettlementDate.Value).ToString("yyyy-MM-dd") + "; Type : " + DdlType.SelectedItem.Text.ToString().Trim();

            string strGrid_Html;

            int i;
            int j;

           // Convert.ToChar(34) yields a double quote, so this writes border="1" and the class
           // value in quotes.
           strHeader_Html = "<table width=\"100%\" border=" + Convert.ToChar(34) + 1 + Convert.ToChar(34) + " cellpadding=" + 0 + " cellspacing=" + 0 + " class=" + Convert.ToChar(34) + "gridcellleft" + Convert.ToChar(34) + ">";
            strHeader_Html = strHeader_Html + "<tr><td align=\"left\" colspan=4 style=\"color:Blue;\">" + strHeader + "</td></tr>";

           strHeader_Html = strHeader_Html + "<tr style=\"height:1px;background-color:White;\"><td colspan=4>&nbsp;</td></tr>";
           strHeader_Html = strHeader_Html + "<tr style=\"background-color:White;\">";
           strHeader_Html = strHeader_Html + "<td align=right colspan=4 align=right><div style=\"border: solid 1px balck;\">";

           strHeader_Html = strHeader_Html + "<table width=\"100%\" border=" + Convert.ToChar(34) + 0 + Convert.ToChar(34) + " cellpadding=" + 0 + " cellspacing=" + 0 + " class=" + Convert.ToChar(34) + "gridcellleft" + Convert.ToChar(34) + ">";

            // Only the first row of table 0 feeds the summary; any further rows there are not
            // shown.
            strHeader_Html = strHeader_Html + "<tr><td align=\"Left\" style=\"font-size:6.5pt;\" nowrap=nowrap;\">Funds Will Be Released From </td><td align=\"Right\" style=\"font-size:6.5pt;\" nowrap=nowrap;\"><b>" + HttpUtility.HtmlEncode(ds.Tables[0].Rows[0]["PotingBankName"].ToString().Trim()) + "</b></td></tr>";
            strHeader_Html = strHeader_Html + "<tr><td align=\"Left\" style=\"font-size:6.5pt;\" nowrap=nowrap;\">Current Balance  : </td><td align=\"Right\" style=\"font-size:6.5pt;\" nowrap=nowrap;\">Rs. <b>" + HttpUtility.HtmlEncode(ds.Tables[0].Rows[0]["BankFund"].ToString().Trim()) + "</b></td></tr>";
            strHeader_Html = strHeader_Html + "<tr><td align=\"Left\" style=\"font-size:6.5pt;\" nowrap=nowrap;\">Total Release : </td><td align=\"Right\" style=\"font-size:6.5pt;\" nowrap=nowrap;\">Rs. <b>" + HttpUtility.HtmlEncode(ds.Tables[0].Rows[0]["ReleaseFund"].ToString().Trim()) + "</b></td></tr>";

            strHeader_Html = strHeader_Html + "</table></div></td></tr>";

            strHeader_Html = strHeader_Html + "</table>";




            strGrid_Html = string.Empty;
            strGrid_Html = "<table width=\"100%\" border=" + Convert.ToChar(34) + 1 + Convert.ToChar(34) + " cellpadding=" + 0 + " cellspacing=" + 0 + " class=" + Convert.ToChar(34) + "gridcellleft" + Convert.ToChar(34) + ">";

            strGrid_Html = strGrid_Html + "<tr style=\"background-color: lavender;\">";
            strGrid_Html = strGrid_Html + "<td align=\"center\" style=\"font-size:6.5pt;\" nowrap=nowrap;\"><b>Client Name</b></td>";
            strGrid_Html = strGrid_Html + "<td align=\"center\" style=\"font-size:6.5pt;\" nowrap=nowrap;\" ><b>Branch Name</b></td>";
            strGrid_Html = strGrid_Html + "<td align=\"center\" style=\"font-size:6.5pt;\" nowrap=nowrap;\" ><b>Client Bank-Details</b></td>";
            strGrid_Html = strGrid_Html + "<td align=\"center\" style=\"font-size:6.5pt;\" nowrap=nowrap;\" ><b>Amount</b></td>";
         
            
            // j counts rows from 1 and feeds both the row id and the colour. The id joins them as
            // tr_id{j}&{colour}, for example tr_id1&White for the first row, and is what the
            // client heightlight function receives.
            j = 0;
            for (i = 0; i < ds.Tables[1].Rows.Count; i++)
            {
                j += 1;
                strGrid_Html = strGrid_Html + "<tr id=\"tr_id" + j + "&" + GetRowColor(j) + "\" onclick=heightlight(this.id) style=\"background-color: " + GetRowColor(j) + " ;text-align:center\">";

                if (ds.Tables[1].Rows[i]["ClientName"] != DBNull.Value)
                {
                    strGrid_Html = strGrid_Html + "<td align=\"left\" style=\"font-size:6.5pt;\" nowrap=nowrap;\">" + HttpUtility.HtmlEncode(Convert.ToString(ds.Tables[1].Rows[i]["ClientName"])) + "</td>";
                }
                else
                {
                    strGrid_Html = strGrid_Html + "<td >&nbsp;</td>";
                }

                if (ds.Tables[1].Rows[i]["BranchName"] != DBNull.Value)
                {
                    strGrid_Html = strGrid_Html + "<td align=\"left\" style=\"font-size:6.5pt;\" nowrap=nowrap;\">" + HttpUtility.HtmlEncode(Convert.ToString(ds.Tables[1].Rows[i]["BranchName"])) + "</td>";
                }
                else
                {
                    strGrid_Html = strGrid_Html + "<td >&nbsp;</td>";
                }

                if (ds.Tables[1].Rows[i]["CustomerBankname"] != DBNull.Value)
                {
                    strGrid_Html = strGrid_Html + "<td align=\"left\" style=\"font-size:6.5pt;\" nowrap=nowrap;\">" + HttpUtility.HtmlEncode(Convert.ToString(ds.Tables[1].Rows[i]["CustomerBankname"])) + "</td>";
                }
                else
                {
                    strGrid_Html = strGrid_Html + "<td  >&nbsp;</td>";
                }

                if (ds.Tables[1].Rows[i]["Amount"] != DBNull.Value)
                {
                    strGrid_Html = strGrid_Html + "<td align=\"right\" style=\"font-size:6.5pt;\" nowrap=nowrap;\">" + HttpUtility.HtmlEncode((ds.Tables[1].Rows[i]["Amount"]).ToString()) + "</td>";
                }
                else
                {
                    strGrid_Html = strGrid_Html + "<td >&nbsp;</td>";
                }

                strGrid_Html = strGrid_Html + "</tr>";
            }


            Divdisplay.InnerHtml = strGrid_Html;
            DivHeader.InnerHtml = strHeader_Html;
        }

        /// <summary>
        /// Alternates shading by parity: an even number gives #fff0f5 and an odd one gives White,
        /// so with j starting at 1 the first row is white and the second shaded. The post-increment
        /// only changes the local copy after the test and has no effect on the result.
        /// </summary>
        protected string GetRowColor(int i)
        {
            if (i++ % 2 == 0)
            {
                
                return "#fff0f5";
            }
            else
            {
                return "White";
            }
        }

        /// <summary>
        /// Uses the same layout as the funds view, but with no summary box and seven columns taken
        /// from table 0: client, branch, scrip, ISIN, quantity, from account and to account. The
        /// first row of that table also carries the GeneRate flag.
        /// </summary>
        private void FnHtml_Stocks(DataSet ds)
        {
            string strHeader_Html = string.Empty;
            string strHeader = null;
            strHeader = "For :" + Convert.ToDateTime(dtSettlementDate.Value).ToString("yyyy-MM-dd") + "; Type : " + DdlType.SelectedItem.Text.ToString().Trim();

            string strGrid_Html;

            int i;
            int j;

            strHeader_Html = "<table width=\"100%\" border=" + Convert.ToChar(34) + 1 + Convert.ToChar(34) + " cellpadding=" + 0 + " cellspacing=" + 0 + " class=" + Convert.ToChar(34) + "gridcellleft" + Convert.ToChar(34) + ">";
            strHeader_Html = strHeader_Html + "<tr><td align=\"left\" colspan=4 style=\"color:Blue;\">" + strHeader + "</td></tr>";

          

            strGrid_Html = string.Empty;
            strGrid_Html = "<table width=\"100%\" border=" + Convert.ToChar(34) + 1 + Convert.ToChar(34) + " cellpadding=" + 0 + " cellspacing=" + 0 + " class=" + Convert.ToChar(34) + "gridcellleft" + Convert.ToChar(34) + ">";

            strGrid_Html = strGrid_Html + "<tr style=\"background-color: lavender;\">";
            strGrid_Html = strGrid_Html + "<td align=\"center\" style=\"font-size:6.5pt;\" nowrap=nowrap;\"><b>Client Name</b></td>";
            strGrid_Html = strGrid_Html + "<td align=\"center\" style=\"font-size:6.5pt;\" nowrap=nowrap;\" ><b>Branch Name</b></td>";
            strGrid_Html = strGrid_Html + "<td align=\"center\" style=\"font-size:6.5pt;\" nowrap=nowrap;\" ><b>Scrip Name</b></td>";
            strGrid_Html = strGrid_Html + "<td align=\"center\" style=\"font-size:6.5pt;\" nowrap=nowrap;\" ><b>ISIN</b></td>";
            strGrid_Html = strGrid_Html + "<td align=\"center\" style=\"font-size:6.5pt;\" nowrap=nowrap;\" ><b>Qty</b></td>";
            strGrid_Html = strGrid_Html + "<td align=\"center\" style=\"font-size:6.5pt;\" nowrap=nowrap;\" ><b>From Ac</b></td>";
            strGrid_Html = strGrid_Html + "<td align=\"center\" style=\"font-size:6.5pt;\" nowrap=nowrap;\" ><b>To Ac</b></td>";
            

            j = 0;
            // Every row of table 0 becomes a grid row, including the first one that the flag was
            // read from.
            for (i = 0; i < ds.Tables[0].Rows.Count; i++)
            {
                j += 1;
                strGrid_Html = strGrid_Html + "<tr id=\"tr_id" + j + "&" + GetRowColor(j) + "\" onclick=heightlight(this.id) style=\"background-color: " + GetRowColor(j) + " ;text-align:center\">";

                if (ds.Tables[0].Rows[i]["ClientName"] != DBNull.Value)
                {
                    strGrid_Html = strGrid_Html + "<td align=\"left\" style=\"font-size:6.5pt;\" nowrap=nowrap;\">" + HttpUtility.HtmlEncode(Convert.ToString(ds.Tables[0].Rows[i]["ClientName"])) + "</td>";
                }
                else
                {
                    strGrid_Html = strGrid_Html + "<td >&nbsp;</td>";
                }

                if (ds.Tables[0].Rows[i]["BranchName"] != DBNull.Value)
                {
                    strGrid_Html = strGrid_Html + "<td align=\"left\" style=\"font-size:6.5pt;\" nowrap=nowrap;\">" + HttpUtility.HtmlEncode(Convert.ToString(ds.Tables[0].Rows[i]["BranchName"])) + "</td>";
                }
                else
                {
                    strGrid_Html = strGrid_Html + "<td >&nbsp;</td>";
                }

                if (ds.Tables[0].Rows[i]["Scripname"] != DBNull.Value)
                {
                    strGrid_Html = strGrid_Html + "<td align=\"left\" style=\"font-size:6.5pt;\" nowrap=nowrap;\">" + HttpUtility.HtmlEncode(Convert.ToString(ds.Tables[0].Rows[i]["Scripname"])) + "</td>";
                }
                else
                {
                    strGrid_Html = strGrid_Html + "<td  >&nbsp;</td>";
                }

                if (ds.Tables[0].Rows[i]["ISIN"] != DBNull.Value)
                {
                    strGrid_Html = strGrid_Html + "<td align=\"left\" style=\"font-size:6.5pt;\" nowrap=nowrap;\">" + HttpUtility.HtmlEncode(Convert.ToString(ds.Tables[0].Rows[i]["ISIN"])) + "</td>";
                }
                else
                {
                    strGrid_Html = strGrid_Html + "<td  >&nbsp;</td>";
                }
                if (ds.Tables[0].Rows[i]["Qty"] != DBNull.Value)
                {
                    strGrid_Html = strGrid_Html + "<td align=\"right\" style=\"font-size:6.5pt;\" nowrap=nowrap;\">" + HttpUtility.HtmlEncode((ds.Tables[0].Rows[i]["Qty"]).ToString()) + "</td>";
                }
                else
                {
                    strGrid_Html = strGrid_Html + "<td >&nbsp;</td>";
                }


                if (ds.Tables[0].Rows[i]["FromAc"] != DBNull.Value)
                {
                    strGrid_Html = strGrid_Html + "<td align=\"left\" style=\"font-size:6.5pt;\" nowrap=nowrap;\">" + HttpUtility.HtmlEncode(Convert.ToString(ds.Tables[0].Rows[i]["FromAc"])) + "</td>";
                }
                else
                {
                    strGrid_Html = strGrid_Html + "<td  >&nbsp;</td>";
                }

                if (ds.Tables[0].Rows[i]["ToAc"] != DBNull.Value)
                {
                    strGrid_Html = strGrid_Html + "<td align=\"left\" style=\"font-size:6.5pt;\" nowrap=nowrap;\">" + HttpUtility.HtmlEncode(Convert.ToString(ds.Tables[0].Rows[i]["ToAc"])) + "</td>";
                }
                else
                {
                    strGrid_Html = strGrid_Html + "<td  >&nbsp;</td>";
                }

                strGrid_Html = strGrid_Html + "</tr>";
            }


            Divdisplay.InnerHtml = strGrid_Html;
            DivHeader.InnerHtml = strHeader_Html;
        }
     
       
        /// <summary>
        /// Both Generate buttons dispatch the same way on the current type; type 'I' or any other
        /// value does nothing here.
        /// </summary>
        protected void btnGenerate1_Click(object sender, EventArgs e)
        {
            if (DdlType.SelectedItem.Value.ToString().Trim() == "F")
            {
                FundsRelease();
            }

            if (DdlType.SelectedItem.Value.ToString().Trim() == "S")
            {
                StocksRelease();
            }
        }

        /// <summary>
        /// Same dispatch as btnGenerate1_Click.
        /// </summary>
        protected void btnGenerate2_Click(object sender, EventArgs e)
        {
            if (DdlType.SelectedItem.Value.ToString().Trim() == "F")
            {
                FundsRelease();
            }
            if (DdlType.SelectedItem.Value.ToString().Trim() == "S")
            {
                StocksRelease();
            }

        }

        /// <summary>
        /// Posts the previewed stock rows. The Converter turns table 1 of the ViewState set into
        /// XML, and the same string goes to both procedures, with the transfer date read from the
        /// first row of table 0. It needs an earlier show to have stored the set for this page, and
        /// the rows posted are those fetched then, not a fresh read. FnGenerate(4) is queued only
        /// after both calls return.
        /// </summary>
        private void StocksRelease()
        {
            ds = (DataSet)ViewState["dataset"];
            DataTable dt = new DataTable();
            dt = ds.Tables[1].Copy();

            string data = oconverter.ConvertDataTableToXML(dt);
            string cs = ConfigurationManager.AppSettings["DBConnectionDefault"];

            // Both commands share one connection, with no transaction around them. If the second
            // call fails, the first call's effect stays in place.
            using (SqlConnection conn = new SqlConnection(cs))
            {
            conn.Open();

            SqlCommand cmd;
            cmd = new SqlCommand("DeliveryProcessingMarginHoldBack", conn);
            cmd.CommandType = CommandType.StoredProcedure;
            cmd.Parameters.AddWithValue("@clientPayoutData", data);
            cmd.Parameters.AddWithValue("@Finyear", Session["LastFinYear"].ToString().Trim());
            cmd.Parameters.AddWithValue("@compID", Session["LastCompany"].ToString().Trim());
            cmd.Parameters.AddWithValue("@segmentid", Session["usersegid"].ToString().Trim());
            // The transfer date is passed as the trimmed text of the column value, so its format
            // is whatever ToString produces for that value on this server.
            cmd.Parameters.AddWithValue("@TransferDate", ds.Tables[0].Rows[0]["TransFerDate"].ToString().Trim());
            cmd.Parameters.AddWithValue("@CreateUser", Session["userid"].ToString());
            cmd.ExecuteNonQuery();



            SqlCommand cmd2;
            // The second procedure gets the identical XML plus the type from the list, so it sees
            // exactly the rows the first call was given.
            cmd2 = new SqlCommand("[Process_GeneRateQtrTransfers]", conn);
            cmd2.CommandType = CommandType.StoredProcedure;
            cmd2.Parameters.AddWithValue("@ALLData", data);
            cmd2.Parameters.AddWithValue("@Fordate", ds.Tables[0].Rows[0]["TransFerDate"].ToString().Trim());
            cmd2.Parameters.AddWithValue("@Finyear", Session["LastFinYear"].ToString().Trim());
            cmd2.Parameters.AddWithValue("@CompanyId", Session["LastCompany"].ToString().Trim());
            cmd2.Parameters.AddWithValue("@Type", DdlType.SelectedItem.Value.ToString().Trim());
            cmd2.Parameters.AddWithValue("@CreateUser", Session["userid"].ToString());
            cmd2.ExecuteNonQuery();


             conn.Close();
            }

             ScriptManager.RegisterStartupScript(this, GetType(), "FnGenerate", "FnGenerate(4);", true);
        }

        /// <summary>
        /// Posts the previewed fund release. Table 2 of the stored set becomes XML for the
        /// cash-bank payout procedure, and then the same XML goes to Process_GeneRateQtrTransfers,
        /// in that order on one connection. As in StocksRelease, no transaction joins the two
        /// calls. The bank sent is the list's selection at the moment of the click, and the date
        /// comes from the first row of table 2, so that table needs at least one row.
        /// </summary>
        private void FundsRelease()
        {
            ds = (DataSet)ViewState["dataset"];


            DataTable dt = new DataTable();
            dt = ds.Tables[2].Copy();

            string data = oconverter.ConvertDataTableToXML(dt);
            string cs = ConfigurationManager.AppSettings["DBConnectionDefault"];

            using (SqlConnection conn = new SqlConnection(cs))
            {
            conn.Open();

            SqlCommand cmd;
            cmd = new SqlCommand("[xmlCashBankInsertPayout]", conn);
            cmd.CommandType = CommandType.StoredProcedure;
            cmd.Parameters.AddWithValue("@cashBankData", data);
            cmd.Parameters.AddWithValue("@createuser", Session["userid"].ToString());
            cmd.Parameters.AddWithValue("@finyear", HttpContext.Current.Session["LastFinYear"]);
            cmd.Parameters.AddWithValue("@compID", Session["LastCompany"].ToString());
            cmd.Parameters.AddWithValue("@CashBankName", DdlBankAc.SelectedItem.Value.ToString().Trim());
            cmd.Parameters.AddWithValue("@TDate", ds.Tables[2].Rows[0]["Date"].ToString().Trim());
            // BRS and Mode are fixed to '0' and the purpose to one constant label for every payout
            // posted here.
            cmd.Parameters.AddWithValue("@BRS","0");
            cmd.Parameters.AddWithValue("@Mode", "0");
            cmd.Parameters.AddWithValue("@Purpose", "Settlement-Payment");
            cmd.ExecuteNonQuery();


            SqlCommand cmd2;
            cmd2 = new SqlCommand("[Process_GeneRateQtrTransfers]", conn);
            cmd2.CommandType = CommandType.StoredProcedure;
            cmd2.Parameters.AddWithValue("@ALLData", data);
            // The transfer date for the second call comes from table 0, unlike the payout date
            // above, which is read from table 2.
            cmd2.Parameters.AddWithValue("@Fordate", ds.Tables[0].Rows[0]["TransFerDate"].ToString().Trim());
            cmd2.Parameters.AddWithValue("@Finyear", Session["LastFinYear"].ToString().Trim());
            cmd2.Parameters.AddWithValue("@CompanyId", Session["LastCompany"].ToString().Trim());
            cmd2.Parameters.AddWithValue("@Type", DdlType.SelectedItem.Value.ToString().Trim());
            cmd2.Parameters.AddWithValue("@CreateUser", Session["userid"].ToString());
            cmd2.ExecuteNonQuery();


            conn.Close();
            }

            ScriptManager.RegisterStartupScript(this, GetType(), "FnGenerate", "FnGenerate(4);", true);
        }

        /// <summary>
        /// Runs the single year-end inter-account procedure for the picked date, financial year,
        /// company and user. It uses no preview, no ViewState and no bank choice, and is reached
        /// only from the show button when the type is 'I'.
        /// </summary>
        private void InterAccountTransferJV()
        {
            string cs = ConfigurationManager.AppSettings["DBConnectionDefault"];

            using (SqlConnection conn = new SqlConnection(cs))
            {
            conn.Open();

            SqlCommand cmd;
            cmd = new SqlCommand("[Process_InterAcTransFerYearEnd]", conn);
            cmd.CommandType = CommandType.StoredProcedure;
            cmd.Parameters.AddWithValue("@Fordate", Convert.ToDateTime(dtSettlementDate.Value).ToString("yyyy-MM-dd"));
            cmd.Parameters.AddWithValue("@Finyear", Session["LastFinYear"].ToString().Trim());
            cmd.Parameters.AddWithValue("@CompanyId", Session["LastCompany"].ToString().Trim());
            cmd.Parameters.AddWithValue("@CreateUser", Session["userid"].ToString().Trim());
            cmd.ExecuteNonQuery();

            conn.Close();
            }
            ScriptManager.RegisterStartupScript(this, GetType(), "FnGenerate", "FnGenerate(4);", true);
        }

        /// <summary>
        /// Builds the Excel export from the ViewState set: table 3 for funds, table 2 for stocks,
        /// and an empty table with no columns for any other type. The header table always gets four
        /// rows: the company name, the title line, and then either a funds summary plus a blank row
        /// or two blank rows. The footer gets two blank rows and an end-of-report line.
        /// </summary>
        protected void cmbExport_SelectedIndexChanged(object sender, EventArgs e)
        {
            ds = (DataSet)ViewState["dataset"];
            string strHeader = null;

            strHeader = "For :" + Convert.ToDateTime(dtSettlementDate.Value).ToString("yyyy-MM-dd") + "; Type : " + DdlType.SelectedItem.Text.ToString().Trim();
            
            DataTable dtFinalExport = new DataTable();

            if (DdlType.SelectedItem.Value.ToString().Trim() == "F")
            {
                dtFinalExport = ds.Tables[3].Copy();
            }
            if (DdlType.SelectedItem.Value.ToString().Trim() == "S")
            {
                dtFinalExport = ds.Tables[2].Copy();
            }

            DataTable Head = new DataTable();
            DataTable Footer = new DataTable();

            // The company name is read from the first row with no row check, so a matching company
            // row has to exist.
            DataTable Header = oDBEngine.GetDataTable("tbl_master_company", "cmp_Name", " cmp_internalId='" + Session["LastCompany"].ToString().Replace("'", "''") + "'");

            Head.Columns.Add(new DataColumn("Header", typeof(string)));

            DataRow dr1 = Head.NewRow();

            dr1[0] = Header.Rows[0][0].ToString();
            Head.Rows.Add(dr1);

            var r1 = Head.NewRow(); r1[0] = strHeader.ToString().Trim(); Head.Rows.Add(r1);

            DataRow headerDR;

            if (DdlType.SelectedItem.Value.ToString().Trim() == "F")
            {
               headerDR = Head.NewRow();

               // The summary is joined as plain text for the sheet, without the HTML encoding the
               // on-screen summary uses.
               headerDR[0] = "Funds Will Be Released From :" + ds.Tables[0].Rows[0]["PotingBankName"].ToString().Trim() + 
                   " Current Balance  :" + ds.Tables[0].Rows[0]["BankFund"].ToString().Trim() + "Total Release : " + 
                   ds.Tables[0].Rows[0]["ReleaseFund"].ToString().Trim();

               Head.Rows.Add(headerDR);

               var r2 = Head.NewRow(); Head.Rows.Add(r2);  
            }
            else
            {
                var r2 = Head.NewRow(); Head.Rows.Add(r2);

                var r3 = Head.NewRow(); Head.Rows.Add(r3); 
            }

            Footer.Columns.Add(new DataColumn("Footer", typeof(string)));

            DataRow fr1 = Footer.NewRow();       Footer.Rows.Add(fr1); 
           
            DataRow fr3 = Footer.NewRow();       Footer.Rows.Add(fr3); 
            
            DataRow footerDR = Footer.NewRow();

            footerDR[0] = "* * *  End Of Report * * *   ";

            Footer.Rows.Add(footerDR);
             
            // Hands the export table, the fixed title and total label, and the header and footer
            // tables to ExcelFile.
            objExcel.ExportToExcelforExcel(dtFinalExport, "Generate Transfers", "Client Total", Head, Footer);
        }
    }
