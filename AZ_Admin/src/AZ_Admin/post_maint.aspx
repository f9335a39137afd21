<%@ Page Language="C#" AutoEventWireup="false" Inherits="AZ_Admin.post_maint" %>
<%@ Register TagPrefix="az" TagName="header" Src="Common/header.ascx" %>
<html>
<head><title>A-Z entries</title></head>
<body>
<az:header runat="server" />
<h1>A-Z entries</h1>
<%= htmlList %>
<p><a href="post_form.aspx">Add an entry</a></p>
</body>
</html>
