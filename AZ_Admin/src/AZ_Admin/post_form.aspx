<%@ Page Language="C#" AutoEventWireup="false" Inherits="AZ_Admin.post_form" %>
<%@ Register TagPrefix="az" TagName="header" Src="Common/header.ascx" %>
<html>
<head><title>A-Z entry</title></head>
<body>
<az:header runat="server" />
<h1>A-Z entry</h1>
<%= htmlForm %>
</body>
</html>
