<%@ Page Language="C#" %>
<%@ Import Namespace="PelroBex.Util" %>
<html>
<head><title>Exceptions</title></head>
<body style="font-family: Arial, sans-serif; font-size: 10pt">
<h2>Recent exceptions (<%= ExceptionStack.Instance().Count %> of <%= ExceptionStack.Instance().Ceiling %>)</h2>
<table cellpadding="2" cellspacing="0" border="1">
<tr><th>When</th><th>Exception</th></tr>
<% foreach (ExceptionEvent ev in ExceptionStack.Instance().Events) { %>
<tr><td><%= ev.DateTime %></td><td><pre><%= HttpUtility.HtmlEncode(ev.Exception.ToString()) %></pre></td></tr>
<% } %>
</table>
</body>
</html>
