<%@ Page Language="C#" %>
<%@ Register TagPrefix="vd" Namespace="VelleDor.ContentManagement.Publishing.Placeholders" Assembly="VelleDor" %>
<html>
<head><title>Nearest</title></head>
<body>
<form runat="server">
<vd:NearestPlaceholderExample id="nearest" runat="server" PlaceholderToBind="Nearest" MapImageUrl="/Map.aspx" />
<!-- #include virtual="/Templates/console.inc" -->
</form>
</body>
</html>
