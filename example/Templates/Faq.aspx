<%@ Page Language="C#" %>
<%@ Register TagPrefix="vd" Namespace="VelleDor.ContentManagement.Publishing.Placeholders" Assembly="VelleDor" %>
<html>
<head><title>FAQ</title></head>
<body>
<form runat="server">
<vd:FaqControl id="faq" runat="server" PlaceholderToBind="FaqSettings" XsltStylesheetPath="/VelleDor/faq.xslt" />
<!-- #include virtual="/Templates/console.inc" -->
</form>
</body>
</html>
