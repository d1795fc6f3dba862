/*
 * Exercises the popup for risk, delivery and fund profiles, types 1, 2 and 3, whose type is chosen
 * through an UpdatePanel postback and sent again as hd1 when saving. Each test saves a profile and
 * takes the highest id in that type's table as the new row. It then reads the row's columns back
 * joined by bars, so a whole row is compared as one string. Editing opens the page with id and
 * type in the query, and the next save changes that same row instead of adding one.
 */
using Xunit;

public class RiskProfileTests
{
    const string Page = "management/RiskProfileParameterPopUp.aspx";

    /// <summary>
    /// Joins the chosen columns of the row matching id with bars. PostgreSQL prints booleans as t
    /// or f, timestamps as 2026-04-01 00:00:00 and numerics at their column's scale. concat_ws
    /// skips nulls, so a null column drops out rather than leaving an empty slot.
    /// </summary>
    static string Row(string table, string id, string columns) => (string)WebForm.Scalar($"select concat_ws('|', {columns}) from {table} where {id}");

    /// <summary>
    /// Highest id in the table, or 0 when the table is empty; comparing it before and after a save
    /// shows whether a row was added.
    /// </summary>
    static int MaxId(string table, string id) => Convert.ToInt32(WebForm.Scalar($"select coalesce(max({id}), 0) from {table}"));

    /// <summary>
    /// Posts a partial update for UpdatePanel1 raised by ddlProfileType and returns the delta,
    /// which carries the code list for the chosen type.
    /// </summary>
    static Task<string> ChooseType(WebForm page, string type) => page.AsyncPost("UpdatePanel1|ddlProfileType", "ddlProfileType", ("ddlProfileType", type));

    /// <summary>
    /// Clicks btnDesigneted inside UpdatePanel2 with the chosen outgoing mode and returns the delta
    /// holding that mode's designated account list.
    /// </summary>
    static Task<string> ChooseOutgoing(WebForm page, string outgoing) => page.AsyncPost("UpdatePanel2|btnDesigneted", "", ("ddlOutgoing", outgoing), ("btnDesigneted", "Designated accounts"));

