<%@ Page Language="C#" %>
<% throw new InvalidOperationException("a page failed on purpose"); %>
