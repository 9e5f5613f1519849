<%@ Page Language="C#" AutoEventWireup="false" MasterPageFile="~/Report_Wrapper.Master" Inherits="DorteRen.Web.MP_QRWrapper" %>
<%@ Register TagPrefix="uc" TagName="IncludeExclude" Src="~/IncludeExclude.ascx" %>
<%@ Register TagPrefix="uc" TagName="DepartmentSelect" Src="~/DepartmentSelect.ascx" %>
<%@ Register TagPrefix="uc" TagName="MultiCore" Src="~/MultiCore.ascx" %>
<asp:Content ContentPlaceHolderID="MainTabTitlePlaceHolder" runat="server">Settings</asp:Content>
<asp:Content ContentPlaceHolderID="DetailsTabTitlePlaceHolder" runat="server">Report</asp:Content>
<asp:Content ContentPlaceHolderID="SaveTabTitlePlaceHolder" runat="server">Schedule / Save</asp:Content>
<asp:Content ContentPlaceHolderID="TitlePlaceHolder" runat="server"><asp:Label id="TitleLabel" runat="server" /></asp:Content>
<asp:Content ContentPlaceHolderID="MainPlaceHolder" runat="server">
  <asp:TextBox id="cr" runat="server" style="display:none" />
  <asp:Label id="Information" runat="server" />
  <table>
    <tr id="ShowEnableDepart" runat="server"><td><asp:CheckBox id="EnableDepart" runat="server" Text="Enable Organizations" AutoPostBack="true" /></td><td><asp:Button id="DepartOptions" runat="server" Text="Organization Options" /></td></tr>
    <tr id="ShowEnableInc" runat="server"><td><asp:CheckBox id="EnableInc" runat="server" Text="Enable Include/Exclude" AutoPostBack="true" /></td><td><asp:Button id="IncludeOptions" runat="server" Text="Include Options" /></td></tr>
    <tr id="ShowEnableMulti" runat="server"><td><asp:CheckBox id="EnableMulti" runat="server" Text="Enable Multiple Core Options" AutoPostBack="true" /></td><td><asp:Button id="MultiOptions" runat="server" Text="Multiple Core Options" /></td></tr>
  </table>
  <asp:PlaceHolder id="FormWrapper1" runat="server" Visible="false"><h4><asp:Label id="DeptHead" runat="server" /></h4><uc:DepartmentSelect id="Dept" runat="server" /></asp:PlaceHolder>
  <asp:PlaceHolder id="FormWrapper2" runat="server" Visible="false"><uc:IncludeExclude id="InEx" runat="server" /></asp:PlaceHolder>
  <asp:PlaceHolder id="FormWrapper3" runat="server" Visible="false"><h4><asp:Label id="MultiHead" runat="server" /></h4><uc:MultiCore id="MultiCtl" runat="server" /></asp:PlaceHolder>
</asp:Content>
<asp:Content ContentPlaceHolderID="PostBackPlaceHolder" runat="server"><asp:PlaceHolder id="ReportRunPlaceHolder" runat="server" /></asp:Content>