    [Fact]
    public async Task AddsARiskProfileWithTheEnteredValues()
    {
        var page = new WebForm();
        await page.Get(Page);
        // Type 3 offers fund codes such as FND01 and no risk codes.
        string delta = await ChooseType(page, "3");
        Assert.Contains("FND01", delta);
        Assert.DoesNotContain("RSK01", delta);
        delta = await ChooseType(page, "1");
        // Type 1 registers VisibleProperty() as a startup script in the delta.
        Assert.Contains("|scriptStartupBlock|ScriptContentNoTags|VisibleProperty()|", delta);
        // Company COM0000002 offers NSE-FO and not BSE-CM; the test then switches back to
        // COM0000001 before saving.
        delta = await page.AsyncPost("UpdatePanel1|ddlCompany", "ddlCompany", ("ddlCompany", "COM0000002"));
        Assert.Contains("NSE-FO", delta);
        Assert.DoesNotContain("BSE-CM", delta);
        await page.AsyncPost("UpdatePanel1|ddlCompany", "ddlCompany", ("ddlCompany", "COM0000001"));

        int before = MaxId("Config_RiskProfile", "RiskProfile_ID");
        var values = new List<(string, string)> { ("hd1", "1"), ("btnSave", "Save"), ("ddlProfileCode", "RSK02"), ("ddlSegment", "2"), ("FromDate", "2026-04-01"),
            ("chkHoldbackStock", "on"), ("chkHoldingPOAMrgin", "on"), ("ddlHaircutRates", "3"), ("txtUploadFormula", "LEDGER+COLLATERAL"), ("txtApplmrgnFOSegment", "SPAN+EXPOSURE") };
        string[] decimals = ["txtPHairCut", "txtPPurchase", "txtDailyExpLimit", "txtPeakLimit", "txtDailyObgLimit", "txtFlatHaircut", "txtVarMarkup", "txtHoldbackHaircut", "txtUnapprovedHaircut", "txtFDRHaircut",
            "txtminCashDepost", "txtMinCashComponent", "txtMinBalanceUpload", "txtMarginMarkup", "txtMarginRate", "txtMarginShortage", "txtMarginShortagePenalty", "txtLimitViolation", "txtInterestMargnShortg",
            "txtDefltMinUpload", "txtTopUpuploadAmount", "txtTopupUploadCriterion", "txtMaxCollVal", "txtMaxUploadVal", "txtRunnDebitAmunt", "txtRunningDay"];
        // Each of the 26 decimal boxes gets its position plus a half: 1.5 for txtPHairCut up to
        // 26.5 for txtRunningDay, so two values landing in swapped columns would show in the row.
        for (int i = 0; i < decimals.Length; i++) values.Add((decimals[i], (i + 1) + ".5"));
        string html = await page.Post("", "", values.ToArray());
        // A successful save answers with a script that closes the parent's edit window.
        Assert.Contains("parent.editwin.close();", html);
        Assert.Equal(before + 1, MaxId("Config_RiskProfile", "RiskProfile_ID"));
        // The expected row holds the first five decimals, t for the holdback-stock box, haircut
        // rates 3, the next five decimals, and f for the clear balance box, which was not posted.
        // Then come the last sixteen decimals, both formulas, and 1 twice, for the creating user
        // and the POA margin box. Values read back at two decimals, so 1.5 becomes 1.50.
        Assert.Equal("RSK02|2|2026-04-01 00:00:00|" + string.Join("|", Enumerable.Range(1, 5).Select(i => i + ".50")) + "|t|3|" + string.Join("|", Enumerable.Range(6, 5).Select(i => i + ".50"))
            + "|f|" + string.Join("|", Enumerable.Range(11, 16).Select(i => i + ".50")) + "|LEDGER+COLLATERAL|SPAN+EXPOSURE|1|1",
            Row("Config_RiskProfile c", $"RiskProfile_ID = {before + 1}", "RiskProfile_Code, RiskProfile_SegmentID, RiskProfile_DateFrom, RiskProfile_PendingSalesHaircut, RiskProfile_PendingPurchasesMarkup, RiskProfile_DayEndExposureLimit, RiskProfile_PeakExposureLimit, RiskProfile_ObligationLimit, RiskProfile_ConsiderHoldbackStocks, RiskProfile_ApplicableHaircutRates, RiskProfile_FlatHaircut, RiskProfile_VARMarkup, RiskProfile_HoldbackHaircut, RiskProfile_UnApprovedHaircut, RiskProfile_FDRHaircut, RiskProfile_ConsiderClearBalance, RiskProfile_MinimumCashDeposit, RiskProfile_MinimumCashComponent, RiskProfile_MinimumRequiredBalanceForUpload, RiskProfile_ExchangeMarginMarkup, RiskProfile_ExposureMarginRate, RiskProfile_PermissibleMarginShortage, RiskProfile_MarginShortagePenalty, RiskProfile_LimitViolationPenalty, RiskProfile_InterestOnMarginShortage, RiskProfile_DefaultMinimumUpload, RiskProfile_TopUpUploadAmount, RiskProfile_TopUpUploadCriterion, RiskProfile_MaxCollateralValue, RiskProfile_MaxUploadValue, RiskProfile_RunningDebitBalanceAmount, RiskProfile_RunningDebitBalanceFor, RiskProfile_UploadFormula, RiskProfile_FOMarginFormula, RiskProfile_CreateUser, RiskProfile_ConsiderHoldingPOAMargin"));
    }

    /// <summary>
    /// Builds a full delivery profile save for the given outgoing mode and designated account; the
    /// AspxDeliveryHoldback value of 500 is read back in the DebitGrace column.
    /// </summary>
    static (string, string)[] Delivery(string outgoing, string account) =>
        [("hd1", "2"), ("btnSave", "Save"), ("ddlProfileType", "2"), ("ddlProfileCode", "DLV01"), ("ddlSegment", "1"), ("FromDate", "2026-05-01"), ("ddlOutgoing", outgoing), ("ddlDesignatedAccount", account),
         ("chkHoldBackentire", "on"), ("txtMarkUpDebitBalance", "2.5"), ("ddlAucDebitRule", "2"), ("txtMarkupAuctionDebit", "20"), ("txtShortDeliveryPenalty", "1.25"), ("chkNoPartialHoldback", "on"),
         ("AspxDeliveryHoldback", "500"), ("ChkConsiderFdrBalance", "on"), ("AspxMarkUp", "3"), ("AspxDeliveryHoldbackMinAmnt", "1000"), ("ChkPettyAmt", "on"), ("txtPettyAmt", "50"), ("txtPettyRate", "0.5")];

