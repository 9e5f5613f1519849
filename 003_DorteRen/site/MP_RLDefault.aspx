<%@ Page Language="C#" AutoEventWireup="false" Inherits="DorteRen.Web.Report_List" %>
<!DOCTYPE html>
<html>
<head><title>Reports</title><link rel="stylesheet" href="report.css" /></head>
<body>
  <h2>Reports</h2>
  <asp:Literal id="litAC" runat="server" />
  <asp:Literal id="litCombo" runat="server" />
  <asp:Literal id="litDBDR" runat="server" />
  <asp:Literal id="litDTS" runat="server" />
  <asp:Literal id="litEPNP" runat="server" />
  <asp:Literal id="litERP" runat="server" />
  <asp:Literal id="litUser" runat="server" />
  <asp:Literal id="litISM" runat="server" />
  <asp:Literal id="litSS" runat="server" />
</body>
</html>
