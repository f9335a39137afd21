<%@ Application Inherits="AZ_Admin.Global" %>
