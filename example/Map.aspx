<%@ Page Language="C#" %>
<%@ Import Namespace="VelleDor.ContentManagement.Publishing.Placeholders" %>
<script runat="server">
// The map image of the visitor's last nearest-places search, kept in the session.
void Page_Load(object sender, EventArgs e)
{
    Response.ContentType = NearestMapPointProvider.MapImageMimeType;
    Response.BinaryWrite(NearestMapPointProvider.MapImageBits);
    Response.End();
}
</script>
