<%@ Page Language="C#" AutoEventWireup="false" Inherits="DorteRen.Web.CreateGroup" %>
<!DOCTYPE html>
<html>
<head><title>Create device group</title><link rel="stylesheet" href="report.css" /></head>
<body>
  <form id="GroupForm" runat="server">
    <h2>Create a device group from the report's computers</h2>
    <p>Group name <asp:TextBox id="ReportTitle" runat="server" Columns="40" /></p>
    <p><asp:RadioButton id="rbPublic" runat="server" GroupName="Owner" Checked="true" Text="Public devices" />
       <asp:RadioButton id="rbUser" runat="server" GroupName="Owner" Text="My devices" /></p>
    <div style="display:none"><asp:TextBox id="Computers" runat="server" /></div>
    <p><asp:Button id="btnCreate" runat="server" Text="Create group" /></p>
    <p><asp:Literal id="FinishMessage" runat="server" Visible="false" /></p>
  </form>
</body>
</html>
