/*
 * Creates or edits one of three profile settings records (risk, delivery or fund) for a trading
 * profile code, a company segment and a start date. On the first request Page_Load fills the
 * profile code, company, segment and designated-account lists and hooks client scripts to several
 * controls. When the query string carries "id" as "recordId,type", it also loads that record
 * through ShowEditModeValue and locks the identifying fields. The record id lives in ViewState
 * through Edit_ID, which BindBenAccount reads to preselect the stored account. btnSave_Click picks
 * a stored procedure from the hidden field hd1, passes the form values as typed parameters, and
 * closes the parent's edit window when rows were affected.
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
using DevExpress.Web.ASPxGridView;
using System.Data.SqlClient;
using DevExpress.Web.Data;
using BusinessLogicLayer;

public partial class management_RiskProfileParameterPopUp : System.Web.UI.Page
{
    /// <summary>
    /// Shared by every binder and by ShowEditModeValue; it is built from the DBConnectionDefault
    /// app setting, the same key btnSave_Click reads for its own SqlConnection.
    /// </summary>
    DBEngine odbEngine = new DBEngine(System.Configuration.ConfigurationManager.AppSettings["DBConnectionDefault"]);

    /// <summary>
    /// Call when Page containing this control is loaded
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    protected void Page_Load(object sender, EventArgs e)
    {
        // A missing session only queues the client SignOff script; the rest of Page_Load still
        // runs on this request.
        if (HttpContext.Current.Session["userid"] == null)
        {
            Page.ClientScript.RegisterStartupScript(GetType(), "SighOff", "<script>SignOff();</script>");
        }
        // Everything below runs once per page visit; Edit_ID then survives postbacks in ViewState.
        if (!IsPostBack)
        {
            ViewState["ChckDesignatedBenAccount"] = "NoSelect";
            // Set to empty before any binder runs, so BindBenAccount sees an empty string rather
            // than null on a new record.
            Edit_ID = string.Empty;
            if (Request.QueryString["id"] != null)
            {
                // The id parameter is "recordId,type". For example "12,2" gives Edit_ID "12" and
                // selects profile type 2. A value without a comma throws IndexOutOfRangeException
                // at editData[1].
                string[] editData = Request.QueryString["id"].ToString().Split(',');
                Edit_ID = editData[0].ToString();
                // The type must be selected before BindProfileCode, which filters the codes by it.
                ddlProfileType.SelectedValue = editData[1].ToString();
            }
            BindProfileCode();
            // BindCompany must run before BindExchange, which reads ddlCompany's selected item to
            // fill the segments; BindBenAccount likewise reads ddlOutgoing's current selection.
            BindCompany();
            BindExchange();
            BindBenAccount();
            // These startup scripts run the client functions once after load, so the dependent
            // fields match the initial selections. The three attributes below rerun them whenever
            // the user changes those controls.
            Page.ClientScript.RegisterStartupScript(GetType(), "JScript", "<script language='javascript'>VisibleProperty()</script>");
            Page.ClientScript.RegisterStartupScript(GetType(), "JScript1", "<script language='javascript'>HairCut()</script>");
            Page.ClientScript.RegisterStartupScript(GetType(), "JScript2", "<script language='javascript'>Checkchange()</script>");
            Page.ClientScript.RegisterStartupScript(GetType(), "JScript3", "<script language='javascript'>Designated()</script>");
            ddlHaircutRates.Attributes.Add("onchange", "HairCut()");
            chkHoldbackStock.Attributes.Add("onclick", "Checkchange()");
            ddlOutgoing.Attributes.Add("onchange", "Designated()");
            // Defaults the start date to the date returned by the database helper; in edit mode
            // ShowEditModeValue overwrites it with the stored date.
            FromDate.Value = Convert.ToDateTime(odbEngine.GetDate().ToString());
            if (Request.QueryString["id"] != null)
            {
                string[] editData = Request.QueryString["id"].ToString().Split(',');
                // Runs only after all lists are bound, so the stored values can be selected in
                // them.
                ShowEditModeValue(editData[0].ToString(), editData[1].ToString());
            }
        }
    }

    /// <summary>
    /// Use to select a profileCode is Selected from Drop down list
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    protected void ddlProfileType_SelectedIndexChanged(object sender, EventArgs e)
    {
        // Refreshes the profile codes to those of the newly selected type.
        BindProfileCode();
    }

    /// <summary>
    /// Bind ProfileCode as per profile Type
    /// </summary>
    public void BindProfileCode()
    {
        // The display text joins name and trimmed code, so name "Gold" with code " G1 " shows
        // "Gold [G1]", while the item value stays the untrimmed code. Single quotes in the
        // selected type are doubled before it goes into the condition.
        string[,] profileCode = odbEngine.GetFieldValue("Master_TradingProfile", "TradingProfile_Code,TradingProfile_Name+' ['+ltrim(rtrim(TradingProfile_Code))+']'", " TradingProfile_Type='" + ddlProfileType.SelectedItem.Value.Replace("'", "''") + "'", 2);
        // The list is filled only when the first cell of the result is not "n"; otherwise it keeps
        // whatever items it already had.
        if (profileCode[0, 0] != "n")
        {
            odbEngine.AddDataToDropDownList(profileCode, ddlProfileCode);
        }
        // Registered through ScriptManager, so VisibleProperty also runs when the page is updated
        // by a partial postback.
        ScriptManager.RegisterStartupScript(this, GetType(), "Jscript", "VisibleProperty()", true);
    }

    /// <summary>
    /// Use to Bind Company DropDown list
    /// </summary>
    public void BindCompany()
    {
        // Offers only companies that have at least one row in tbl_master_companyExchange, so each
        // choice can have segments for BindExchange.
        string[,] Data = odbEngine.GetFieldValue("tbl_master_company", "cmp_internalId,cmp_Name", " cmp_internalId in(select exch_compId from tbl_master_companyExchange)", 2);
        if (Data[0, 0] != "n")
        {
            odbEngine.AddDataToDropDownList(Data, ddlCompany);
        }
    }

    /// <summary>
    /// Use to Bind Ben Account Drop down list
    /// </summary>
    public void BindBenAccount()
    {
        // Throws NullReferenceException if ddlOutgoing has no items. Outgoing codes "3", "4" and
        // "5" restrict accounts by a substring of the account type; any other code leaves Where
        // null and passes it unchanged to GetDataTable.
        string OutgoingId = ddlOutgoing.SelectedItem.Value.ToString();
        string Where = null;
        DataTable dt = new DataTable();
        DataTable dtedit = new DataTable();
        if (OutgoingId == "3")
        {
            Where = " dpaccounts_accounttype like '%MRGIN%'";
        }
        else if (OutgoingId == "4")
        {
            Where = " dpaccounts_accounttype like '%HOLDBK%'";
        }
        else if (OutgoingId == "5")
        {
            Where = " dpaccounts_accounttype like '%POOL%'";
        }

        dt = odbEngine.GetDataTable("master_dpaccounts", "DPAccounts_ID,DPAccounts_ShortName", Where);
        // Replaces the list's items with the filtered accounts, using DPAccounts_ID as value and
        // the short name as text.
        ddlDesignatedAccount.DataSource = dt;
        ddlDesignatedAccount.DataTextField = "DPAccounts_ShortName";
        ddlDesignatedAccount.DataValueField = "DPAccounts_ID";
        ddlDesignatedAccount.DataBind();

        // In edit mode the stored designated account is preselected, but only when it is nonzero
        // and present in the freshly bound list. For example, stored 7 with accounts 5 and 7
        // selects 7, while stored 0 leaves the default first item.
        if (Edit_ID != string.Empty)
        {
            // Convert.ToInt32 throws FormatException if Edit_ID is not numeric.
            dtedit = odbEngine.GetDataTable("Config_DeliveryProfile", "DeliveryProfile_DesignatedBenAccount", "DeliveryProfile_ID=" + Convert.ToInt32(Edit_ID));
            if (dtedit != null && dtedit.Rows.Count > 0)
            {
                // A null stored value becomes empty text, which Convert.ToInt32 rejects with
                // FormatException before the list lookup happens.
                if (Convert.ToInt32(dtedit.Rows[0][0].ToString().Trim()) != 0 && ddlDesignatedAccount.Items.FindByValue(dtedit.Rows[0][0].ToString()) != null)
                {
                    ddlDesignatedAccount.Items.FindByValue(dtedit.Rows[0][0].ToString()).Selected = true;
                }
            }
        }
    }

    /// <summary>
    /// get and save to ViewState
    /// </summary>
    public string Edit_ID
    {
        // Backed by ViewState key "ID", so the edited record's id survives postbacks; it reads
        // null until Page_Load first assigns it.
        get
        {
            return (string)ViewState["ID"];
        }
        set
        {
            ViewState["ID"] = value;
        }
    }

    protected void btnSave_Click(object sender, EventArgs e)
    {
        // Stays 0 when the page was opened without an id; each stored procedure receives it as its
        // ID parameter.
        int ID = 0;
        if (Request.QueryString["id"] != null)
        {
            string[] editData = Request.QueryString["id"].ToString().Split(',');
            ID = Convert.ToInt32(editData[0].ToString());
        }
        int retval = 0;
        // hd1 holds the profile type that selects the procedure: "1" risk, "2" delivery, "3" fund,
        // the same codes ShowEditModeValue takes. Any other value runs nothing and leaves retval
        // at 0.
        string ProfileOption = hd1.Value.ToString();

        // The using block disposes the connection; each branch opens it just before executing, so
        // it is opened only when a procedure actually runs.
        using (SqlConnection objConnection = new SqlConnection(ConfigurationSettings.AppSettings["DBConnectionDefault"]))
        {
            // Insert or update Record Risk Profile Settings
            if (ProfileOption == "1")
            {
                bool SetCheck = false;
                bool POASetCheck = false;
                bool ConsiderClearBalance = false;
                if (chkHoldbackStock.Checked)
                {
                    SetCheck = true;
                }
                if (chkForClearBalance.Checked)
                {
                    ConsiderClearBalance = true;
                }
                if (chkHoldingPOAMrgin.Checked)
                {
                    POASetCheck = true;
                }

                /// savein SQl RiskProfile
                using (SqlCommand objSQlCmd = new SqlCommand("InsertRiskProfileSettings", objConnection))
                {
                    objSQlCmd.CommandType = CommandType.StoredProcedure;
                    // The segment id goes into an Int parameter as the selected value string and
                    // is converted when the command executes. Every Convert.ToDecimal below throws
                    // FormatException on an empty or non-numeric box, parsed with the server's
                    // current culture, before anything reaches the database.
                    objSQlCmd.Parameters.Add("@RiskProfile_Code", SqlDbType.VarChar).Value = ddlProfileCode.SelectedItem.Value;
                    objSQlCmd.Parameters.Add("@RiskProfile_SegmentID", SqlDbType.Int).Value = ddlSegment.SelectedItem.Value;
                    objSQlCmd.Parameters.Add("@RiskProfile_DateFrom", SqlDbType.DateTime).Value = Convert.ToDateTime(FromDate.Value);
                    objSQlCmd.Parameters.Add("@RiskProfile_PendingSalesHaircut", SqlDbType.Decimal).Value = Convert.ToDecimal(txtPHairCut.Text);
                    objSQlCmd.Parameters.Add("@RiskProfile_PendingPurchasesMarkup", SqlDbType.Decimal).Value = Convert.ToDecimal(txtPPurchase.Text);
                    objSQlCmd.Parameters.Add("@RiskProfile_DayEndExposureLimit", SqlDbType.Decimal).Value = Convert.ToDecimal(txtDailyExpLimit.Text);
                    objSQlCmd.Parameters.Add("@RiskProfile_PeakExposureLimit", SqlDbType.Decimal).Value = Convert.ToDecimal(txtPeakLimit.Text);
                    objSQlCmd.Parameters.Add("@RiskProfile_ObligationLimit", SqlDbType.Decimal).Value = Convert.ToDecimal(txtDailyObgLimit.Text);
                    objSQlCmd.Parameters.Add("@RiskProfile_ConsiderHoldbackStocks", SqlDbType.Bit).Value = Convert.ToBoolean(SetCheck);
                    objSQlCmd.Parameters.Add("@RiskProfile_ConsiderHoldingPOAMargin", SqlDbType.Bit).Value = Convert.ToBoolean(POASetCheck);
                    objSQlCmd.Parameters.Add("@RiskProfile_ApplicableHaircutRates", SqlDbType.Int).Value = Convert.ToInt32(ddlHaircutRates.SelectedItem.Value);
                    objSQlCmd.Parameters.Add("@RiskProfile_FlatHaircut", SqlDbType.Decimal).Value = Convert.ToDecimal(txtFlatHaircut.Text);
                    objSQlCmd.Parameters.Add("@RiskProfile_VARMarkup", SqlDbType.Decimal).Value = Convert.ToDecimal(txtVarMarkup.Text);
                    objSQlCmd.Parameters.Add("@RiskProfile_HoldbackHaircut", SqlDbType.Decimal).Value = Convert.ToDecimal(txtHoldbackHaircut.Text);
                    objSQlCmd.Parameters.Add("@RiskProfile_UnApprovedHaircut", SqlDbType.Decimal).Value = Convert.ToDecimal(txtUnapprovedHaircut.Text);
                    objSQlCmd.Parameters.Add("@RiskProfile_FDRHaircut", SqlDbType.Decimal).Value = Convert.ToDecimal(txtFDRHaircut.Text);
                    objSQlCmd.Parameters.Add("@RiskProfile_ConsiderClearBalance", SqlDbType.Bit).Value = Convert.ToBoolean(ConsiderClearBalance);
                    objSQlCmd.Parameters.Add("@RiskProfile_MinimumCashDeposit", SqlDbType.Decimal).Value = Convert.ToDecimal(txtminCashDepost.Text);
                    objSQlCmd.Parameters.Add("@RiskProfile_MinimumCashComponent", SqlDbType.Decimal).Value = Convert.ToDecimal(txtMinCashComponent.Text);
                    objSQlCmd.Parameters.Add("@RiskProfile_MinimumRequiredBalanceForUpload", SqlDbType.Decimal).Value = Convert.ToDecimal(txtMinBalanceUpload.Text);
                    objSQlCmd.Parameters.Add("@RiskProfile_ExchangeMarginMarkup", SqlDbType.Decimal).Value = Convert.ToDecimal(txtMarginMarkup.Text);
                    objSQlCmd.Parameters.Add("@RiskProfile_ExposureMarginRate", SqlDbType.Decimal).Value = Convert.ToDecimal(txtMarginRate.Text);
                    objSQlCmd.Parameters.Add("@RiskProfile_PermissibleMarginShortage", SqlDbType.Decimal).Value = Convert.ToDecimal(txtMarginShortage.Text);
                    objSQlCmd.Parameters.Add("@RiskProfile_MarginShortagePenalty", SqlDbType.Decimal).Value = Convert.ToDecimal(txtMarginShortagePenalty.Text);
                    objSQlCmd.Parameters.Add("@RiskProfile_LimitViolationPenalty", SqlDbType.Decimal).Value = Convert.ToDecimal(txtLimitViolation.Text);
                    objSQlCmd.Parameters.Add("@RiskProfile_InterestOnMarginShortage", SqlDbType.Decimal).Value = Convert.ToDecimal(txtInterestMargnShortg.Text);
                    objSQlCmd.Parameters.Add("@RiskProfile_DefaultMinimumUpload", SqlDbType.Decimal).Value = Convert.ToDecimal(txtDefltMinUpload.Text);
                    objSQlCmd.Parameters.Add("@RiskProfile_TopUpUploadAmount", SqlDbType.Decimal).Value = Convert.ToDecimal(txtTopUpuploadAmount.Text);
                    objSQlCmd.Parameters.Add("@RiskProfile_TopUpUploadCriterion", SqlDbType.Decimal).Value = Convert.ToDecimal(txtTopupUploadCriterion.Text);
                    objSQlCmd.Parameters.Add("@RiskProfile_MaxCollateralValue", SqlDbType.Decimal).Value = Convert.ToDecimal(txtMaxCollVal.Text);
                    objSQlCmd.Parameters.Add("@RiskProfile_MaxUploadValue", SqlDbType.Decimal).Value = Convert.ToDecimal(txtMaxUploadVal.Text);
                    objSQlCmd.Parameters.Add("@RiskProfile_RunningDebitBalanceAmount", SqlDbType.Decimal).Value = Convert.ToDecimal(txtRunnDebitAmunt.Text);
                    objSQlCmd.Parameters.Add("@RiskProfile_RunningDebitBalanceFor", SqlDbType.Decimal).Value = Convert.ToDecimal(txtRunningDay.Text);
                    objSQlCmd.Parameters.Add("@RiskProfile_UploadFormula", SqlDbType.VarChar).Value = txtUploadFormula.Text;
                    objSQlCmd.Parameters.Add("@RiskProfile_FOMarginFormula", SqlDbType.VarChar).Value = txtApplmrgnFOSegment.Text;
                    // Session["userid"] must be set here; a missing session throws
                    // NullReferenceException at ToString.
                    objSQlCmd.Parameters.Add("@RiskProfile_CreateUser", SqlDbType.Int).Value = Convert.ToInt32(Session["userid"].ToString());
                    objSQlCmd.Parameters.Add("@RiskProfile_ID", SqlDbType.Int).Value = ID;
                    objConnection.Open();
                    // ExecuteNonQuery returns the rows affected, or -1 when the procedure turns
                    // row counts off, so only a positive count later closes the window.
                    retval = objSQlCmd.ExecuteNonQuery();
                }
            }

            //Insert or Update Record Delivery Profile Settings
            if (ProfileOption == "2")
            {
                bool BenAccSetCheck = false;
                string Return_ID = "";

                string preservehair = "0";
                // Only outgoing codes "3" and "4" store the selected designated account; every
                // other code, "5" included, stores 0. If the designated list is empty,
                // SelectedItem is null and these codes throw NullReferenceException.
                if (ddlOutgoing.SelectedItem.Value.ToString().Trim() == "3" || ddlOutgoing.SelectedItem.Value.ToString().Trim() == "4")
                {
                    Return_ID = ddlDesignatedAccount.SelectedItem.Value;
                }
                else
                {
                    Return_ID = "0";
                }

                if (chkHoldBackentire.Checked)
                {
                    BenAccSetCheck = true;
                }

                if (chkNoPartialHoldback.Checked)
                {
                    // Saved as the string "1" or "0"; ShowEditModeValue compares column 22 with
                    // the same "1" to restore the box.
                    preservehair = "1";
                }

                //savein sQlDelivery
                using (SqlCommand objSQlCmd = new SqlCommand("InsertDeliveryProfileSettings", objConnection))
                {
                    objSQlCmd.CommandType = CommandType.StoredProcedure;
                    objSQlCmd.Parameters.Add("@DeliveryProfile_Code", SqlDbType.VarChar).Value = ddlProfileCode.SelectedItem.Value;
                    objSQlCmd.Parameters.Add("@DeliveryProfile_SegmentID", SqlDbType.Int).Value = ddlSegment.SelectedItem.Value;
                    objSQlCmd.Parameters.Add("@DeliveryProfile_DateFrom", SqlDbType.DateTime).Value = Convert.ToDateTime(FromDate.Value);
                    objSQlCmd.Parameters.Add("@DeliveryProfile_OutgoingDeliveries", SqlDbType.Int).Value = Convert.ToInt32(ddlOutgoing.SelectedItem.Value);
                    objSQlCmd.Parameters.Add("@DeliveryProfile_DesignatedBenAccount", SqlDbType.Int).Value = Convert.ToInt32(Return_ID);
                    objSQlCmd.Parameters.Add("@DeliveryProfile_HoldbackEntireDeliveries", SqlDbType.Bit).Value = Convert.ToBoolean(BenAccSetCheck);
                    objSQlCmd.Parameters.Add("@DeliveryProfile_MarkupOnDebitBalance", SqlDbType.Decimal).Value = Convert.ToDecimal(txtMarkUpDebitBalance.Text);
                    // These six values are fixed: the holding period is always 0 and the five
                    // accept and consider flags are always false, whatever the form shows.
                    objSQlCmd.Parameters.Add("@DeliveryProfile_MaxHoldingPeriod", SqlDbType.Int).Value = Convert.ToInt32(0);
                    objSQlCmd.Parameters.Add("@DeliveryProfile_AcceptThirdParty", SqlDbType.Bit).Value = Convert.ToBoolean(false);
                    objSQlCmd.Parameters.Add("@DeliveryProfile_ConsiderPendingPurchases", SqlDbType.Bit).Value = Convert.ToBoolean(false);
                    objSQlCmd.Parameters.Add("@DeliveryProfile_ConsiderMarginStocks", SqlDbType.Bit).Value = Convert.ToBoolean(false);
                    objSQlCmd.Parameters.Add("@DeliveryProfile_CosiderHoldbackStocks", SqlDbType.Bit).Value = Convert.ToBoolean(false);
                    objSQlCmd.Parameters.Add("@DeliveryProfile_ConsiderDPStocks", SqlDbType.Bit).Value = Convert.ToBoolean(false);
                    objSQlCmd.Parameters.Add("@DeliveryProfile_AuctionDebitRule", SqlDbType.Int).Value = Convert.ToInt32(ddlAucDebitRule.SelectedItem.Value);
                    objSQlCmd.Parameters.Add("@DeliveryProfile_MarkupForAuctionDebit", SqlDbType.Decimal).Value = Convert.ToDecimal(txtMarkupAuctionDebit.Text);
                    objSQlCmd.Parameters.Add("@DeliveryProfile_ShortDeliveryPenalty", SqlDbType.Decimal).Value = Convert.ToDecimal(txtShortDeliveryPenalty.Text);
                    objSQlCmd.Parameters.Add("@DeliveryProfile_NoPartialHoldback", SqlDbType.VarChar).Value = preservehair;
                    // This editor value goes through Convert.ToDecimal(object), which turns a null
                    // Value into 0 rather than throwing; the same holds for the markup and
                    // minimum-amount editors below.
                    objSQlCmd.Parameters.Add("@DeliveryProfile_DebitGrace", SqlDbType.Decimal).Value = Convert.ToDecimal(AspxDeliveryHoldback.Value);
                    objSQlCmd.Parameters.Add("@DeliveryProfile_CreateUser", SqlDbType.Int).Value = Convert.ToInt32(Session["userid"].ToString());
                    objSQlCmd.Parameters.Add("@DeliveryProfile_ID", SqlDbType.Int).Value = ID;
                    objSQlCmd.Parameters.Add("@DeliveryProfile_ExcludeAutoHldbk", SqlDbType.Bit).Value = Convert.ToBoolean(ChkExcludeAutoHldbk.Checked);
                    objSQlCmd.Parameters.Add("@DeliveryProfile_ConsiderCashmarginDep", SqlDbType.Bit).Value = Convert.ToBoolean(ChkConsiderCashmarginDep.Checked);
                    objSQlCmd.Parameters.Add("@DeliveryProfile_DeductedUnclearReceipts", SqlDbType.Bit).Value = Convert.ToBoolean(ChkDeductedUnclearReceipts.Checked);
                    objSQlCmd.Parameters.Add("@DeliveryProfile_DeductedUnclearReceiptsmrgnDep", SqlDbType.Bit).Value = Convert.ToBoolean(ChkDeductedUnclearReceiptsmrgnDep.Checked);
                    objSQlCmd.Parameters.Add("@DeliveryProfile_BenifitPendingPurchase", SqlDbType.Bit).Value = Convert.ToBoolean(ChkBenifitPendingPurchase.Checked);
                    objSQlCmd.Parameters.Add("@DeliveryProfile_AddBackPendingSales", SqlDbType.Bit).Value = Convert.ToBoolean(ChkAddBackPendingSales.Checked);
                    objSQlCmd.Parameters.Add("@DeliveryProfile_GiveBenefitMrgnStocks", SqlDbType.Bit).Value = Convert.ToBoolean(ChkGiveBenefitMrgnStocks.Checked);
                    objSQlCmd.Parameters.Add("@DeliveryProfile_CosiderAppMargn", SqlDbType.Bit).Value = Convert.ToBoolean(ChkCosiderAppMargn.Checked);
                    objSQlCmd.Parameters.Add("@DeliveryProfile_ConsiderFdrBalance", SqlDbType.Bit).Value = Convert.ToBoolean(ChkConsiderFdrBalance.Checked);
                    objSQlCmd.Parameters.Add("@DeliveryProfile_PartialHoldback", SqlDbType.Bit).Value = Convert.ToBoolean(ChkPartialHoldback.Checked);
                    objSQlCmd.Parameters.Add("@DeliveryProfile_ConsolidateBalnAcrossSegments", SqlDbType.Bit).Value = Convert.ToBoolean(ChkConsolidateBalnAcrossSegments.Checked);
                    objSQlCmd.Parameters.Add("@DeliveryProfile_AspxMarkUp", SqlDbType.Decimal).Value = Convert.ToDecimal(AspxMarkUp.Value);
                    objSQlCmd.Parameters.Add("@DeliveryProfile_HoldBackMinAmount", SqlDbType.Decimal).Value = Convert.ToDecimal(AspxDeliveryHoldbackMinAmnt.Value);
                    // When the petty box is unchecked, both petty values are sent as the text
                    // "0.00", the text ShowEditModeValue treats as unset, so a stored 0.00 reads
                    // back unchecked. When it is checked, the editors' values pass as they are and
                    // the Decimal parameter converts them at execution.
                    objSQlCmd.Parameters.Add("@DeliveryProfile_HldPettyAmount", SqlDbType.Decimal).Value = ChkPettyAmt.Checked == true ? txtPettyAmt.Value : "0.00";
                    objSQlCmd.Parameters.Add("@DeliveryProfile_HldPettyRate", SqlDbType.Decimal).Value = ChkPettyAmt.Checked == true ? txtPettyRate.Value : "0.00";
                    objConnection.Open();
                    retval = objSQlCmd.ExecuteNonQuery();
                }
            }

            //Insert or Update Record Fund Profile Settings
            if (ProfileOption == "3")
            {
                bool SetCheck = false;
                if (chkTrirdPartyReceipt.Checked)
                {
                    SetCheck = true;
                }

                //savein SqlFund
                using (SqlCommand objSQlCmd = new SqlCommand("InsertFundProfileSettings", objConnection))
                {
                    objSQlCmd.CommandType = CommandType.StoredProcedure;
                    objSQlCmd.Parameters.Add("@FundProfile_Code", SqlDbType.VarChar).Value = ddlProfileCode.SelectedItem.Value;
                    objSQlCmd.Parameters.Add("@FundProfile_SegmentID", SqlDbType.Int).Value = ddlSegment.SelectedItem.Value;
                    objSQlCmd.Parameters.Add("@FundProfile_DateFrom", SqlDbType.DateTime).Value = Convert.ToDateTime(FromDate.Value);
                    objSQlCmd.Parameters.Add("@FundProfile_AllowThirdPartyReceipts", SqlDbType.Bit).Value = Convert.ToBoolean(SetCheck);
                    objSQlCmd.Parameters.Add("@FundProfile_PayoutRule", SqlDbType.Int).Value = Convert.ToInt32(ddlPayoutRule.SelectedItem.Value);
                    objSQlCmd.Parameters.Add("@FundProfile_PayoutMode", SqlDbType.Int).Value = Convert.ToInt32(ddlPayoutMode.SelectedItem.Value);
                    objSQlCmd.Parameters.Add("@FundProfile_MinimumCreditBalance", SqlDbType.Decimal).Value = Convert.ToDecimal(txtMinCreditBalance.Text);
                    objSQlCmd.Parameters.Add("@FundProfile_MaximumDebitBalance", SqlDbType.Decimal).Value = Convert.ToDecimal(txtmaxDebitBalance.Text);
                    // This field is converted to an integer, so an entry such as "2.5" throws
                    // FormatException.
                    objSQlCmd.Parameters.Add("@FundProfile_InterestChargeableAfter", SqlDbType.Int).Value = Convert.ToInt32(txtInterestCharge.Text);
                    objSQlCmd.Parameters.Add("@FundProfile_RateOfInterest", SqlDbType.Decimal).Value = Convert.ToDecimal(txtDelayedPaymentInterest.Text);
                    objSQlCmd.Parameters.Add("@FundProfile_ChequeDishonourPenalty", SqlDbType.Decimal).Value = Convert.ToDecimal(txtChequeDishonourPenalty.Text);
                    objSQlCmd.Parameters.Add("@FundProfile_CreateUser", SqlDbType.Int).Value = Convert.ToInt32(Session["userid"].ToString());
                    objSQlCmd.Parameters.Add("@FundProfile_ID", SqlDbType.Int).Value = ID;
                    objConnection.Open();
                    retval = objSQlCmd.ExecuteNonQuery();
                }
            }
        }

        // retval is still 0 when no branch ran or the procedure reported no rows, and the pop-up
        // then stays open with the entered values.
        if (retval > 0)
        {
            // Closes the parent page's editwin window. The key "JScript2" is also used in
            // Page_Load, but Page_Load registers it only on the first request and this handler
            // runs only on a postback.
            Page.ClientScript.RegisterStartupScript(GetType(), "JScript2", "<script>parent.editwin.close();</script>");
        }

    }

    protected void ddlCompany_SelectedIndexChanged(object sender, EventArgs e)
    {
        // Reloads the segments for the newly chosen company.
        BindExchange();
    }

    /// <summary>
    /// Use to Bind Exchange Drop Down list
    /// </summary>
    public void BindExchange()
    {
        // The table argument opens a subquery over the company's segment rows, and the condition
        // argument closes it and left-joins the exchange master, so these pieces only form valid
        // SQL together. Display text is exchange short name, a dash and segment id, for example
        // "AB-CD". When either part is null, as for a segment with no matching exchange row,
        // exch_membershipType is shown instead. The value is the trimmed internal id.
        DataTable dt = odbEngine.GetDataTable("(SELECT TMCE.* FROM TBL_MASTER_COMPANYEXCHANGE AS TMCE ", "LTRIM(RTRIM(A.EXCH_INTERNALID)) AS CashBank_ExchangeSegmentID ," + "isnull((TME.EXH_ShortName + '-' + A.EXCH_SEGMENTID),exch_membershipType) AS EXCHANGENAME", " TMCE.EXCH_COMPID='" + ddlCompany.SelectedItem.Value.Replace("'", "''") + "') AS A LEFT OUTER JOIN " + "  TBL_MASTER_EXCHANGE AS TME ON TME.EXH_CNTID=A.EXCH_EXCHID");
        ddlSegment.DataSource = dt;
        ddlSegment.DataTextField = "EXCHANGENAME";
        ddlSegment.DataValueField = "CashBank_ExchangeSegmentID";
        ddlSegment.DataBind();
    }

    /// <summary>
    /// Loads one stored profile by id for the given type code and copies its columns into the form
    /// by ordinal position, so the column order of each profile table must match these indices.
    /// Identity fields are disabled first so that only settings can change in edit mode. An unknown
    /// type or a missing row leaves the form at its defaults, but the fields stay disabled.
    /// </summary>
    public void ShowEditModeValue(string id, string type)
    {
        DataTable dt = new DataTable();
        ddlProfileType.Enabled = false;
        FromDate.Enabled = false;
        ddlProfileCode.Enabled = false;
        ddlCompany.Enabled = false;
        ddlSegment.Enabled = false;

        if (type == "1")
        {
            // Convert.ToInt32 throws FormatException for a non-numeric id. Column 1 holds the
            // profile code, 2 the segment's exchange internal id and 3 the start date; column 4 is
            // not read.
            dt = odbEngine.GetDataTable("Config_RiskProfile", "*", " RiskProfile_ID=" + Convert.ToInt32(id));
            if (dt.Rows.Count > 0)
            {
                ddlProfileType.SelectedValue = type;
                // Selecting a value that is missing from a list throws
                // ArgumentOutOfRangeException; the code list holds only codes of the type selected
                // in Page_Load.
                ddlProfileCode.SelectedValue = dt.Rows[0][1].ToString();
                // The company is found from the stored segment id; if no companyExchange row
                // matches, Rows[0] throws IndexOutOfRangeException.
                DataTable Exchange = odbEngine.GetDataTable("tbl_master_companyExchange", "exch_compId", " exch_internalId=" + dt.Rows[0][2].ToString());
                ddlCompany.SelectedValue = Exchange.Rows[0][0].ToString();
                // Rebinding after the company is selected puts the stored segment into ddlSegment
                // before it is selected on the next line.
                BindExchange();
                ddlSegment.SelectedValue = dt.Rows[0][2].ToString();
                FromDate.Value = Convert.ToDateTime(dt.Rows[0][3].ToString());
                txtPHairCut.Text = dt.Rows[0][5].ToString();
                txtPPurchase.Text = dt.Rows[0][6].ToString();
                txtDailyExpLimit.Text = dt.Rows[0][7].ToString();
                txtPeakLimit.Text = dt.Rows[0][8].ToString();
                txtDailyObgLimit.Text = dt.Rows[0][9].ToString();
                // Flag columns convert through their text, so a null (empty text) throws
                // FormatException in Convert.ToBoolean; the same holds for each flag read this way
                // below.
                bool chk = Convert.ToBoolean(dt.Rows[0][10].ToString());
                // Column 41 is read differently: empty text gives false, and otherwise it is true
                // only when the text is exactly "1".
                bool chkconsider = dt.Rows[0][41].ToString() != String.Empty ? dt.Rows[0][41].ToString() == "1" : false;

                if (chk)
                {
                    chkHoldbackStock.Checked = true;
                    // Key "JScr3" differs from Page_Load's "JScript2", so Checkchange is
                    // registered twice and runs again with the box already checked.
                    Page.ClientScript.RegisterStartupScript(GetType(), "JScr3", "<script language='javascript'>Checkchange()</script>");
                }
                else
                {
                    chkHoldbackStock.Checked = false;
                }

                if (chkconsider)
                {
                    chkHoldingPOAMrgin.Checked = true;
                }
                else
                {
                    chkHoldingPOAMrgin.Checked = false;
                }

                ddlHaircutRates.SelectedValue = dt.Rows[0][11].ToString();
                txtFlatHaircut.Text = dt.Rows[0][12].ToString();
                txtVarMarkup.Text = dt.Rows[0][13].ToString();
                txtHoldbackHaircut.Text = dt.Rows[0][14].ToString();
                txtUnapprovedHaircut.Text = dt.Rows[0][15].ToString();
                txtFDRHaircut.Text = dt.Rows[0][16].ToString();
                bool chk1 = Convert.ToBoolean(dt.Rows[0][17].ToString());
                if (chk1)
                {
                    chkForClearBalance.Checked = true;
                }
                else
                {
                    chkForClearBalance.Checked = false;
                }
                txtminCashDepost.Text = dt.Rows[0][18].ToString();
                txtMinCashComponent.Text = dt.Rows[0][19].ToString();
                txtMinBalanceUpload.Text = dt.Rows[0][20].ToString();
                txtMarginMarkup.Text = dt.Rows[0][21].ToString();
                txtMarginRate.Text = dt.Rows[0][22].ToString();
                txtMarginShortage.Text = dt.Rows[0][23].ToString();
                txtMarginShortagePenalty.Text = dt.Rows[0][24].ToString();
                txtLimitViolation.Text = dt.Rows[0][25].ToString();
                txtInterestMargnShortg.Text = dt.Rows[0][26].ToString();
                txtDefltMinUpload.Text = dt.Rows[0][27].ToString();
                txtTopUpuploadAmount.Text = dt.Rows[0][28].ToString();
                txtTopupUploadCriterion.Text = dt.Rows[0][29].ToString();
                txtMaxCollVal.Text = dt.Rows[0][30].ToString();
                txtMaxUploadVal.Text = dt.Rows[0][31].ToString();
                txtRunnDebitAmunt.Text = dt.Rows[0][32].ToString();
                txtRunningDay.Text = dt.Rows[0][33].ToString();
                txtUploadFormula.Text = dt.Rows[0][34].ToString();
                // The FO margin formula is read by column name rather than by position.
                txtApplmrgnFOSegment.Text = dt.Rows[0]["RiskProfile_FOMarginFormula"].ToString();
            }
        }
        else if (type == "2")
        {
            // Same identity layout as the risk table: code in column 1, segment in 2, start date
            // in 3.
            dt = odbEngine.GetDataTable("Config_DeliveryProfile", "*", " DeliveryProfile_ID=" + Convert.ToInt32(id));
            if (dt.Rows.Count > 0)
            {
                ddlProfileType.SelectedValue = type;
                ddlProfileCode.SelectedValue = dt.Rows[0][1].ToString();
                DataTable Exchange = odbEngine.GetDataTable("tbl_master_companyExchange", "exch_compId", " exch_internalId=" + dt.Rows[0][2].ToString());
                ddlCompany.SelectedValue = Exchange.Rows[0][0].ToString();
                BindExchange();
                ddlSegment.SelectedValue = dt.Rows[0][2].ToString();
                FromDate.Value = Convert.ToDateTime(dt.Rows[0][3].ToString());
                // Outgoing must be set before BindBenAccount so the designated list is filtered
                // for the stored choice. BindBenAccount already preselects the stored account
                // through Edit_ID, and column 6 is then assigned again directly.
                ddlOutgoing.SelectedValue = dt.Rows[0][5].ToString();
                BindBenAccount();
                ddlDesignatedAccount.SelectedValue = dt.Rows[0][6].ToString();
                bool Oursp = Convert.ToBoolean(dt.Rows[0][7].ToString());
                if (Oursp)
                {
                    chkHoldBackentire.Checked = true;
                }
                else
                {
                    chkHoldBackentire.Checked = false;
                }
                txtMarkUpDebitBalance.Text = dt.Rows[0][8].ToString();
                ddlAucDebitRule.SelectedValue = dt.Rows[0][15].ToString();
                txtMarkupAuctionDebit.Text = dt.Rows[0][16].ToString();
                txtShortDeliveryPenalty.Text = dt.Rows[0][17].ToString();
                // Column 22 holds the "1" or "0" text that btnSave_Click writes from
                // chkNoPartialHoldback.
                string noPartialHoldback = dt.Rows[0][22].ToString();
                if (noPartialHoldback == "1")
                {
                    chkNoPartialHoldback.Checked = true;
                }
                else
                {
                    chkNoPartialHoldback.Checked = false;
                }
                // Nullable decimal columns are copied only when present, so a null leaves the
                // editor at its existing value; column 35 below follows the same rule.
                if (dt.Rows[0][23] != DBNull.Value)
                {
                    AspxDeliveryHoldback.Value = Convert.ToDecimal(dt.Rows[0][23].ToString());
                }
                bool ExcludeAutoHold = Convert.ToBoolean(dt.Rows[0][24].ToString());
                if (ExcludeAutoHold)
                {
                    ChkExcludeAutoHldbk.Checked = true;
                }
                else
                {
                    ChkExcludeAutoHldbk.Checked = false;
                }
                bool ConsiderCashmargindep = Convert.ToBoolean(dt.Rows[0][25].ToString());
                if (ConsiderCashmargindep)
                {
                    ChkConsiderCashmarginDep.Checked = true;
                }
                else
                {
                    ChkConsiderCashmarginDep.Checked = false;
                }
                bool Deductuncl = Convert.ToBoolean(dt.Rows[0][26].ToString());
                if (Deductuncl)
                {
                    ChkDeductedUnclearReceipts.Checked = true;
                }
                else
                {
                    ChkDeductedUnclearReceipts.Checked = false;
                }
                bool DeductuncldepositMrgn = Convert.ToBoolean(dt.Rows[0][27].ToString());
                if (DeductuncldepositMrgn)
                {
                    ChkDeductedUnclearReceiptsmrgnDep.Checked = true;
                }
                else
                {
                    ChkDeductedUnclearReceiptsmrgnDep.Checked = false;
                }
                bool BenifitPendingPurchase = Convert.ToBoolean(dt.Rows[0][28].ToString());
                if (BenifitPendingPurchase)
                {
                    ChkBenifitPendingPurchase.Checked = true;
                }
                else
                {
                    ChkBenifitPendingPurchase.Checked = false;
                }
                bool AddBackPendingSales = Convert.ToBoolean(dt.Rows[0][29].ToString());
                if (AddBackPendingSales)
                {
                    ChkAddBackPendingSales.Checked = true;
                }
                else
                {
                    ChkAddBackPendingSales.Checked = false;
                }
                bool GiveBenefitMrgnStocks = Convert.ToBoolean(dt.Rows[0][30].ToString());
                if (GiveBenefitMrgnStocks)
                {
                    ChkGiveBenefitMrgnStocks.Checked = true;
                }
                else
                {
                    ChkGiveBenefitMrgnStocks.Checked = false;
                }
                bool CosiderAppMargn = Convert.ToBoolean(dt.Rows[0][31].ToString());
                if (CosiderAppMargn)
                {
                    ChkCosiderAppMargn.Checked = true;
                }
                else
                {
                    ChkCosiderAppMargn.Checked = false;
                }
                bool ConsiderFdrBalance = Convert.ToBoolean(dt.Rows[0][32].ToString());
                if (ConsiderFdrBalance)
                {
                    ChkConsiderFdrBalance.Checked = true;
                }
                else
                {
                    ChkConsiderFdrBalance.Checked = false;
                }
                bool PartialHoldback = Convert.ToBoolean(dt.Rows[0][33].ToString());
                if (PartialHoldback)
                {
                    ChkPartialHoldback.Checked = true;
                }
                else
                {
                    ChkPartialHoldback.Checked = false;
                }
                bool ConsolidateBalnAcrossSegments = Convert.ToBoolean(dt.Rows[0][34].ToString());
                if (ConsolidateBalnAcrossSegments)
                {
                    ChkConsolidateBalnAcrossSegments.Checked = true;
                }
                else
                {
                    ChkConsolidateBalnAcrossSegments.Checked = false;
                }
                if (dt.Rows[0][35] != DBNull.Value)
                {
                    AspxMarkUp.Value = Convert.ToDecimal(dt.Rows[0][35].ToString());
                }

                // A petty amount or rate that is present and whose text is not "0.00" checks
                // ChkPettyAmt, and either one is enough. For example, amount 0.00 with rate 1.50
                // checks the box and fills only the rate.
                if (dt.Rows[0][37] != System.DBNull.Value && dt.Rows[0][37].ToString() != "0.00")
                {
                    ChkPettyAmt.Checked = true;
                    txtPettyAmt.Value = Convert.ToDecimal(dt.Rows[0][37].ToString());
                }
                if (dt.Rows[0][38] != System.DBNull.Value && dt.Rows[0][38].ToString() != "0.00")
                {
                    ChkPettyAmt.Checked = true;
                    txtPettyRate.Value = Convert.ToDecimal(dt.Rows[0][38].ToString());
                }
                // Column 36 is assigned through Text rather than Value, so a null arrives as empty
                // text instead of being skipped.
                AspxDeliveryHoldbackMinAmnt.Text = dt.Rows[0][36].ToString();
            }
        }
        else if (type == "3")
        {
            // Fund layout: column 5 is third-party receipts, 6 the payout rule, 7 the payout mode,
            // and columns 8 to 12 hold the balances, interest and penalty.
            dt = odbEngine.GetDataTable("Config_FundProfile", "*", " FundProfile_ID=" + Convert.ToInt32(id));
            if (dt.Rows.Count > 0)
            {
                ddlProfileType.SelectedValue = type;
                ddlProfileCode.SelectedValue = dt.Rows[0][1].ToString();
                DataTable Exchange = odbEngine.GetDataTable("tbl_master_companyExchange", "exch_compId", " exch_internalId=" + dt.Rows[0][2].ToString());
                ddlCompany.SelectedValue = Exchange.Rows[0][0].ToString();
                BindExchange();
                ddlSegment.SelectedValue = dt.Rows[0][2].ToString();
                FromDate.Value = Convert.ToDateTime(dt.Rows[0][3].ToString());
                bool Oursp = Convert.ToBoolean(dt.Rows[0][5].ToString());
                if (Oursp)
                {
                    chkTrirdPartyReceipt.Checked = true;
                }
                else
                {
                    chkTrirdPartyReceipt.Checked = false;
                }
                ddlPayoutRule.SelectedValue = dt.Rows[0][6].ToString();
                ddlPayoutMode.SelectedValue = dt.Rows[0][7].ToString();
                txtMinCreditBalance.Text = dt.Rows[0][8].ToString();
                txtmaxDebitBalance.Text = dt.Rows[0][9].ToString();
                txtInterestCharge.Text = dt.Rows[0][10].ToString();
                txtDelayedPaymentInterest.Text = dt.Rows[0][11].ToString();
                txtChequeDishonourPenalty.Text = dt.Rows[0][12].ToString();
            }
        }
    }

    protected void btnDesigneted_Click(object sender, EventArgs e)
    {
        // Rebinds the designated accounts for the current outgoing choice; in edit mode
        // BindBenAccount preselects the stored account again if it is still listed.
        BindBenAccount();
    }
}
