<%@ Page Language="C#" AutoEventWireup="false" Inherits="SolneNix.Web.DBDR" %>
<%@ Register TagPrefix="uc" TagName="DatePicker" Src="DatePicker.ascx" %>
<%@ Register TagPrefix="uc" TagName="DepartmentSelect" Src="DepartmentSelect.ascx" %>
<!DOCTYPE html>
<html>
<head><title>Add-on log report</title><link rel="stylesheet" href="report.css" /></head>
<body>
  <form id="DBDRForm" runat="server">
    <h2>Database roll-up log</h2>
    <div style="display:none"><asp:TextBox id="cr" runat="server" /></div>
    <table id="TopFrame" runat="server">
      <tr><td>Entries</td><td><asp:DropDownList id="drReportFilter" runat="server"><asp:ListItem Value="Rollup" Text="Roll-up" /></asp:DropDownList>
        grouped by <asp:DropDownList id="drGrouping" runat="server"><asp:ListItem Value="DAY" Text="Day" /><asp:ListItem Value="WEEK" Text="Week" /><asp:ListItem Value="MONTH" Text="Month" /></asp:DropDownList></td></tr>
      <tr id="ShowEnableDepart" runat="server"><td><asp:CheckBox id="EnableDepart" runat="server" /> <asp:Label id="DeptHead" runat="server" Text="Organization units" /></td><td><asp:Button id="DepartOptions" runat="server" Text="Options" /></td></tr>
      <tr id="ShowEnableInc" runat="server"><td><asp:CheckBox id="EnableInc" runat="server" /> <asp:Label id="IncHead" runat="server" Text="Include/exclude" /></td><td><asp:Button id="IncludeOptions" runat="server" Text="Options" /></td></tr>
      <tr><td>Dates: <asp:Label id="lblDateRange" runat="server" /></td><td><asp:Button id="btnDateOptions" runat="server" Text="Change" /></td></tr>
      <tr id="ShowDate" runat="server"><td>From <uc:DatePicker id="StartDate" runat="server" /></td><td>to <uc:DatePicker id="EndDate" runat="server" /></td></tr>
      <tr><td colspan="2"><asp:Button id="btnRun" runat="server" Text="Run report" /></td></tr>
    </table>
    <asp:PlaceHolder id="FormWrapper1" runat="server" Visible="false"><uc:DepartmentSelect id="Dept" runat="server" /></asp:PlaceHolder>
    <asp:PlaceHolder id="FormWrapper2" runat="server" Visible="false" />
    <table id="ResultTable" runat="server">
      <tr><td id="FlashChart" runat="server"></td></tr>
      <tr><td><asp:DataGrid id="dgDBDR" runat="server" AutoGenerateColumns="false" OnItemCommand="dgDBDR_ItemCommand" CssClass="grid">
        <Columns>
          <asp:BoundColumn DataField="TimeRange" HeaderText="Time Range" />
          <asp:BoundColumn DataField="Count" HeaderText="Entries" />
          <asp:BoundColumn DataField="EndRange" HeaderText="Until" />
          <asp:ButtonColumn Text="Details" CommandName="Details" />
        </Columns></asp:DataGrid></td></tr>
      <tr id="ScheduleButtons" runat="server"><td><asp:Button id="btnSchedule" runat="server" Text="Schedule" /> <asp:Button id="btnSave" runat="server" Text="Save" /></td></tr>
    </table>
  </form>
</body>
</html>
