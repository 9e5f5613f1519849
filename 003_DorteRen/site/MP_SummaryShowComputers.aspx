<%@ Page Language="C#" AutoEventWireup="false" Inherits="DorteRen.Web.MP_SummaryShowComputers" %>
<!DOCTYPE html>
<html>
<head runat="server"><title>Devices</title><link rel="stylesheet" href="report.css" /></head>
<body>
  <form id="MainForm" runat="server">
    <p class="fail"><asp:Literal id="ShowError" runat="server" /></p>
    <asp:DataGrid id="dgComputers" runat="server" CssClass="grid" />
  </form>
</body>
</html>
