<%@ Page Language="C#" AutoEventWireup="false" Inherits="SolneNix.Web.Report_Schedule" %>
<%@ Register TagPrefix="uc" TagName="TimePicker" Src="TimePicker.ascx" %>
<!DOCTYPE html>
<html>
<head><title>Schedule report</title><link rel="stylesheet" href="report.css" /></head>
<body>
  <form id="ScheduleForm" runat="server">
    <h2><asp:Literal id="ltlSubTitle" runat="server" /></h2>
    <p><asp:RadioButton id="NewReport" runat="server" GroupName="SaveAs" AutoPostBack="true" /> <asp:TextBox id="ReportName" runat="server" /><br />
       <asp:RadioButton id="UpdateReport" runat="server" GroupName="SaveAs" AutoPostBack="true" /> <asp:ListBox id="ReportList" runat="server" Rows="1" /></p>
    <p><asp:Literal id="ltlDescription" runat="server" /> <asp:TextBox id="Description" runat="server" /></p>
    <p><asp:Literal id="InfoOnly" runat="server" /> <asp:Literal id="ltlURL" runat="server" /> <asp:TextBox id="URL" runat="server" Columns="60" /></p>
    <p><asp:Literal id="SaveAs1" runat="server" /> <asp:TextBox id="FileName" runat="server" /> <asp:Literal id="FileInfo" runat="server" /></p>
    <p><asp:Literal id="SaveOutput" runat="server" />
       <asp:RadioButton id="HTML" runat="server" GroupName="Format" Text="HTML" /> <asp:RadioButton id="CSV" runat="server" GroupName="Format" Text="CSV" />
       <asp:RadioButton id="XML" runat="server" GroupName="Format" Text="XML" /> <asp:RadioButton id="EXCEL" runat="server" GroupName="Format" Text="Excel" /></p>
    <table id="EmailTable" runat="server">
      <tr><td id="EmailText" runat="server" colspan="2"></td></tr>
      <tr><td><asp:Literal id="ltlEmailTo" runat="server" /></td><td><asp:TextBox id="EmailTo" runat="server" /></td></tr>
      <tr><td><asp:Literal id="ltlEmailCc" runat="server" /></td><td><asp:TextBox id="EmailCc" runat="server" /></td></tr>
      <tr><td><asp:Literal id="ltlEmailBcc" runat="server" /></td><td><asp:TextBox id="EmailBcc" runat="server" /></td></tr>
      <tr><td><asp:Literal id="EmailSubject" runat="server" /></td><td><asp:TextBox id="EmailSubjectTextBox" runat="server" Columns="60" /></td></tr>
      <tr><td><asp:Literal id="EmailBody" runat="server" /> <asp:Literal id="Optional" runat="server" /></td><td><asp:TextBox id="EmailBodyTextBox" runat="server" TextMode="MultiLine" Columns="60" /></td></tr>
      <tr><td></td><td><asp:RadioButton id="Link" runat="server" GroupName="EmailType" /> <asp:RadioButton id="File" runat="server" GroupName="EmailType" /></td></tr>
    </table>
    <table id="TimeTable" runat="server">
      <tr><td id="StartTime" runat="server"></td><td><asp:RadioButton id="StartNow" runat="server" GroupName="Start" /> <asp:RadioButton id="StartLater" runat="server" GroupName="Start" /></td></tr>
      <tr><td id="tdDate" runat="server"></td><td><asp:Calendar id="Calendar1" runat="server" /></td></tr>
      <tr><td id="tdTime" runat="server"></td><td><uc:TimePicker id="tpTime" runat="server" /></td></tr>
      <tr><td><asp:Literal id="ltlReschedule" runat="server" /></td><td><asp:DropDownList id="DistEvery" runat="server">
        <asp:ListItem Value="0" Text="Never" /><asp:ListItem Value="1" Text="Hourly" /><asp:ListItem Value="2" Text="Daily" />
        <asp:ListItem Value="3" Text="Weekly" /><asp:ListItem Value="4" Text="Monthly" /></asp:DropDownList></td></tr>
    </table>
    <table id="RetryTable" runat="server">
      <tr><td id="tdRetry" runat="server"></td><td><asp:DropDownList id="DistRetry" runat="server">
        <asp:ListItem Value="0" /><asp:ListItem Value="1" /><asp:ListItem Value="2" /><asp:ListItem Value="3" /></asp:DropDownList> <asp:Literal id="RetryTimes" runat="server" /></td></tr>
    </table>
    <div style="display:none"><asp:TextBox id="Options" runat="server" /><asp:TextBox id="Operation" runat="server" /><asp:TextBox id="View" runat="server" />
      <asp:HiddenField id="FilterColumnHiddenField" runat="server" /><asp:HiddenField id="FilterValueHiddenField" runat="server" /></div>
    <p><asp:Button id="Submit" runat="server" /></p>
  </form>
</body>
</html>
