<%@ Control Language="C#" AutoEventWireup="false" Inherits="DorteRen.Web.ReportAttrPicker2" %>
<table><tr><td><asp:Literal id="AttrName" runat="server" /><br /><asp:CheckBoxList id="ListOneCheckBoxList" runat="server" /></td>
<td><asp:Literal id="AttrName2" runat="server" /><br /><asp:CheckBoxList id="ListValuesCheckBoxList" runat="server" /></td></tr></table>
<asp:TextBox id="RAAttributes" runat="server" style="display:none" />
