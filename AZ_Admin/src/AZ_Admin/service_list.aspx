<%@ Page Language="C#" AutoEventWireup="false" Inherits="AZ_Admin.service_list" %>
<html>
<head><title>Pick a service area</title><script src="pick.js"></script></head>
<body>
<h1>Pick a service area</h1>
<%= htmlForm %>
</body>
</html>
