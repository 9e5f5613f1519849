<%@ Page Language="C#" AutoEventWireup="false" Inherits="SolneNix.Web.Report_Exec" %>
