<%@ Control Language="C#" AutoEventWireup="false" Inherits="AZ_Admin.Common.header" %>
<p><a href="section_maint.aspx">Service areas</a> | <a href="post_maint.aspx">A-Z entries</a></p>
