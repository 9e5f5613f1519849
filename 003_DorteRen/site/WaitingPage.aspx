<%@ Page Language="C#" AutoEventWireup="false" Inherits="DorteRen.Web.WaitingPage" %>
<!DOCTYPE html>
<html>
<head><title>Report</title><link rel="stylesheet" href="report.css" /></head>
<body>
  <p><asp:Literal id="Loading" runat="server" /></p>
  <%-- Re-posts the report options to the report's run page. --%>
  <form name="xfer" id="xfer" method="post" action="<%= HttpUtility.HtmlAttributeEncode(m_ReportPage) %>">
  <% foreach (string key in Request.Form.AllKeys) { if (key == null) continue; %>
    <input type="hidden" name="<%= HttpUtility.HtmlAttributeEncode(key) %>" value="<%= HttpUtility.HtmlAttributeEncode(Request.Form[key]) %>" />
  <% } %>
  <% foreach (string key in Request.QueryString.AllKeys) { if (key == null || Request.Form[key] != null) continue; %>
    <input type="hidden" name="<%= HttpUtility.HtmlAttributeEncode(key) %>" value="<%= HttpUtility.HtmlAttributeEncode(Request.QueryString[key]) %>" />
  <% } %>
  </form>
  <script type="text/javascript">window.onload = function () { document.getElementById('xfer').submit(); };</script>
</body>
</html>
