<%@ Control Language="C#" AutoEventWireup="false" Inherits="DorteRen.Web.ReportAttrPicker3" %>
<asp:Panel id="Panel1" runat="server"><asp:Literal id="AttrName" runat="server" /><br />
  <asp:CheckBoxList id="LBFirst" runat="server" /><asp:CheckBoxList id="LBSecond" runat="server" /><asp:CheckBoxList id="LBThird" runat="server" /></asp:Panel>
<asp:Panel id="Panel2" runat="server"><asp:Literal id="AttrName2" runat="server" /><asp:TextBox id="RAAttributes" runat="server" style="display:none" /></asp:Panel>
<asp:Panel id="Panel3" runat="server"><asp:Literal id="GroupName" runat="server" /><asp:CheckBoxList id="GroupList" runat="server" />
  <asp:Literal id="Compliance" runat="server" /><asp:CheckBoxList id="ComplianceList" runat="server" /></asp:Panel>
