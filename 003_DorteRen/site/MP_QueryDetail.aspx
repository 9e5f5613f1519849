<%@ Page Language="C#" AutoEventWireup="false" Inherits="DorteRen.Web.MP_QueryDetail" %>
<!DOCTYPE html>
<html>
<head runat="server"><title>Details</title><link rel="stylesheet" href="report.css" /></head>
<body>
  <form id="MainForm" runat="server">
    <span id="PageTitle" runat="server" style="display:none"></span>
    <h2><asp:Literal id="ReportTitle" runat="server" /></h2>
    <p>Report run on <asp:Literal id="DateRun" runat="server" /></p>
    <p class="fail"><asp:Literal id="Error" runat="server" Visible="false" /></p>
    <asp:DataGrid id="DataGrid1" runat="server" CssClass="grid" />
    <p><asp:Button id="SaveMe" runat="server" Text="Save" /></p>
    <div style="display:none">
      <asp:TextBox id="Query" runat="server" /><asp:TextBox id="SQL" runat="server" /><asp:TextBox id="Columns" runat="server" />
    </div>
  </form>
</body>
</html>
