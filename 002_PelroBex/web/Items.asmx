<%@ WebService Language="C#" Class="Example.ItemService, PelroBexExample" %>
