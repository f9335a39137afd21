<%@ Page Language="C#" %>
<%@ Register TagPrefix="vw" Namespace="VelleDor.Web.UI.WebControls" Assembly="VelleDor" %>
<%@ Register TagPrefix="vc" Namespace="VelleDor.ContentManagement.WebControls.ConsoleControls" Assembly="VelleDor" %>
<html>
<head><title>A to Z</title>
<vw:MicrositeStylesheet id="style" runat="server" ResourceName="style" DefaultUrl="/styles/site.css" />
</head>
<body>
<vc:AZAdminLink id="azAdmin" runat="server" AdminUrl="/AZ_Admin/section_maint.aspx" />
<vw:MicrositeImage id="logo" runat="server" ResourceName="logo" ImageUrl="/images/default.gif" AlternateText="Logo" />
<vw:AZControl id="az" runat="server" />
</body>
</html>
