/*
 * Exercises the quarterly transfer page for funds (F), stocks (S) and the year-end journal (I).
 * Each test opens a fresh page and posts Show for a type, a settlement date and a bank account,
 * then checks the preview, posts Generate on that same page, or exports it. What Generate writes
 * is checked directly in the database through WebForm.Scalar: vouchers, ledger balances,
 * deliveries, holdings and the transfer log. A second Show for the same date then reports it as
 * already generated.
 */
using NPOI.HSSF.UserModel;
using Xunit;

public class GenerateQtrTransfersTests
{
    const string Page = "management/GenerateQtrTransfers.aspx";

    /// <summary>
    /// Returns the page together with the Show reply, so a test can post Generate or export against
    /// the same state; every call uses BANK001.
    /// </summary>
    static async Task<(WebForm, string)> Show(string type, string date)
    {
        var page = new WebForm();
        await page.Get(Page);
        return (page, await page.Post("", "", ("btnshow", "Show"), ("DdlType", type), ("dtSettlementDate", date), ("DdlBankAc", "BANK001")));
    }

    /// <summary>
    /// Rewrites each cell that holds only text as [text], so a row reads [a][b][c] and can be
    /// matched as one string; cells with nested tags are left as they are.
    /// </summary>
    static string Cells(string html) => System.Text.RegularExpressions.Regex.Replace(html, "<td[^>]*>([^<]*)</td>", "[$1]");

    [Fact]
    public async Task TheBankListHoldsTheClientBankAccountsOfTheSegmentOrOfAll()
    {
        string html = await new WebForm().Get(Page);
        // Options read name [account number] -id, and BANK003 and BANK004 must not be offered.
        Assert.Contains("<option value=\"BANK001\">HDFC Bank Client A/c [50200012345] -BANK001</option>", html);
        Assert.Contains("value=\"BANK002\"", html);
        Assert.DoesNotContain("BANK003", html);
        Assert.DoesNotContain("BANK004", html);
    }

    [Fact]
    public async Task ShowFundsPreviewsTheCreditBalancesOnly()
    {
        var (_, html) = await Show("F", "2026-11-30");
        Assert.Contains("<b>HDFC Bank Client A/c [50200012345]</b>", html);
        // 100000.00 is the bank's current balance and 25000.00 is the total to be released, which
        // is the 20000 plus 5000 of the two rows below.
        Assert.Contains("Rs. <b>100000.00</b>", html);
        Assert.Contains("Rs. <b>25000.00</b>", html);
        html = Cells(html);
        Assert.Contains("[ANIL KUMAR][Kolkata][SBI - 1100223344][20000.00]", html);
        Assert.Contains("[BEENA SHAH][Mumbai][HDFC - 50100099887][5000.00]", html);
        // Only credit balances are listed, so CHARU MEHTA is left out.
        Assert.DoesNotContain("CHARU MEHTA", html);
        Assert.Contains("FnGenerate(2);", html);
        // Only the 120 characters starting at btnGenerate1 are searched, so a disabled attribute
        // elsewhere on the page does not count.
        Assert.DoesNotContain("disabled", html[html.IndexOf("btnGenerate1")..][..120]);

        (_, html) = await Show("F", "2026-09-30");
        // A September date gives FnGenerate(1) where the November date gave FnGenerate(2).
        Assert.Contains("FnGenerate(1);", html);
    }

    [Fact]
    public async Task GenerateFundsPaysOutEachClientOnce()
    {
        var (page, _) = await Show("F", "2026-12-31");
        string html = await page.Post("", "", ("btnGenerate1", "Generate"));
        Assert.Contains("FnGenerate(4);", html);
        // One voucher per client for its whole credit balance, ordered by client id.
        Assert.Equal("CL001 20000.00,CL002 5000.00", WebForm.Scalar("select string_agg(CashBank_ClientID || ' ' || CashBank_Amount, ',' order by 1) from Trans_CashBankVouchers where CashBank_Date = '2026-12-31' and CashBank_BankAccount = 'BANK001'"));
        // The payouts bring both clients' balances up to that date back to zero.
        Assert.Equal(0m, WebForm.Scalar("select sum(Ledger_Credit - Ledger_Debit) from Trans_AccountsLedger where Ledger_SubAccount in ('CL001', 'CL002') and Ledger_Date <= '2026-12-31'"));
        // 75000 equals the 100000 balance in the November preview less the 20000 and 5000 paid
        // out.
        Assert.Equal(75000m, WebForm.Scalar("select sum(Ledger_Debit - Ledger_Credit) from Trans_AccountsLedger where Ledger_MainAccount = 'BANK001'"));
        Assert.Equal(2L, WebForm.Scalar("select count(*) from Trans_QtrTransfers where QtrTransfers_Date = '2026-12-31' and QtrTransfers_Type = 'F'"));

        (_, html) = await Show("F", "2026-12-31");
        // Shown again, both buttons are disabled under the page's Already Geneated label, while
        // the same rows stay listed below.
        Assert.Contains("name=\"btnGenerate1\" value=\"Already Geneated\" disabled=\"disabled\"", html);
        Assert.Contains("name=\"btnGenerate2\" value=\"Already Geneated\" disabled=\"disabled\"", html);
        Assert.Contains("[ANIL KUMAR][Kolkata][SBI - 1100223344][20000.00]", Cells(html));
    }

