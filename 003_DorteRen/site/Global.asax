<%@ Application Language="C#" %>
<script runat="server">
    // The pages keep the database connection string in the user's session ("connectString");
    // a new session starts with the one web.config names.
    void Session_Start(object sender, EventArgs e)
    {
        Session["connectString"] = DorteRen.Database.LDMS.ConnectionString;
    }
</script>
