<%@ Page Language="C#" AutoEventWireup="false" Inherits="AZ_Admin.section_maint" %>
<%@ Register TagPrefix="az" TagName="header" Src="Common/header.ascx" %>
<html>
<head><title>A-Z service areas</title></head>
<body>
<az:header runat="server" />
<h1>Service areas</h1>
<%= htmlServiceList %>
<p><a href="post.aspx">Add a service area</a></p>
</body>
</html>
