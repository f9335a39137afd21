<%@ Page Language="C#" AutoEventWireup="false" Inherits="AZ_Admin.WebForm1" %>
<html>
<head><title>WebForm1</title></head>
<body>
</body>
</html>
