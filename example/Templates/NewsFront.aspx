<%@ Page Language="C#" %>
<%@ Register TagPrefix="vd" Namespace="VelleDor.ContentManagement.Publishing.Placeholders" Assembly="VelleDor" %>
<script runat="server">
void Page_Init(object sender, EventArgs e)
{
    approver.NewsTypes = Server.MapPath("/VelleDor/NewsTypes.xml");
    approver.RssOutputFolder = Server.MapPath("/App_Data");
}
</script>
<html>
<head><title>News</title></head>
<body>
<form runat="server">
<vd:NewsApprover id="approver" runat="server" PlaceholderToBind="news_xml" NavigationType="FrontPage" StyleSheet="/VelleDor/news.xslt"
  GenerateRSSFile="true" RSSTransformXslPath="/VelleDor/RSSGeneration.xsl" RssOutputFileName="news.xml" />
<!-- #include virtual="/Templates/console.inc" -->
</form>
</body>
</html>
