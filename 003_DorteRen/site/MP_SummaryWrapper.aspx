<%@ Page Language="C#" AutoEventWireup="false" MasterPageFile="~/Report_Wrapper.Master" Inherits="DorteRen.Web.MP_SummaryWrapper" %>
<asp:Content ContentPlaceHolderID="MainTabTitlePlaceHolder" runat="server">Search</asp:Content>
<asp:Content ContentPlaceHolderID="DetailsTabTitlePlaceHolder" runat="server">Devices</asp:Content>
<asp:Content ContentPlaceHolderID="SaveTabTitlePlaceHolder" runat="server">Schedule / Save</asp:Content>
<asp:Content ContentPlaceHolderID="TitlePlaceHolder" runat="server"><asp:Label id="TitleLabel" runat="server" /></asp:Content>
<asp:Content ContentPlaceHolderID="MainPlaceHolder" runat="server">
  <p>Find devices where
    <asp:DropDownList id="SearchAttr" runat="server">
      <asp:ListItem Value="Computer.&quot;Display Name&quot;">Display name</asp:ListItem>
      <asp:ListItem Value="Computer.&quot;Login Name&quot;">Login name</asp:ListItem>
      <asp:ListItem Value="Computer.Type">Type</asp:ListItem>
      <asp:ListItem Value="Computer.Network.TCPIP.Address">IP address</asp:ListItem>
    </asp:DropDownList>
    is like <asp:TextBox id="SearchText" runat="server" /> (% matches any text; empty lists every device)</p>
</asp:Content>
<asp:Content ContentPlaceHolderID="PostBackPlaceHolder" runat="server"><asp:PlaceHolder id="ReportRunPlaceHolder" runat="server" /></asp:Content>
