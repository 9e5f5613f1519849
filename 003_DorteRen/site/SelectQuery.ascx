<%@ Control Language="C#" AutoEventWireup="false" Inherits="SolneNix.Web.SelectQuery" %>
<asp:CheckBox id="EnableQuery" runat="server" AutoPostBack="true" /> <asp:DropDownList id="QueryList" runat="server" />
