<%@ Page Language="C#" %>
<html><body><h1>PelroBex example</h1><p>Bootstrap: <%= PelroBex.Util.Cache.Cache.Instance((PelroBex.Data.CachingBroker)Example.ItemService.Instance(typeof(Example.ItemService), "Default")).Ceiling %></p></body></html>
