<%@ Page Language="C#" %>
<%@ Register TagPrefix="vd" Namespace="VelleDor.ContentManagement.Publishing.Placeholders" Assembly="VelleDor" %>
<html>
<head><title>Publishing tasks</title></head>
<body>
<form runat="server">
<vd:PublishingTaskAction id="tasks" runat="server" />
</form>
</body>
</html>