    [Fact]
    public async Task AddsADeliveryProfileWithTheMarginAccountAsDesignated()
    {
        var page = new WebForm();
        await page.Get(Page);
        Assert.Contains("DLV01", await ChooseType(page, "2"));
        // Outgoing mode 3 offers only the margin account.
        string delta = await ChooseOutgoing(page, "3");
        Assert.Contains("Client Margin A/c", delta);
        Assert.DoesNotContain("Client Holdback A/c", delta);

        await page.Post("", "", Delivery("3", "1"));
        // Flags read back by column: HoldbackEntire and ConsiderFdrBalance as t, NoPartialHoldback
        // as 1, and PartialHoldback and ConsolidateBalnAcrossSegments as f.
        Assert.Equal("DLV01|1|2026-05-01 00:00:00|3|1|t|2.50|2|20.00|1.25|1|500.00|f|t|f|3.00|1000.00|50.00|0.50|1", Row("Config_DeliveryProfile", $"DeliveryProfile_ID = {MaxId("Config_DeliveryProfile", "DeliveryProfile_ID")}",
            "DeliveryProfile_Code, DeliveryProfile_SegmentID, DeliveryProfile_DateFrom, DeliveryProfile_OutgoingDeliveries, DeliveryProfile_DesignatedBenAccount, DeliveryProfile_HoldbackEntireDeliveries, DeliveryProfile_MarkupOnDebitBalance, DeliveryProfile_AuctionDebitRule, DeliveryProfile_MarkupForAuctionDebit, DeliveryProfile_ShortDeliveryPenalty, DeliveryProfile_NoPartialHoldback, DeliveryProfile_DebitGrace, DeliveryProfile_PartialHoldback, DeliveryProfile_ConsiderFdrBalance, DeliveryProfile_ConsolidateBalnAcrossSegments, DeliveryProfile_AspxMarkUp, DeliveryProfile_HoldBackMinAmount, DeliveryProfile_HldPettyAmount, DeliveryProfile_HldPettyRate, DeliveryProfile_CreateUser"));
    }

    [Fact]
    public async Task OnlyMarginAndHoldbackDeliveriesKeepADesignatedAccount()
    {
        var page = new WebForm();
        await page.Get(Page);
        await ChooseType(page, "2");
        // Mode 4 offers only the holdback account, the reverse of mode 3.
        string delta = await ChooseOutgoing(page, "4");
        Assert.Contains("Client Holdback A/c", delta);
        Assert.DoesNotContain("Client Margin A/c", delta);
        await page.Post("", "", Delivery("4", "2"));
        int id = MaxId("Config_DeliveryProfile", "DeliveryProfile_ID");
        Assert.Equal("4|2", Row("Config_DeliveryProfile", $"DeliveryProfile_ID = {id}", "DeliveryProfile_OutgoingDeliveries, DeliveryProfile_DesignatedBenAccount"));

        // Editing it to margin deliveries: the stored holdback account is not in the new list, which shows with none chosen.
        await page.Get($"{Page}?id={id},2");
        delta = await ChooseOutgoing(page, "3");
        Assert.Matches("<select name=\"ddlDesignatedAccount\" id=\"ddlDesignatedAccount\">\\s*<option value=\"1\">Client Margin A/c</option>\\s*</select>", delta);
        // Only hd1, btnSave and ddlOutgoing are posted, yet the account reads back as 1, the only
        // option in the new list.
        await page.Post("", "", ("hd1", "2"), ("btnSave", "Save"), ("ddlOutgoing", "3"));
        Assert.Equal("3|1", Row("Config_DeliveryProfile", $"DeliveryProfile_ID = {id}", "DeliveryProfile_OutgoingDeliveries, DeliveryProfile_DesignatedBenAccount"));

        await page.Get(Page);
        await ChooseType(page, "2");
        await ChooseOutgoing(page, "5");
        // For mode 5 the posted account 3 is not kept, and the column reads 0.
        await page.Post("", "", Delivery("5", "3"));
        Assert.Equal("5|0", Row("Config_DeliveryProfile", $"DeliveryProfile_ID = {MaxId("Config_DeliveryProfile", "DeliveryProfile_ID")}", "DeliveryProfile_OutgoingDeliveries, DeliveryProfile_DesignatedBenAccount"));
    }

