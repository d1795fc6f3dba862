/*
 * Each instance holds one HttpClient with its own cookie container, so a page's session carries
 * over between Get, Post, AsyncPost and Callback. Get has to come first: it stores the path that
 * every later post goes to, and the HTML from which Fields collects the form values. Read records
 * each reply's response and bytes. Scalar queries the same database directly, outside any HTTP
 * session.
 */
using System.Net;
using System.Text.RegularExpressions;
using Npgsql;

// The test side of a Web Forms page: GET it, then post it back as a browser does, with every
// field's current value, the chosen values and the event target. Site and database come from run.sh.
public class WebForm
{
    static readonly string Site = Environment.GetEnvironmentVariable("ERP_URL") ?? "http://127.0.0.1:8080/erp/";
    public static readonly string Db = Environment.GetEnvironmentVariable("ERP_DB") ?? "Host=127.0.0.1;Username=postgres;Password=postgres;Database=erp";
    /// <summary>
    /// Cookies live per instance, so two WebForm objects are two separate sessions.
    /// </summary>
    readonly HttpClient http = new(new HttpClientHandler { CookieContainer = new CookieContainer() }) { BaseAddress = new Uri(Site) };
    string path;
    public string Html { get; private set; }
    public HttpResponseMessage Response { get; private set; }
    public byte[] Body { get; private set; }

    public async Task<string> Get(string page)
    {
        path = page;
        return await Read(await http.GetAsync(page));
    }

    async Task<string> Read(HttpResponseMessage response)
    {
        Response = response;
        Body = await response.Content.ReadAsByteArrayAsync();
        // A reply that has a Content-Disposition header, such as an export download, leaves Html
        // as the previous page, so later posts still find that page's fields.
        if (response.Content.Headers.ContentDisposition == null) Html = System.Text.Encoding.UTF8.GetString(Body);
        return Html;
    }

    /// <summary>
    /// Takes only double-quoted attributes, lowercases their names, keeps the first of any
    /// duplicates, and decodes HTML entities in the values.
    /// </summary>
    static Dictionary<string, string> Attributes(string tag) =>
        Regex.Matches(tag, "([\\w-]+)=\"([^\"]*)\"").GroupBy(m => m.Groups[1].Value.ToLower()).ToDictionary(g => g.Key, g => WebUtility.HtmlDecode(g.First().Groups[2].Value));

    public Dictionary<string, string> Fields()
    {
        var form = new Dictionary<string, string>();
        foreach (Match m in Regex.Matches(Html, "<input([^>]*)>"))
        {
            var a = Attributes(m.Groups[1].Value);
            string type = a.GetValueOrDefault("type", "text");
            // Leaves out what a browser would not post: unnamed or disabled inputs, buttons, and
            // unchecked checkboxes or radios. Buttons are sent only when the test passes them as
            // values.
            if (!a.ContainsKey("name") || a.ContainsKey("disabled") || type is "submit" or "button" || (type is "checkbox" or "radio" && !a.ContainsKey("checked"))) continue;
            // A later input with the same name overwrites an earlier one, and a checked checkbox
            // without a value posts "on".
            form[a["name"]] = a.GetValueOrDefault("value", type == "checkbox" ? "on" : "");
        }
        foreach (Match m in Regex.Matches(Html, "<select([^>]*)>(.*?)</select>", RegexOptions.Singleline))
        {
            var a = Attributes(m.Groups[1].Value);
            var options = Regex.Matches(m.Groups[2].Value, "<option([^>]*)>").Select(o => Attributes(o.Groups[1].Value)).ToList();
            // A select with no selected option posts its first option; a select with no options is
            // left out.
            var chosen = options.FirstOrDefault(o => o.ContainsKey("selected")) ?? options.FirstOrDefault();
            if (!a.ContainsKey("disabled") && chosen != null) form[a["name"]] = chosen["value"];
        }
        return form;
    }

    public async Task<string> Post(string target, string argument = "", params (string Name, string Value)[] values) =>
        await Read(await http.SendAsync(Request(target, argument, values)));

    HttpRequestMessage Request(string target, string argument, (string Name, string Value)[] values, params (string Name, string Value)[] more)
    {
        var form = Fields();
        form["__EVENTTARGET"] = target;
        form["__EVENTARGUMENT"] = argument;
        // Values passed by the caller are applied last, so they can override the event fields; a
        // null value removes the field.
        foreach (var (name, value) in values.Concat(more))
            if (value == null) form.Remove(name); else form[name] = value;
        return new HttpRequestMessage(HttpMethod.Post, path) { Content = new FormUrlEncodedContent(form) };
    }

    // An UpdatePanel's asynchronous postback as the ScriptManager's client script posts it (trigger
    // "panel|control"); the panels and hidden fields of the reply go into the page as that script puts
    // them, and the reply itself is returned.
    public async Task<string> AsyncPost(string trigger, string target, params (string Name, string Value)[] values)
    {
        var request = Request(target, "", values, ("ScriptManager1", trigger), ("__ASYNCPOST", "true"));
        request.Headers.Add("X-MicrosoftAjax", "Delta=true");
        string delta = await (await http.SendAsync(request)).Content.ReadAsStringAsync();
        for (int i = 0; i < delta.Length;)
        {
            // Each delta record reads "length|type|id|content|". The split stops at four parts so
            // that pipes inside the content survive, and the content is then cut to its length.
            // For example, "5|updatePanel|Up1|hello|" moves i by 1+11+3+5+4 = 24, which is the
            // whole record.
            string[] part = delta.Substring(i).Split('|', 4);
            string content = part[3].Substring(0, int.Parse(part[0]));
            i += part[0].Length + part[1].Length + part[2].Length + content.Length + 4;
            if (part[1] == "updatePanel") Html = Regex.Replace(Html, $"(?<=<div id=\"{part[2]}\">).*?(?=</div>)", _ => content, RegexOptions.Singleline);
            // The content is HTML-encoded before it goes into the value attribute, so the decoding
            // in Attributes gives back the original value.
            if (part[1] == "hiddenField") Html = Regex.Replace(Html, $"(?<=<input [^>]*name=\"{part[2]}\"[^>]*value=\")[^\"]*", _ => WebUtility.HtmlEncode(content));
        }
        return delta;
    }

    // An ASP.NET client callback to the page, posted as WebForm_DoCallback posts it; the page stays as it was.
    public async Task<string> Callback(string argument)
    {
        var form = Fields();
        // Reads the callback reply as a string without passing it through Read, so Html, Response
        // and Body stay as they were.
        form["__CALLBACKID"] = "__Page";
        form["__CALLBACKPARAM"] = argument;
        return await (await http.PostAsync(path, new FormUrlEncodedContent(form))).Content.ReadAsStringAsync();
    }

    /// <summary>
    /// Fetches with the session's cookies, but leaves Response, Body and Html unchanged.
    /// </summary>
    public Task<string> Text(string url) => http.GetStringAsync(url);

    public static object Scalar(string sql)
    {
        using var con = new NpgsqlConnection(Db);
        con.Open();
        // Returns the first column of the first row, or null when no row matches; the tests rely
        // on that null to show a row is gone.
        return new NpgsqlCommand(sql, con).ExecuteScalar();
    }
}
