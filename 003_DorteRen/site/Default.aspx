<%@ Page Language="C#" %>
<% Response.Redirect("Report_List.aspx"); %>
