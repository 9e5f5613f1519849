<%@ Control Language="C#" AutoEventWireup="true" Inherits="DorteRen.Web.ChildGrid" %>
<asp:DataGrid id="DetailGrid" runat="server" OnDataBinding="DetailGrid_DataBinding" OnItemDataBound="DetailGrid_ItemDataBound" />