    [Fact]
    public async Task ShowAndGenerateStocksMovesThemToTheClientsOwnAccount()
    {
        var (page, html) = await Show("S", "2026-12-20");
        html = Cells(html);
        // Each row gives scrip, ISIN, quantity, the DP account the shares sit in, and the client's
        // own account id.
        Assert.Contains("[ANIL KUMAR][Kolkata][RELIANCE][INE002A01018][50][Client Margin A/c][IN30012310001234]", html);
        Assert.Contains("[BEENA SHAH][Mumbai][TCS][INE467B01029][10][Client Holdback A/c][IN30012310005678]", html);
        Assert.DoesNotContain("INFOSYS", html);

        await page.Post("", "", ("btnGenerate2", "Generate"));
        // From account 1 is the margin account and 2 is the holdback account, matching the rows
        // shown above; each delivery goes to the client's own account.
        Assert.Equal("CL001 INE002A01018 50 1 IN30012310001234,CL002 INE467B01029 10 2 IN30012310005678", WebForm.Scalar(
            "select string_agg(concat_ws(' ', Delivery_ClientID, Delivery_ISIN, Delivery_Qty, Delivery_FromAccount, Delivery_ToAccount), ',' order by 1) from Trans_Deliveries where Delivery_Date = '2026-12-20'"));
        Assert.Equal(5L, WebForm.Scalar("select sum(Holding_Qty) from Trans_DPHoldings"));
        Assert.Equal(2L, WebForm.Scalar("select count(*) from Trans_QtrTransfers where QtrTransfers_Date = '2026-12-20' and QtrTransfers_Type = 'S'"));
    }

    [Fact]
    public async Task YearEndJournalMovesBalancesIntoTheLowestSegment()
    {
        var (_, html) = await Show("I", "2026-12-10");
        Assert.Contains("FnGenerate(4);", html);
        // Grouped by segment for CL001, segment 1 holds 20000.00 and segment 2 is left at zero.
        Assert.Equal("1 20000.00,2 0.00", WebForm.Scalar("select string_agg(Ledger_SegmentID || ' ' || bal, ',' order by 1) from (select Ledger_SegmentID, sum(Ledger_Credit - Ledger_Debit) as bal from Trans_AccountsLedger where Ledger_SubAccount = 'CL001' and Ledger_Date <= '2026-12-10' group by 1) b"));
    }

    [Fact]
    public async Task ExportSendsThePreviewAsAReport()
    {
        var (page, _) = await Show("F", "2026-11-30");
        await page.Post("cmbExport", "", ("cmbExport", "E"));
        // The export reply body is read as an .xls workbook; Text returns null for a missing row
        // or cell instead of throwing.
        var sheet = new HSSFWorkbook(new MemoryStream(page.Body)).GetSheetAt(0);
        string Text(int r, int c) => sheet.GetRow(r)?.GetCell(c)?.ToString();
        Assert.Equal("Demo Securities Ltd", Text(0, 0));
        Assert.Equal("For :2026-11-30; Type : Funds", Text(1, 0));
        // The bank line runs its labels and values together without separating spaces.
        Assert.Equal("Funds Will Be Released From :HDFC Bank Client A/c [50200012345] Current Balance  :100000.00Total Release : 25000.00", Text(2, 0));
        Assert.Equal("Client Name", Text(4, 0));
        Assert.Equal("ANIL KUMAR", Text(5, 0));
        Assert.Equal("Client Total", Text(7, 0));
        // 25000 is the release total of 20000 plus 5000, with the client rows starting at row 5.
        Assert.Equal("25000", Text(7, 3));
        Assert.Equal("* * *  End Of Report * * *   ", Text(10, 0));
    }
}
