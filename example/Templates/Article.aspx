<%@ Page Language="C#" %>
<%@ Register TagPrefix="vd" Namespace="VelleDor.ContentManagement.Publishing.Placeholders" Assembly="VelleDor" %>
<script runat="server">
void Page_Init(object sender, EventArgs e)
{
    links.XmlDataFile = Server.MapPath("/VelleDor/affinity.xml");
    metadata.ConfigFile = Server.MapPath("/VelleDor/metadata.xml");
}
</script>
<html>
<head><title>Article</title><asp:Literal id="metaTags" runat="server" /></head>
<body>
<form runat="server">
<vd:MetadataPlaceHolder id="metadata" runat="server" PlaceholderToBind="Metadata" ControlToBind="metaTags" />
<vd:AffinitySelector id="links" runat="server" PlaceholderToBind="Links" XsltStylesheet="/VelleDor/affinity.xslt" />
<!-- #include virtual="/Templates/console.inc" -->
</form>
</body>
</html>
