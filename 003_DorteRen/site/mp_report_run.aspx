<%@ Page Language="C#" AutoEventWireup="false" Inherits="SolneNix.Web.Report_Run" %>
<%@ Register TagPrefix="ex" Namespace="DorteRen.WebControls" Assembly="DorteRen.Web" %>
<!DOCTYPE html>
<html>
<head runat="server"><title>Report</title><link rel="stylesheet" href="report.css" /></head>
<body>
  <form id="RunForm" runat="server">
    <h2><asp:Literal id="ReportTitle" runat="server" /></h2>
    <h3><asp:Literal id="ReportSubTitle" runat="server" /></h3>
    <p><asp:Literal id="DateRunLiteral" runat="server" />: <asp:Literal id="DateRun" runat="server" /> <asp:Literal id="OrgsRun" runat="server" /></p>
    <p><asp:Literal id="NoData" runat="server" /></p>
    <% if (GraphW != "0") { %>
    <%-- A graph report: a bar per label (GraphLabelArray), as long as its count (m_FlashValues), linking to its details (GraphLinks). --%>
    <div id="Graph" style="width:<%= GraphW %>px;height:<%= GraphH %>px;overflow:auto"></div>
    <script type="text/javascript">
      var labels = new Array(), links = new Array();
      <%= GraphLabelArray %><%= GraphLinks %>
      var values = [<%= m_FlashValues %>];
      var max = Math.max.apply(null, values.concat([1])), bars = '';
      for (var i = 0; i < values.length; i++)
        bars += '<div><a href="' + links[i] + '">' + labels[i] + '</a> <span style="display:inline-block;background:#36c;height:12px;width:' +
          Math.round(values[i] * (<%= GraphW %> - 200) / max) + 'px"></span> ' + values[i] + '</div>';
      document.getElementById('Graph').innerHTML = bars;
    </script>
    <% } %>
    <ex:ExpandableGrid id="Grid" runat="server" EnableViewState="false" AutoGenerateColumns="false" CssClass="grid" />
    <p><asp:Literal id="SQLText" runat="server" /></p>
    <p>
      <asp:Button id="ResetFilter" runat="server" Text="Reset filter" />
      <asp:Button id="CreateGroup" runat="server" Text="Create group" />
      <asp:Button id="SaveMe" runat="server" Text="Save" />
      <asp:Button id="ScheduleMe" runat="server" Text="Schedule" />
    </p>
    <div style="display:none">
    <asp:TextBox id="cr" runat="server" />
    <asp:TextBox id="filename" runat="server" />
    <asp:TextBox id="outputType" runat="server" />
    <asp:TextBox id="outputFormat" runat="server" />
    <asp:TextBox id="Emails" runat="server" />
    <asp:TextBox id="EmailFile" runat="server" />
    <asp:TextBox id="ShowAll" runat="server" />
    <asp:TextBox id="ReportNum" runat="server" />
    <asp:TextBox id="SELECT" runat="server" />
    <asp:TextBox id="FROM" runat="server" />
    <asp:TextBox id="WHERE" runat="server" />
    <asp:TextBox id="ORDERBY" runat="server" />
    <asp:TextBox id="HEADERS" runat="server" />
    <asp:TextBox id="TableAlias" runat="server" />
    <asp:TextBox id="ReportType" runat="server" />
    <asp:TextBox id="TableName" runat="server" />
    <asp:TextBox id="Query" runat="server" />
    <asp:TextBox id="IncReportNum" runat="server" />
    <asp:TextBox id="TableAlias2" runat="server" />
    <asp:TextBox id="TableName2" runat="server" />
    <asp:TextBox id="SortCol" runat="server" />
    <asp:TextBox id="SortDir" runat="server" />
    <asp:TextBox id="Filter" runat="server" />
    <asp:TextBox id="Computers" runat="server" />
    <asp:TextBox id="StartDate" runat="server" />
    <asp:TextBox id="EndDate" runat="server" />
    <asp:TextBox id="NumberOp" runat="server" />
    <asp:TextBox id="NumberVal" runat="server" />
    <asp:TextBox id="SpecialSort" runat="server" />
    <asp:TextBox id="ShowMaxOnly" runat="server" />
    <asp:TextBox id="SELECTCOMBO" runat="server" />
    <asp:TextBox id="FROMCOMBO" runat="server" />
    <asp:TextBox id="WHERECOMBO" runat="server" />
    <asp:TextBox id="ORDERBYCOMBO" runat="server" />
    <asp:TextBox id="ACTableName" runat="server" />
    <asp:TextBox id="txtSelectedValues" runat="server" />
    <asp:TextBox id="InExTablename" runat="server" />
    <asp:TextBox id="PickWhere" runat="server" />
    <asp:TextBox id="Manager" runat="server" />
    </div>
  </form>
</body>
</html>