    /// <summary>
    /// Builds a fund profile save with the given minimum credit balance; the other values are fixed
    /// so the whole row can be compared.
    /// </summary>
    static (string, string)[] Fund(string minimum) =>
        [("hd1", "3"), ("btnSave", "Save"), ("ddlProfileCode", "FND01"), ("ddlSegment", "1"), ("FromDate", "2026-06-01"), ("chkTrirdPartyReceipt", "on"), ("ddlPayoutRule", "2"), ("ddlPayoutMode", "2"),
         ("txtMinCreditBalance", minimum), ("txtmaxDebitBalance", "25000"), ("txtInterestCharge", "7"), ("txtDelayedPaymentInterest", "18"), ("txtChequeDishonourPenalty", "350")];

    [Fact]
    public async Task AddsAFundProfile()
    {
        var page = new WebForm();
        await page.Get(Page);
        await ChooseType(page, "3");
        await page.Post("", "", Fund("1000"));
        // InterestChargeableAfter reads 7 with no decimals, while the money and rate columns read
        // with two.
        Assert.Equal("FND01|1|2026-06-01 00:00:00|t|2|2|1000.00|25000.00|7|18.00|350.00", Row("Config_FundProfile", $"FundProfile_ID = {MaxId("Config_FundProfile", "FundProfile_ID")}",
            "FundProfile_Code, FundProfile_SegmentID, FundProfile_DateFrom, FundProfile_AllowThirdPartyReceipts, FundProfile_PayoutRule, FundProfile_PayoutMode, FundProfile_MinimumCreditBalance, FundProfile_MaximumDebitBalance, FundProfile_InterestChargeableAfter, FundProfile_RateOfInterest, FundProfile_ChequeDishonourPenalty"));
    }

    /// <summary>
    /// Runs once per profile type with one box and its column: save, reopen by id, change the box
    /// to 77 and save again.
    /// </summary>
    [Theory]
    [InlineData("3", "Config_FundProfile", "FundProfile", "txtMinCreditBalance", "MinimumCreditBalance")]
    [InlineData("2", "Config_DeliveryProfile", "DeliveryProfile", "txtMarkUpDebitBalance", "MarkupOnDebitBalance")]
    [InlineData("1", "Config_RiskProfile", "RiskProfile", "txtPHairCut", "PendingSalesHaircut")]
    public async Task EditOpensTheStoredValuesAndUpdatesThatRow(string type, string table, string prefix, string box, string column)
    {
        var page = new WebForm();
        await page.Get(Page);
        await ChooseType(page, type);
        // The risk case posts only a code, a segment and the one box set to 12.
        await page.Post("", "", type == "3" ? Fund("1000") : type == "2" ? Delivery("3", "1") : [("hd1", "1"), ("btnSave", "Save"), ("ddlProfileCode", "RSK01"), ("ddlSegment", "1"), (box, "12")]);
        int id = MaxId(table, prefix + "_ID");
        // Captures the column as stored after the first save, which is also the text expected in
        // the reopened box.
        string stored = Row(table, $"{prefix}_ID = {id}", $"{prefix}_{column}");

        string html = await page.Get($"{Page}?id={id},{type}");
        // The type list is rendered disabled with the saved type selected, and FromDate below is
        // disabled too, so an edit keeps the row's type and start date.
        Assert.Matches($"<select name=\"ddlProfileType\"[^>]*class=\"aspNetDisabled\">(\\s*<option [^>]*>\\w+</option>)*\\s*<option selected=\"selected\" value=\"{type}\">", html);
        Assert.Contains($"value=\"{stored}\" name=\"{box}\"", html);
        Assert.Contains("name=\"FromDate\" disabled=\"disabled\"", html);

        await page.Post("", "", ("hd1", type), ("btnSave", "Save"), (box, "77"));
        // An unchanged highest id shows the edit updated the row rather than adding one.
        Assert.Equal(id, MaxId(table, prefix + "_ID"));
        Assert.Equal("77.00", Row(table, $"{prefix}_ID = {id}", $"{prefix}_{column}"));
        // For delivery, the designated account saved as 1 is still 1 after the edit; for the other
        // types, the value captured before the edit must equal the 1000 or 12 first posted, in its
        // stored form.
        Assert.Equal(type == "2" ? "1" : type == "3" ? "1000.00" : "12.00", type == "2" ? Row(table, $"{prefix}_ID = {id}", $"{prefix}_DesignatedBenAccount") : stored);
    }
}
