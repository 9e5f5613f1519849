<%@ Control Language="C#" AutoEventWireup="false" Inherits="SolneNix.Web.TimePicker" %>
<asp:DropDownList id="Hours" runat="server" />:<asp:DropDownList id="Min" runat="server" /><asp:DropDownList id="AMPM" runat="server" />
