<%@ Page Language="C#" %>
<%@ Register TagPrefix="vd" Namespace="VelleDor.ContentManagement.Publishing.Placeholders" Assembly="VelleDor" %>
<script runat="server">
void Page_Init(object sender, EventArgs e)
{
    promoter.NewsTypes = Server.MapPath("/VelleDor/NewsTypes.xml");
}
</script>
<html>
<head><title>News</title></head>
<body>
<form runat="server">
<vd:NewsPromoter id="promoter" runat="server" PlaceholderToBind="news_xml" />
<!-- #include virtual="/Templates/console.inc" -->
</form>
</body>
</html>
