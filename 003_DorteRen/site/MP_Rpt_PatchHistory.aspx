<%@ Page Language="C#" AutoEventWireup="true" Inherits="SolneNix.Web.PatchHistory" %>
<%@ Register TagPrefix="ex" Namespace="DorteRen.WebControls" Assembly="DorteRen.Web" %>
<%@ Register TagPrefix="uc" TagName="DatePicker" Src="DatePicker.ascx" %>
<%@ Register TagPrefix="uc" TagName="DepartmentSelect" Src="DepartmentSelect.ascx" %>
<%@ Register TagPrefix="uc" TagName="IncludeExclude" Src="IncludeExclude.ascx" %>
<!DOCTYPE html>
<html>
<head><title>Scheduled tasks report</title><link rel="stylesheet" href="report.css" /></head>
<body>
  <form id="MainForm" runat="server">
    <h2>Patch task history</h2>
    <div style="display:none"><asp:TextBox id="cr" runat="server" /></div>
    <table id="TopFrame" runat="server">
      <tr id="ShowEnableDepart" runat="server"><td><asp:CheckBox id="EnableDepartmentsCheckBox" runat="server" AutoPostBack="true" OnCheckedChanged="EnableDepartmentsCheckBox_CheckedChanged" /> <asp:Label id="DeptHead" runat="server" Text="Organization units" /></td>
        <td><asp:Button id="DepartmentOptionsButton" runat="server" Text="Options" OnClick="DepartmentOptionsButton_Click" /></td></tr>
      <tr id="ShowEnableInc" runat="server"><td><asp:CheckBox id="EnableIncludeExcludeCheckBox" runat="server" AutoPostBack="true" OnCheckedChanged="EnableIncludeExcludeCheckBox_CheckedChanged" /> <asp:Label id="IncHead" runat="server" Text="Include/exclude tasks" /></td>
        <td><asp:Button id="IncludeOptionsButton" runat="server" Text="Options" OnClick="IncludeOptionsButton_Click" /></td></tr>
      <tr><td>Dates: <asp:Label id="lblDateRange" runat="server" /></td><td><asp:Button id="DateRangeOptionsButton" runat="server" Text="Change" OnClick="DateRangeOptionsButton_Click" /></td></tr>
      <tr id="ShowDate" runat="server"><td>From <uc:DatePicker id="StartDate" runat="server" /></td><td>to <uc:DatePicker id="EndDate" runat="server" /></td></tr>
      <tr><td colspan="2"><asp:Button id="EditPackagesButton" runat="server" Text="Tasks" OnClick="EditPackagesButton_Click" /> <asp:Button id="btnRun" runat="server" Text="Run report" OnClick="btnRun_Click" /></td></tr>
    </table>
    <asp:PlaceHolder id="FormWrapper1" runat="server"><uc:DepartmentSelect id="Dept" runat="server" /></asp:PlaceHolder>
    <asp:PlaceHolder id="FormWrapper2" runat="server"><uc:IncludeExclude id="InEx" runat="server" /></asp:PlaceHolder>
    <table id="SummaryTable" runat="server">
      <tr><td>Total tasks attempted:</td><td id="TotCount" runat="server"></td></tr>
    </table>
    <table id="DGTable" runat="server">
      <tr><td id="IncludeFilters" runat="server"></td></tr>
      <tr><td id="DeptFilters" runat="server"></td></tr>
      <tr id="DG1" runat="server"><td><asp:DataGrid id="DataGrid1" runat="server" EnableViewState="false" OnEditCommand="DoItemEdit" OnCancelCommand="DoItemCancel" OnUpdateCommand="DoItemUpdate" /></td></tr>
      <tr id="DG2" runat="server"><td><ex:ExpandableGrid id="Grid" runat="server" EnableViewState="false" AutoGenerateColumns="false" ShowFooter="true" AllowSorting="true"
          OnItemDataBound="DoTotals" OnSortCommand="OnSort" CssClass="grid">
        <Columns>
          <asp:BoundColumn Visible="false" />
          <asp:BoundColumn Visible="false" />
          <asp:BoundColumn Visible="false" />
          <asp:BoundColumn Visible="false" />
          <asp:BoundColumn Visible="false" />
          <asp:BoundColumn Visible="false" />
          <asp:BoundColumn Visible="false" />
          <asp:BoundColumn Visible="false" />
          <asp:BoundColumn Visible="false" />
          <asp:BoundColumn Visible="false" />
          <asp:BoundColumn Visible="false" />
          <asp:BoundColumn DataField="Package Name" HeaderText="Task" SortExpression="tm.Task_Name ASC" />
          <asp:BoundColumn DataField="Total Attempted" HeaderText="Total Attempted" />
          <asp:BoundColumn DataField="Success" HeaderText="Success" />
          <asp:BoundColumn DataField="Fail" HeaderText="Fail" />
          <asp:BoundColumn DataField="Off" HeaderText="Off" />
          <asp:BoundColumn DataField="SuccPercent" HeaderText="Success %" />
          <asp:BoundColumn DataField="FailPercent" HeaderText="Fail %" />
          <asp:BoundColumn DataField="OffPercent" HeaderText="Off %" />
          <asp:BoundColumn DataField="SuccRate" HeaderText="Success Rate" />
          <asp:BoundColumn DataField="AlreadyPatched" HeaderText="Already Patched" />
          <asp:BoundColumn DataField="NotApplicable" HeaderText="Not Applicable" />
          <asp:BoundColumn DataField="LastRun" HeaderText="Last Run" />
          <asp:BoundColumn DataField="Vulnerabilities" HeaderText="Vulnerabilities" />
        </Columns></ex:ExpandableGrid>
        <asp:DataGrid id="DataGrid2" runat="server" EnableViewState="false" /></td></tr>
      <tr><td><asp:Button id="ScheduleReportButton" runat="server" Text="Schedule" OnClick="ScheduleReportButton_Click" /> <asp:Button id="SaveReportButton" runat="server" Text="Save" OnClick="SaveReportButton_Click" /></td></tr>
    </table>
  </form>
</body>
</html>
