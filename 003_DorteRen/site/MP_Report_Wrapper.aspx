<%@ Page Language="C#" AutoEventWireup="false" MasterPageFile="~/Report_Wrapper.Master" Inherits="SolneNix.Web.Report_Wrapper" %>
<%@ Register TagPrefix="uc" TagName="SelectQuery" Src="~/SelectQuery.ascx" %>
<%@ Register TagPrefix="uc" TagName="DatePicker" Src="~/DatePicker.ascx" %>
<%@ Register TagPrefix="uc" TagName="IncludeExclude" Src="~/IncludeExclude.ascx" %>
<%@ Register TagPrefix="uc" TagName="DepartmentSelect" Src="~/DepartmentSelect.ascx" %>
<%@ Register TagPrefix="uc" TagName="MultiCore" Src="~/MultiCore.ascx" %>
<%@ Register TagPrefix="uc" TagName="GroupProductPicker" Src="~/MP_Product_GroupPicker.ascx" %>
<%@ Register TagPrefix="uc" TagName="ReportAttrPicker" Src="~/ReportAttrPicker.ascx" %>
<%@ Register TagPrefix="uc" TagName="ManagerSelect" Src="~/ManagerSelect.ascx" %>
<asp:Content id="MainTabTitleContent" ContentPlaceHolderID="MainTabTitlePlaceHolder" runat="server"><asp:Literal id="ReportSettings" runat="server" /></asp:Content>
<asp:Content ContentPlaceHolderID="DetailsTabTitlePlaceHolder" runat="server"><asp:Literal id="ReportDetails" runat="server" /></asp:Content>
<asp:Content ContentPlaceHolderID="SaveTabTitlePlaceHolder" runat="server"><asp:Literal id="ScheduleSave" runat="server" /></asp:Content>
<asp:Content ContentPlaceHolderID="TitlePlaceHolder" runat="server"><asp:Label id="TitleLabel" runat="server" /></asp:Content>
<asp:Content ContentPlaceHolderID="MainPlaceHolder" runat="server">
  <asp:TextBox id="cr" runat="server" style="display:none" />
  <asp:Label id="Information" runat="server" />
  <table>
    <tr id="ShowDate" runat="server"><td><uc:DatePicker id="StartDate" runat="server" /></td><td><uc:DatePicker id="EndDate" runat="server" /></td></tr>
    <tr id="ShowComputerRow" runat="server"><td colspan="2"><asp:CheckBox id="ShowComputers" runat="server" /></td></tr>
    <tr id="ShowQueryRow" runat="server"><td colspan="2"><uc:SelectQuery id="SelQuery" runat="server" /></td></tr>
    <tr id="ShowNumber" runat="server"><td><asp:Label id="NumberAttribute" runat="server" /></td>
      <td><asp:DropDownList id="NumberOp" runat="server"><asp:ListItem Value="&gt;" /><asp:ListItem Value="&lt;" /><asp:ListItem Value="=" /><asp:ListItem Value="&gt;=" /><asp:ListItem Value="&lt;=" /></asp:DropDownList>
      <asp:TextBox id="NumberValue" runat="server" Text="30" /></td></tr>
    <tr id="ShowEnableDepart" runat="server"><td><asp:CheckBox id="EnableDepart" runat="server" AutoPostBack="true" /></td><td><asp:Button id="DepartOptions" runat="server" /></td></tr>
    <tr id="ShowEnableInc" runat="server"><td><asp:CheckBox id="EnableInc" runat="server" AutoPostBack="true" /></td><td><asp:Button id="IncludeOptions" runat="server" /></td></tr>
    <tr id="ShowEnableMulti" runat="server"><td><asp:CheckBox id="EnableMulti" runat="server" AutoPostBack="true" /></td><td><asp:Button id="MultiOptions" runat="server" /></td></tr>
    <tr id="ShowProduct" runat="server"><td colspan="2"><asp:Button id="ProductOptions" runat="server" Visible="false" /></td></tr>
    <tr id="ShowSort" runat="server"><td><asp:CheckBox id="SpecialSort" runat="server" /></td><td><asp:CheckBox id="UseMax" runat="server" /></td></tr>
  </table>
  <table id="FormattingOptions" runat="server"><tr><td><asp:Literal id="LFormattingOptions" runat="server" /></td></tr>
    <tr><td><asp:RadioButtonList id="DeptOptions" runat="server" /></td></tr></table>
  <asp:PlaceHolder id="FormWrapper1" runat="server" Visible="false"><h4><asp:Label id="DeptHead" runat="server" /></h4><uc:DepartmentSelect id="Dept" runat="server" /></asp:PlaceHolder>
  <asp:PlaceHolder id="FormWrapper2" runat="server" Visible="false"><h4><asp:Label id="IncHead" runat="server" /></h4><uc:IncludeExclude id="InEx" runat="server" /></asp:PlaceHolder>
  <asp:PlaceHolder id="FormWrapper3" runat="server" Visible="false"><h4><asp:Label id="MultiHead" runat="server" /></h4><uc:MultiCore id="MultiCtl" runat="server" /></asp:PlaceHolder>
  <asp:PlaceHolder id="FormWrapper4" runat="server" Visible="false"><h4><asp:Label id="Label1" runat="server" /></h4><uc:GroupProductPicker id="ProductPickerCtl1" runat="server" /></asp:PlaceHolder>
  <asp:PlaceHolder id="FormWrapper5" runat="server" Visible="false"><h4><asp:Label id="AttributeHead" runat="server" /></h4><uc:ReportAttrPicker id="ReportAttrPickerCtl1" runat="server" /></asp:PlaceHolder>
  <asp:PlaceHolder id="FormWrapper6" runat="server" Visible="false"><h4><asp:Label id="ManagerHead" runat="server" /></h4><uc:ManagerSelect id="ManagerCtl1" runat="server" /></asp:PlaceHolder>
</asp:Content>
<asp:Content ContentPlaceHolderID="PostBackPlaceHolder" runat="server"><asp:PlaceHolder id="ReportRunPlaceHolder" runat="server" /></asp:Content>
