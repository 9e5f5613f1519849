<%@ Page Language="C#" AutoEventWireup="false" Inherits="DorteRen.Web.MP_SummaryReport" %>
<!DOCTYPE html>
<html>
<head runat="server"><title>Device summary</title><link rel="stylesheet" href="report.css" /></head>
<body>
  <form id="MainForm" runat="server">
    <h2><asp:Label id="ReportTitle" runat="server" />: <asp:Literal id="DeviceName" runat="server" /></h2>
    <p>Report run on <asp:Literal id="ReportDate" runat="server" /></p>
    <p class="fail"><asp:Literal id="ShowError" runat="server" /></p>
    <asp:PlaceHolder id="DataArea" runat="server" />
  </form>
</body>
</html>
