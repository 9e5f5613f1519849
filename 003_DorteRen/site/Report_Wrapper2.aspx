<%@ Page Language="C#" AutoEventWireup="false" MasterPageFile="~/Report_Wrapper.Master" Inherits="DorteRen.ERP.Report_Wrapper2" %>
<%@ Register TagPrefix="uc" TagName="DatePicker" Src="~/DatePicker.ascx" %>
<%@ Register TagPrefix="uc" TagName="DepartmentSelect" Src="~/DepartmentSelect.ascx" %>
<%@ Register TagPrefix="uc" TagName="ReportAttrPicker2" Src="~/ReportAttrPicker2.ascx" %>
<%@ Register TagPrefix="uc" TagName="ReportAttrPicker3" Src="~/ReportAttrPicker3.ascx" %>
<asp:Content ContentPlaceHolderID="MainTabTitlePlaceHolder" runat="server"><asp:Literal id="ReportSettings" runat="server" /></asp:Content>
<asp:Content ContentPlaceHolderID="DetailsTabTitlePlaceHolder" runat="server"><asp:Literal id="ReportDetails" runat="server" /></asp:Content>
<asp:Content ContentPlaceHolderID="SaveTabTitlePlaceHolder" runat="server"><asp:Literal id="ScheduleSave" runat="server" /></asp:Content>
<asp:Content ContentPlaceHolderID="TitlePlaceHolder" runat="server"><asp:Label id="TitleLabel" runat="server" /></asp:Content>
<asp:Content ContentPlaceHolderID="MainPlaceHolder" runat="server">
  <asp:TextBox id="cr" runat="server" style="display:none" />
  <asp:Label id="Information" runat="server" />
  <table>
    <tr id="ShowDate" runat="server"><td><uc:DatePicker id="StartDate" runat="server" /></td><td><uc:DatePicker id="EndDate" runat="server" /></td></tr>
    <tr id="ShowEnableDepart" runat="server"><td><asp:CheckBox id="EnableDepart" runat="server" AutoPostBack="true" /></td><td><asp:Button id="DepartOptions" runat="server" /></td></tr>
  </table>
  <asp:PlaceHolder id="FormWrapper1" runat="server" Visible="false"><h4><asp:Label id="DeptHead" runat="server" /></h4><uc:DepartmentSelect id="Dept" runat="server" /></asp:PlaceHolder>
  <asp:PlaceHolder id="FormWrapper5" runat="server" Visible="false"><h4><asp:Label id="AttributeHead" runat="server" /></h4><uc:ReportAttrPicker2 id="ReportAttrPickerCtl1" runat="server" /></asp:PlaceHolder>
  <asp:PlaceHolder id="FormWrapper6" runat="server" Visible="false"><uc:ReportAttrPicker3 id="ReportAttrPickerCtl3" runat="server" /></asp:PlaceHolder>
</asp:Content>
<asp:Content ContentPlaceHolderID="PostBackPlaceHolder" runat="server"><asp:PlaceHolder id="ReportRunPlaceHolder" runat="server" /></asp:Content>
