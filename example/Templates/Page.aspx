<%@ Page Language="C#" %>
<%@ Import Namespace="Microsoft.ContentManagement.Publishing" %>
<html>
<head><title><%= CmsHttpContext.Current.Posting.DisplayName %></title></head>
<body>
<form runat="server">
<h1><%= CmsHttpContext.Current.Posting.DisplayName %></h1>
<% foreach (Placeholder placeholder in CmsHttpContext.Current.Posting.Placeholders) { %>
<div><%= placeholder.Datasource.RawContent %></div>
<% } %>
<!-- #include virtual="/Templates/console.inc" -->
</form>
</body>
</html>
