<%@ Control Language="C#" AutoEventWireup="false" Inherits="DorteRen.Web.ManagerSelect" %>
<asp:ListBox id="ListManagers" runat="server" SelectionMode="Multiple" />
