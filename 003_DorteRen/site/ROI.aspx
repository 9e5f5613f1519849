<%@ Page Language="C#" AutoEventWireup="true" Inherits="SolneNix.Web.ROI" %>
<%@ Register TagPrefix="uc" TagName="DatePicker" Src="DatePicker.ascx" %>
<%@ Register TagPrefix="uc" TagName="DepartmentSelect" Src="DepartmentSelect.ascx" %>
<%@ Register TagPrefix="uc" TagName="IncludeExclude" Src="IncludeExclude.ascx" %>
<!DOCTYPE html>
<html>
<head><title>Software distribution ROI</title><link rel="stylesheet" href="report.css" /></head>
<body>
  <form id="ROIForm" runat="server">
    <h2>Return on investment of software distribution</h2>
    <div style="display:none"><asp:TextBox id="cr" runat="server" /></div>
    <table id="TopFrame" runat="server">
      <tr id="ShowEnableDepart" runat="server"><td><asp:CheckBox id="EnableDepart" runat="server" AutoPostBack="true" /> Organization units</td><td><asp:Button id="DepartOptions" runat="server" Text="Options" /></td></tr>
      <tr id="ShowEnableInc" runat="server"><td><asp:CheckBox id="EnableInc" runat="server" AutoPostBack="true" /> Include/exclude packages</td><td><asp:Button id="IncludeOptions" runat="server" Text="Options" /></td></tr>
      <tr><td>Dates: <asp:Label id="lblDateRange" runat="server" /></td><td><asp:Button id="btnDateOptions" runat="server" Text="Change" /></td></tr>
      <tr id="ShowDate" runat="server"><td>From <uc:DatePicker id="StartDate" runat="server" /></td><td>to <uc:DatePicker id="EndDate" runat="server" /></td></tr>
      <tr><td colspan="2"><asp:Button id="btnGo" runat="server" Text="Edit package times" /> <asp:Button id="btnRun" runat="server" Text="Run report" /> <asp:Button id="btnDetail" runat="server" Text="Summary View" /></td></tr>
    </table>
    <asp:PlaceHolder id="FormWrapper1" runat="server"><uc:DepartmentSelect id="Dept" runat="server" /></asp:PlaceHolder>
    <asp:PlaceHolder id="FormWrapper2" runat="server"><uc:IncludeExclude id="InEx" runat="server" /></asp:PlaceHolder>
    <table id="SummaryTable" runat="server">
      <tr><td>Total pushes to date:</td><td id="TotCount" runat="server"></td><td>Total hours saved:</td><td id="TotHours" runat="server"></td></tr>
      <tr><td>Hourly rate:</td><td id="HourlyRate" runat="server"></td><td>Total savings:</td><td id="TotalSavings" runat="server"></td></tr>
    </table>
    <table id="DGTable" runat="server">
      <tr><td id="IncludeFilters" runat="server"></td></tr>
      <tr><td id="DeptFilters" runat="server"></td></tr>
      <tr id="DG1" runat="server"><td><asp:DataGrid id="DataGrid1" runat="server" AutoGenerateColumns="false" DataKeyField="MP_ROI_IDN"
          OnEditCommand="DoItemEdit" OnCancelCommand="DoItemCancel" OnUpdateCommand="DoItemUpdate" CssClass="grid">
        <Columns>
          <asp:BoundColumn DataField="Package Name" HeaderText="Package Name" ReadOnly="true" />
          <asp:BoundColumn DataField="Last Run" HeaderText="Last Run" ReadOnly="true" />
          <asp:TemplateColumn HeaderText="Time to Create (minutes)">
            <ItemTemplate><%# DataBinder.Eval(Container.DataItem, "Time to Create") %></ItemTemplate>
            <EditItemTemplate><asp:TextBox id="txtTime" runat="server" Text='<%# DataBinder.Eval(Container.DataItem, "Time to Create") %>' /></EditItemTemplate>
          </asp:TemplateColumn>
          <asp:TemplateColumn HeaderText="Time to Install (minutes)">
            <ItemTemplate><%# DataBinder.Eval(Container.DataItem, "Time to Install") %></ItemTemplate>
            <EditItemTemplate><asp:TextBox id="txtInstall" runat="server" Text='<%# DataBinder.Eval(Container.DataItem, "Time to Install") %>' /></EditItemTemplate>
          </asp:TemplateColumn>
          <asp:EditCommandColumn EditText="Edit" UpdateText="Update" CancelText="Cancel" />
        </Columns></asp:DataGrid></td></tr>
      <tr id="DG2" runat="server"><td><asp:DataGrid id="DataGrid2" runat="server" AutoGenerateColumns="false" ShowFooter="true" AllowSorting="true"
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
          <asp:BoundColumn DataField="Package Name" HeaderText="Package Name" SortExpression="MP_ROI.CFG_NAME ASC" />
          <asp:BoundColumn DataField="LastRun" HeaderText="Last Run" />
          <asp:BoundColumn DataField="Time to Install" HeaderText="Time to Install" />
          <asp:BoundColumn DataField="Total Attempted" HeaderText="Total Attempted" />
          <asp:BoundColumn DataField="Success" HeaderText="Success" />
          <asp:BoundColumn DataField="Fail" HeaderText="Fail" />
          <asp:BoundColumn DataField="Off" HeaderText="Off" />
          <asp:BoundColumn DataField="SuccPercent" HeaderText="Success %" />
          <asp:BoundColumn DataField="FailPercent" HeaderText="Fail %" />
          <asp:BoundColumn DataField="OffPercent" HeaderText="Off %" />
          <asp:BoundColumn DataField="SuccRate" HeaderText="Success Rate" />
          <asp:BoundColumn DataField="NormalInstall" HeaderText="Manual Install Time" />
          <asp:BoundColumn DataField="Time to Create" HeaderText="Time to Create" />
          <asp:BoundColumn DataField="TimeSaved" HeaderText="Time Saved" />
          <asp:BoundColumn DataField="MoneySaved" HeaderText="Money Saved" />
        </Columns></asp:DataGrid></td></tr>
      <tr><td><asp:Button id="btnSchedule" runat="server" Text="Schedule" /> <asp:Button id="btnSave" runat="server" Text="Save" /></td></tr>
    </table>
  </form>
</body>
</html>
