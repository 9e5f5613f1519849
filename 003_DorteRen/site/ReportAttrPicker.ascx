<%@ Control Language="C#" AutoEventWireup="false" Inherits="DorteRen.Web.ReportAttrPicker" %>
<table><tr><td><asp:ListBox id="ListAttributes" runat="server" AutoPostBack="true" /></td><td><asp:CheckBoxList id="ListValuesCheckBoxList" runat="server" /></td></tr></table>
