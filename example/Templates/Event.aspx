<%@ Page Language="C#" %>
<%@ Register TagPrefix="vd" Namespace="VelleDor.ContentManagement.Publishing.Placeholders" Assembly="VelleDor" %>
<html>
<head><title>Event</title></head>
<body>
<form runat="server">
<vd:EventPlaceHolder id="event" runat="server" PlaceholderToBind="Event" CalendarPopUp="/Calendar.aspx" />
<!-- #include virtual="/Templates/console.inc" -->
</form>
</body>
</html>
