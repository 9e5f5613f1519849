<%@ Page Language="C#" AutoEventWireup="false" Inherits="DorteRen.Web.MP_VistaReport" %>
<!DOCTYPE html>
<html>
<head runat="server"><title>Upgrade readiness</title><link rel="stylesheet" href="report.css" /></head>
<body>
  <form id="MainForm" runat="server">
    <h2><asp:Literal id="ReportTitle" runat="server" /></h2>
    <h3><asp:Literal id="ReportSubTitle" runat="server" /></h3>
    <p><asp:Literal id="NoData" runat="server" Visible="false" Text="No data was returned." /></p>
    <asp:DataGrid id="Grid" runat="server" AutoGenerateColumns="false" CssClass="grid" />
    <p><b><asp:Literal id="TotalCost" runat="server" /></b></p>
    <asp:Literal id="Postdata" runat="server" />
    <p>
      <asp:Button id="ResetFilter" runat="server" Text="Reset filter" />
      <asp:Button id="CreateGroup" runat="server" Text="Create group" />
      <asp:Button id="SaveMe" runat="server" Text="Save" />
      <asp:Button id="ScheduleMe" runat="server" Text="Schedule" />
    </p>
    <div style="display:none">
      <asp:TextBox id="cr" runat="server" /><asp:TextBox id="filename" runat="server" /><asp:TextBox id="outputType" runat="server" />
      <asp:TextBox id="outputFormat" runat="server" /><asp:TextBox id="Emails" runat="server" /><asp:TextBox id="EmailFile" runat="server" />
      <asp:TextBox id="ShowAll" runat="server" /><asp:TextBox id="ReportNum" runat="server" /><asp:TextBox id="SELECT" runat="server" />
      <asp:TextBox id="FROM" runat="server" /><asp:TextBox id="WHERE" runat="server" /><asp:TextBox id="ORDERBY" runat="server" />
      <asp:TextBox id="HEADERS" runat="server" /><asp:TextBox id="TableAlias" runat="server" /><asp:TextBox id="ReportType" runat="server" />
      <asp:TextBox id="TableName" runat="server" /><asp:TextBox id="Query" runat="server" /><asp:TextBox id="IncReportNum" runat="server" />
      <asp:TextBox id="TableAlias2" runat="server" /><asp:TextBox id="TableName2" runat="server" /><asp:TextBox id="SortCol" runat="server" />
      <asp:TextBox id="SortDir" runat="server" /><asp:TextBox id="Filter" runat="server" /><asp:TextBox id="Computers" runat="server" />
      <asp:TextBox id="StartDate" runat="server" /><asp:TextBox id="EndDate" runat="server" />
    </div>
  </form>
</body>
</html>
