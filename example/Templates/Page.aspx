<%@ Page Language="C#" %>
<%@ Import Namespace="Microsoft.ContentManagement.Publishing" %>
<%@ Register TagPrefix="vw" Namespace="VelleDor.Web.UI.WebControls" Assembly="VelleDor" %>
<html>
<head><title><%= CmsHttpContext.Current.Posting.DisplayName %></title>
<vw:AccessibilityControl id="accessibilityHead" runat="server" PresentationMode="Head" BaseHref="/VelleDor/accessibility" />
</head>
<body>
<form runat="server">
<vw:AccessibilityControl id="accessibility" runat="server" PresentationMode="Display" />
<h1><%= CmsHttpContext.Current.Posting.DisplayName %></h1>
<% foreach (Placeholder placeholder in CmsHttpContext.Current.Posting.Placeholders) { %>
<div><%= placeholder.Datasource.RawContent %></div>
<% } %>
<!-- #include virtual="/Templates/console.inc" -->
</form>
</body>
</html>
