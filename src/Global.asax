<%-- Sign-in stand-in: the application's own login is not part of this code, so every new session
     is filled from the appSettings of the same names, and serverdate from the database. --%>
<%@ Application Language="C#" %>
<script runat="server">
    void Session_Start(object sender, EventArgs e)
    {
        foreach (string key in new[] { "userid", "usersegid", "LastCompany", "userlastsegment", "LastFinYear" })
            Session[key] = ConfigurationManager.AppSettings[key];
        Session["serverdate"] = new DBEngine(string.Empty).GetDate();
    }
</script>
