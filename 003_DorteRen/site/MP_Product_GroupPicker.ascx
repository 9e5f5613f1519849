<%@ Control Language="C#" AutoEventWireup="false" Inherits="DorteRen.Web.GroupProductPicker" %>
<asp:DropDownList id="Groups" runat="server" AutoPostBack="true" /><br /><asp:ListBox id="Products" runat="server" SelectionMode="Multiple" />
