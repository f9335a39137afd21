<%@ Page Language="C#" AutoEventWireup="false" Inherits="AZ_Admin.post" %>
<%@ Register TagPrefix="az" TagName="header" Src="Common/header.ascx" %>
<html>
<head><title>A-Z service area</title></head>
<body>
<az:header runat="server" />
<h1>Service area</h1>
<asp:Literal id="ltrForm" runat="server" />
</body>
</html>
