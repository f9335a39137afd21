<%@ Page Language="C#" %>
<%@ Register TagPrefix="vd" Namespace="VelleDor.ContentManagement.Publishing.Placeholders" Assembly="VelleDor" %>
<html>
<head><title>Contact</title></head>
<body>
<form runat="server">
<vd:ContactSelector id="contact" runat="server" PlaceholderToBind="Contact" StartChannelPath="/Channels/contacts"
  XSLPathAuthoringTreeview="/VelleDor/auth_treeview.xslt" XSLPathPresentation="/VelleDor/contact_presentation.xslt" />
<!-- #include virtual="/Templates/console.inc" -->
</form>
</body>
</html>
