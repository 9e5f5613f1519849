<%@ Page Language="C#" AutoEventWireup="false" Inherits="DorteRen.ERP.Report_Wrapper_Frame2" %>
