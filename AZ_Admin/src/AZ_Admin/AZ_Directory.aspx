<%@ Page Language="C#" AutoEventWireup="false" Inherits="AZ_Admin.AZ_Directory" %>
<%@ Register TagPrefix="az" TagName="header" Src="Common/header.ascx" %>
<html>
<head><title>A-Z directory admin</title></head>
<body>
<az:header runat="server" />
<h1>A-Z directory admin</h1>
</body>
</html>
