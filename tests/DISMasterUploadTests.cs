/*
 * Drives the DIS master upload page through one stateful WebForm per test: the page is fetched
 * once, and then each post or callback goes to that same page. The Generate checks read the slip
 * numbers back out of the returned grid. The export check picks out the single new file in the
 * export folder. The client checks go from the picker callback to the ajax list handler and then
 * into the Generate filter.
 */
using Xunit;

public class DISMasterUploadTests
{
    const string Page = "management/DISMasterUpload.aspx";

    /// <summary>
    /// Takes each four-digit number in a cell that is directly followed by a date cell such as 05
    /// Jan 2026, and joins them with commas. A grid holding slips 5001 and 5002 reads "5001,5002",
    /// and a grid with none reads an empty string.
    /// </summary>
    static string Slips(string html) => string.Join(",", System.Text.RegularExpressions.Regex.Matches(html, "<td>(\\d{4})</td><td>\\d\\d \\w{3} \\d{4}</td>").Select(m => m.Groups[1].Value));

    [Fact]
    public async Task GenerateListsTheSlipsIssuedInTheRangeAsNarrowed()
    {
        var page = new WebForm();
        string html = await page.Get(Page);
        string today = DateTime.Today.ToString("yyyy-MM-dd");
        // Both issue dates open preset to today, written in yyyy-MM-dd form.
        Assert.Contains($"value=\"{today}\" name=\"dtIssueFrom\"", html);
        Assert.Contains($"value=\"{today}\" name=\"dtIssueTo\"", html);

        // With today's dates and no filter, Generate lists slips 5001 to 5004, and the posts below
        // narrow from there.
        Assert.Equal("5001,5002,5003,5004", Slips(await page.Post("", "", ("btnGenerate", "Generate"))));
        // After that post, page.Html holds the row for slip 5002, showing ANIL KUMAR and client
        // 10001234; because slips were listed, the HideExport script must be absent.
        Assert.Contains("<td>ANIL KUMAR</td><td>10001234</td><td>2</td><td>5002</td>", html = page.Html);
        Assert.DoesNotContain("<script>HideExport();</script>", html);
        // Slip type 1 drops 5002 from the list.
        Assert.Equal("5001,5003,5004", Slips(await page.Post("", "", ("btnGenerate", "Generate"), ("ComboSlipType", "1"))));
        // With rbSlip S and only TxtSlipFrom filled in, one slip is matched rather than a range.
        Assert.Equal("5003", Slips(await page.Post("", "", ("btnGenerate", "Generate"), ("ComboSlipType", "0"), ("rbSlip", "S"), ("TxtSlipFrom", "5003"))));
        // With rbSliptype R, the From and To boxes form a range, so 5002 to 5003 returns both
        // ends.
        Assert.Equal("5002,5003", Slips(await page.Post("", "", ("btnGenerate", "Generate"), ("rbSlip", "S"), ("rbSliptype", "R"), ("TxtSlipFrom", "5002"), ("TxtSlipTo", "5003"))));
        // An empty slip number finds nothing, and the grid keeps none of the slips listed before.
        html = await page.Post("", "", ("btnGenerate", "Generate"), ("rbSliptype", "S"), ("TxtSlipFrom", ""));
        Assert.Contains("<script>HideExport();</script>", html);
        Assert.Equal("", Slips(html));
        // All slips over January 2020 finds none, so the export is hidden here as well.
        html = await page.Post("", "", ("btnGenerate", "Generate"), ("rbSlip", "A"), ("dtIssueFrom", "2020-01-01"), ("dtIssueTo", "2020-01-31"));
        Assert.Contains("<script>HideExport();</script>", html);
    }

    [Fact]
    public async Task ExportWritesTheUploadFile()
    {
        var page = new WebForm();
        await page.Get(Page);
        // Walks four levels up from the test binaries to the site's export folder. The files
        // already there are recorded so the new one can be found by difference, and Single fails
        // if the export wrote no file or more than one.
        var folder = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../../src/ExportFiles/DP BATCH"));
        var before = Directory.Exists(folder) ? Directory.GetFiles(folder) : [];
        await page.Post("", "", ("btnExport", "Export"), ("ddlMode", "M"), ("rbSlip", "S"), ("rbSliptype", "R"), ("TxtSlipFrom", "5001"), ("TxtSlipTo", "5002"));
        var file = Directory.GetFiles(folder).Except(before).Single();
        // The name is DISM, eight digits, the mode letter M posted in ddlMode, then fourteen
        // digits.
        Assert.Matches("^DISM00000001M\\d{14}\\.txt$", Path.GetFileName(file));
        string today = DateTime.Today.ToString("ddMMyyyy");
        // One header line carrying mode M and today's date comes first, then one detail line per
        // slip, 5001 and then 5002, each ending in today's date.
        Assert.Equal([$"0100000001M{today}000002", $"02000001100012341000000005001{today}", $"02000002100012342000000005002{today}"], File.ReadAllLines(file));
    }

    [Fact]
    public async Task TheClientPickerNarrowsGenerateToTheChosenClients()
    {
        var page = new WebForm();
        await page.Get(Page);
        string reply = await page.Callback("CallAjax-Client");
        // Ten is the length of AjaxQuery~, so the slice is the query text after it, which is then
        // passed back to the list handler as its search.
        string query = reply[(reply.IndexOf("AjaxQuery~") + 10)..];
        Assert.StartsWith("(Select  distinct NsdlClients_BenFirstHolderName", query);

        var list = await page.Text("GenericAjaxList.ashx?letters=" + Uri.EscapeDataString("bee") + "&search=" + Uri.EscapeDataString(query));
        // Each match is returned as display text, a tab, then Clients@name@id, ending in a
        // newline; the letters can also match digits of the id, as 9012 shows.
        Assert.Equal("BEENA SHAH [10005678]\tClients@BEENA SHAH [10005678]@10005678\n", list);
        Assert.Contains("CHARU MEHTA [10009012]", await page.Text("GenericAjaxList.ashx?letters=9012&search=" + Uri.EscapeDataString(query)));

        // The callback takes id;name pairs separated by commas and answers with the ids alone.
        reply = await page.Callback("Clients~10005678;BEENA SHAH [10005678],10009012;CHARU MEHTA [10009012]");
        Assert.EndsWith("Clients~10005678,10009012", reply);
        // With rbUser S and those ids in HiddenField_Client, Generate is limited to their slips.
        Assert.Equal("5003,5004", Slips(await page.Post("", "", ("btnGenerate", "Generate"), ("rbUser", "S"), ("HiddenField_Client", "10005678,10009012"))));
    }

    [Fact]
    public async Task ClientsReplyTakesEachIdBeforeItsFirstDash()
    {
        var page = new WebForm();
        await page.Get(Page);
        // Each id is cut at its first dash and an id with no dash is kept whole, so 10005678-B-C
        // gives 10005678.
        Assert.EndsWith("Clients~10001234,10005678,10009012", await page.Callback("Clients~10001234-A;ANIL KUMAR,10005678-B-C;BEENA SHAH,10009012;CHARU MEHTA"));
    }
}
