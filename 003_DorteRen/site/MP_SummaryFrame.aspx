<%@ Page Language="C#" AutoEventWireup="false" Inherits="DorteRen.Web.MP_SummaryFrame" %>
