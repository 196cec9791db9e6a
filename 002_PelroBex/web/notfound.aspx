<%@ Page Language="C#" %>
<html><body><h1>Not found</h1></body></html>
