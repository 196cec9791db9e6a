<%@ Page Language="C#" %>
<% Context.Items["_torneniaActionArgs"] = "include"; %>
<html><body><% PelroBex.Util.Http.XssiHelper.Include(Context, "fragment.inc"); %>
<%= PelroBex.Util.Templating.ConditionalDirectiveParser.Parse("<!-- cdp:Frag file=\"fragment.inc\" --> and <!-- cdp:File --> and <!-- cdp:Nothing file=\"x\" -->") %></body></html>
