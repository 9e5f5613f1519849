<%@ Page Language="C#" AutoEventWireup="true" Inherits="DorteRen.Web.Dashboard" %>
<!DOCTYPE html>
<html>
<head runat="server"><title>Dashboard</title><link rel="stylesheet" href="report.css" />
<style>.drsElement { position: absolute; border: 1px solid #333; overflow: hidden; } .drsMoveHandle { background: #99b; color: #fff; font-weight: bold; }</style>
<script>
// The boxes keep the place and size the page gave them (the drag-and-resize script is not shipped).
function Initialize() { }
function RetrieveLocation(id) { }
</script></head>
<body>
  <form id="MainForm" runat="server">
    <h2><asp:Literal id="ReportTitleLiteral" runat="server" /></h2>
    <h3><asp:Literal id="ReportSubTitleLiteral" runat="server" /></h3>
    <div style="position: relative"><asp:PlaceHolder id="ReportPlaceHolder" runat="server" /></div>
  </form>
</body>
</html>
