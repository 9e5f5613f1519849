<%@ Page Language="C#" %>
<%-- Stored report URLs name the report's frame page; the option form is MP_Report_Wrapper.aspx. --%>
<% Response.Redirect("MP_Report_Wrapper.aspx?cr=" + HttpUtility.UrlEncode(Request.QueryString["cr"] ?? "")); %>
