<%@ Page Language="C#" %>
<% Example.Item item = (Example.Item)Context.Items["item"]; %>
<html><body><h1>Item <%= item.Id %></h1><p><%= HttpUtility.HtmlEncode(item.Name) %> (<%= item.Quantity %>)</p></body></html>
