<%@ Control Language="C#" AutoEventWireup="false" Inherits="DorteRen.Web.MultiCore" %>
<asp:Literal id="UseCores" runat="server" /><br /><asp:ListBox id="CoreList" runat="server" SelectionMode="Multiple" />
