/*
 * Drives the transaction charge management page end to end through WebForm. Each test fetches the
 * page, posts grid or export events back, and checks both the returned HTML and the rows in
 * Config_TranCharge. Charge seeds rows directly, and DateTo reads their end dates back. Tests that
 * change shared menu or segment rows restore them in finally blocks. Test parallelization is
 * disabled because every test uses one site and one database, so a change made by one test would
 * show up in another test's page.
 */
using NPOI.HSSF.UserModel;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class TransactionChargeTests
{
    const string Page = "management/TransactionCharge.aspx";

    /// <summary>
    /// Inserts a charge for company COM0000001, exchange segment 1 and product series 0, and
    /// returns the generated TranCharge_ID. A null to writes SQL null, which leaves the charge
    /// open-ended; for example, "2025-03-31" is written as '2025-03-31'.
    /// </summary>
    static int Charge(string group, string type, decimal rate, string from, string to) => Convert.ToInt32(WebForm.Scalar(
        $"insert into Config_TranCharge (TranCharge_CompanyID, TranCharge_ExchangeSegmentID, TranCharge_ChargeGroupID, TranCharge_ProductSeriesID, TranCharge_PrdType, TranCharge_Rate1, TranCharge_DateFrom, TranCharge_DateTo) values ('COM0000001', 1, '{group}', 0, '{type}', {rate}, '{from}', {(to == null ? "null" : $"'{to}'")}) returning TranCharge_ID"));

    /// <summary>
    /// Returns the end date as text, or "open" when it is null, so both cases compare as strings; a
    /// missing row gives null.
    /// </summary>
    static object DateTo(int id) => WebForm.Scalar($"select coalesce(TranCharge_DateTo::text, 'open') from Config_TranCharge where TranCharge_ID = {id}");

    [Fact]
    public async Task ListsTheChargesOfTheUsersSegmentOnlyWhenTheMenuLinksThePage()
    {
        string html = await new WebForm().Get(Page);
        Assert.Contains("<td>Demo Securities Ltd</td><td>NSE_CM</td><td>Brokerage</td><td>ALL</td><td>ALL</td><td></td><td>ALL</td><td>0.0250</td><td>01 Apr 2026</td><td></td>", html);
        Assert.Contains("<td>Securities Transaction Tax</td><td>Nifty Futures [ NIFTY ] </td>", html);
        // Charges of another exchange segment must not be listed.
        Assert.DoesNotContain("BSE_CM", html);

        // Linking the page's menu entry to segment 2 makes the page answer 403 for this user; the
        // finally block puts segment 1 back so later tests can reach the page.
        WebForm.Scalar("update tbl_trans_menu set mnu_segmentid = 2 where mnu_menuLink like '%TransactionCharge%'");
        try
        {
            var page = new WebForm();
            await page.Get(Page);
            Assert.Equal(403, (int)page.Response.StatusCode);
        }
        finally { WebForm.Scalar("update tbl_trans_menu set mnu_segmentid = 1 where mnu_menuLink like '%TransactionCharge%'"); }
    }

    [Fact]
    public async Task DeleteRemovesTheCurrentChargeAndReopensThePreviousRate()
    {
        // Two rates with the same group and type: a closed 2024–25 rate and an open rate from
        // 2025-04-01.
        int old = Charge("BRKG", "OPT", 0.05m, "2024-04-01", "2025-03-31");
        int current = Charge("BRKG", "OPT", 0.04m, "2025-04-01", null);
        var page = new WebForm();
        string html = await page.Get(Page);
        // Only the open, current rate offers a Delete link.
        Assert.Contains($"Delete|{current}", html);
        Assert.DoesNotContain($"Delete|{old}", html);

        // Posts the grid as event target with "Delete|id" as the argument, the way the grid's link
        // posts it.
        html = await page.Post("TransactionGrid", $"Delete|{current}");
        Assert.Null(WebForm.Scalar($"select 1 from Config_TranCharge where TranCharge_ID = {current}"));
        // Deleting the current rate clears the end date of the earlier rate, so it reads "open"
        // and becomes deletable in turn.
        Assert.Equal("open", DateTo(old));
        Assert.DoesNotContain("0.0400", html);
        Assert.Contains($"Delete|{old}", html);
    }

    [Fact]
    public async Task DeleteWithNoEarlierRateOfTheSameKeysReopensNothing()
    {
        // This charge differs from the CUR charge only in product type, so deleting the CUR charge
        // must leave this row's 2025-03-31 end date untouched.
        int otherType = Charge("BRKG", "IDX", 0.07m, "2024-04-01", "2025-03-31");
        int only = Charge("BRKG", "CUR", 0.06m, "2025-04-01", null);
        var page = new WebForm();
        await page.Get(Page);
        await page.Post("TransactionGrid", $"Delete|{only}");
        Assert.Null(WebForm.Scalar($"select 1 from Config_TranCharge where TranCharge_ID = {only}"));
        Assert.Equal("2025-03-31", DateTo(otherType));
    }

    [Fact]
    public async Task WithNoExchangeSegmentOfTheUsersSegmentTheListIsEmptyAndDeleteStillWorks()
    {
        int only = Charge("BRKG", "COM", 0.08m, "2025-04-01", null);
        // After the segment rename, the listing finds no charges (no Delete links), yet posting a
        // known ID still deletes the row.
        WebForm.Scalar("update tbl_master_segment set seg_name = 'MCX-CM' where seg_id = 1");
        try
        {
            var page = new WebForm();
            string html = await page.Get(Page);
            Assert.Equal(200, (int)page.Response.StatusCode);
            Assert.DoesNotContain("Delete|", html);
            await page.Post("TransactionGrid", $"Delete|{only}");
            Assert.Equal(200, (int)page.Response.StatusCode);
            Assert.Null(WebForm.Scalar($"select 1 from Config_TranCharge where TranCharge_ID = {only}"));
        }
        finally { WebForm.Scalar("update tbl_master_segment set seg_name = 'NSE-CM' where seg_id = 1"); }
    }

    [Fact]
    public async Task EachExportChoiceDownloadsTheListedRows()
    {
        var page = new WebForm();
        // Export choices 1 to 4 must come back as PDF, Excel, RTF and CSV media types.
        foreach (var (value, type) in new[] { ("1", "application/pdf"), ("2", "application/vnd.ms-excel"), ("3", "application/rtf"), ("4", "text/csv") })
        {
            await page.Get(Page);
            // Posts cmbExport as the event target, with the chosen value in its field.
            await page.Post("cmbExport", "", ("cmbExport", value));
            Assert.Equal(type, page.Response.Content.Headers.ContentType.MediaType);
            // PDF text is taken from page 1 with PdfPig; the other formats are decoded from raw
            // bytes as Latin-1.
            string text = value == "1" ? UglyToad.PdfPig.PdfDocument.Open(page.Body).GetPage(1).Text : System.Text.Encoding.Latin1.GetString(page.Body);
            if (value == "2")
            {
                // The Excel file is checked cell by cell: row 0 holds the headers, with Charge
                // Group in column 2, and row 3 is the securities transaction tax row.
                var sheet = new HSSFWorkbook(new MemoryStream(page.Body)).GetSheetAt(0);
                Assert.Equal("Charge Group", sheet.GetRow(0).GetCell(2).StringCellValue);
                Assert.Equal("Securities Transaction Tax", sheet.GetRow(3).GetCell(2).StringCellValue);
            }
            else Assert.Contains("Securities Transaction Tax", text);
        }
    }

    [Fact]
    public async Task SearchFiltersTheListAndRefreshClearsTheSort()
    {
        var page = new WebForm();
        string html = await page.Get(Page);
        // The grid's filter row only appears after Search is posted.
        Assert.DoesNotContain("TransactionGrid$Filter$r", html);
        html = await page.Post("", "", ("btnSearchFilter", "Search"));
        Assert.Contains("TransactionGrid$Filter$r", html);
        // An empty "Filter|" argument applies the values in the filter row; "transaction" in field
        // r leaves out the Brokerage row.
        html = await page.Post("TransactionGrid", "Filter|", ("TransactionGrid$Filter$r", "transaction"));
        Assert.Contains("Securities Transaction Tax", html);
        Assert.DoesNotContain("<td>Brokerage</td>", html);
        // With r cleared, filtering produtname by "[ NIFTY ]" keeps only the Nifty Futures row.
        html = await page.Post("TransactionGrid", "Filter|", ("TransactionGrid$Filter$r", ""), ("TransactionGrid$Filter$produtname", "[ NIFTY ]"));
        Assert.Contains("<td>Nifty Futures [ NIFTY ] </td>", html);
        Assert.DoesNotContain("<td>Brokerage</td>", html);

        // Sorting by rate, with the product filter cleared, puts 0.0250 before 0.0300.
        html = await page.Post("TransactionGrid", "Sort|TranCharge_Rate1", ("TransactionGrid$Filter$produtname", ""));
        Assert.True(html.IndexOf("0.0250") < html.IndexOf("0.0300"));
        // The Refresh callback drops the sort, and the default order lists 0.0300 first.
        html = await page.Post("TransactionGrid", "Callback|Refresh");
        Assert.True(html.IndexOf("0.0300") < html.IndexOf("0.0250"));
    }
}
