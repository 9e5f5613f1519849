<%@ Control Language="C#" AutoEventWireup="false" Inherits="SolneNix.Web.DatePicker" %>
<asp:DropDownList id="ddlMonth" runat="server" /><asp:DropDownList id="ddlDay" runat="server" /><asp:DropDownList id="ddlYear" runat="server" />
<span style="display:none"><asp:TextBox id="TableName" runat="server" /><asp:TextBox id="ColName" runat="server" /><asp:TextBox id="TableNameAC" runat="server" /><asp:TextBox id="ColNameAC" runat="server" /><asp:TextBox id="Op" runat="server" /></span>
