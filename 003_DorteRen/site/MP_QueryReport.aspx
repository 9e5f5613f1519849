<%@ Page Language="C#" AutoEventWireup="false" Inherits="DorteRen.Web.MP_QueryReport" %>
<!DOCTYPE html>
<html>
<head runat="server"><title><asp:Literal id="PageTitle" runat="server" /></title><link rel="stylesheet" href="report.css" />
<script>
// A count links to its devices: the cell's query, columns and hex-coded SQL go to the drill-down page.
function submitform(query, columns, sqlField) {
  var f = document.getElementById('detail');
  f.Query.value = query; f.Columns.value = columns;
  f.SQL.value = decodeURIComponent(document.getElementsByName(sqlField)[0].value.replace(/\+/g, ' '));
  f.submit();
}
</script></head>
<body>
  <form id="MainForm" runat="server">
    <img src="<%= Logo %>" alt="" />
    <h2><asp:Literal id="ReportTitle" runat="server" /></h2>
    <h3><asp:Literal id="ReportSubTitle" runat="server" /></h3>
    <p><asp:Literal id="DateRunHeader" runat="server" Text="Report run on " /><asp:Literal id="DateRun" runat="server" /><br />
       <asp:Literal id="OrgsRun" runat="server" /> <asp:Literal id="Cores" runat="server" /></p>
    <p class="fail"><asp:Literal id="ErrMsg" runat="server" /></p>
    <asp:DataGrid id="Grid" runat="server" AutoGenerateColumns="false" CssClass="grid" OnItemCreated="Grid_ItemCreated">
      <Columns><asp:TemplateColumn><ItemTemplate><%# ((System.Data.DataRowView)Container.DataItem)[0] %></ItemTemplate></asp:TemplateColumn></Columns>
    </asp:DataGrid>
    <asp:Literal id="SQLText" runat="server" Visible="false" />
  </form>
  <form id="detail" method="post" action="MP_QueryDetail.aspx">
    <input type="hidden" name="Query" /><input type="hidden" name="Columns" /><input type="hidden" name="SQL" />
  </form>
</body>
</html>
