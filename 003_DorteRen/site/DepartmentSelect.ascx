<%@ Control Language="C#" AutoEventWireup="false" Inherits="SolneNix.Web.DepartmentSelect" %>
<asp:Label id="AO_Error" runat="server" CssClass="fail" />
<table>
  <tr><td><asp:Literal id="SelectOrgType" runat="server" /></td><td><asp:DropDownList id="OrgTypes" runat="server" AutoPostBack="true" /></td></tr>
  <tr><td><asp:Literal id="SelectOrgReport" runat="server" /></td><td><asp:PlaceHolder id="LeftTable" runat="server" /></td></tr>
  <tr><td colspan="2"><asp:ListBox id="Operations" runat="server" /><asp:Button id="Delete" runat="server" Text="Delete" /></td></tr>
  <tr><td colspan="2"><asp:Literal id="SelectHowSort" runat="server" /> <asp:CheckBox id="chkMachine" runat="server" /></td></tr>
  <tr><td><asp:Literal id="AvailOptions" runat="server" /><br /><asp:ListBox id="AvailSort" runat="server" /></td>
      <td><asp:Button id="SortAdd" runat="server" Text="&gt;" /><asp:Button id="SortDel" runat="server" Text="&lt;" /></td></tr>
  <tr><td><asp:Literal id="SelectedOptions" runat="server" /><br /><asp:ListBox id="SelectSort" runat="server" /></td>
      <td><asp:Button id="MoveUp" runat="server" Text="Up" /><asp:Button id="MoveDown" runat="server" Text="Down" /></td></tr>
</table>
