<%@ Page Language="C#" %>
<%@ Register TagPrefix="vd" Namespace="VelleDor.ContentManagement.Publishing.ServerControl" Assembly="VelleDor" %>
<html>
<head><title>Events</title></head>
<body>
<vd:EventServerControl id="events" runat="server" />
</body>
</html>
