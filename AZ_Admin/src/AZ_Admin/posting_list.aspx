<%@ Page Language="C#" AutoEventWireup="false" Inherits="AZ_Admin.posting_list" %>
<html>
<head><title>Pick a posting</title><script src="pick.js"></script></head>
<body>
<h1>Pick a posting</h1>
<asp:Literal id="error" runat="server" />
<form method="post">
<input type="hidden" name="guidChannel" value="<%= guidChannel %>" />
<input type="hidden" name="guidParent" value="<%= guidParent %>" />
<ul id="channels"></ul>
</form>
<%= htmlList %>
<script>
// lists the channels of channel.xml, written by this page, from the home channel <%= homeGuid %>;
// choosing one posts it back to list its postings
var request = new XMLHttpRequest();
request.open('GET', 'channel.xml?' + new Date().getTime(), false);
request.send();
var channels = request.responseXML ? request.responseXML.getElementsByTagName('channel') : [];
for (var i = 0; i < channels.length; i++) {
  var item = document.createElement('li');
  var link = document.createElement('a');
  link.href = '#';
  link.setAttribute('onclick', "var f = document.forms[0]; f.guidChannel.value = '" + channels[i].getAttribute('guid') + "'; f.submit();");
  link.appendChild(document.createTextNode(channels[i].getAttribute('path')));
  item.appendChild(link);
  document.getElementById('channels').appendChild(item);
}
</script>
</body>
</html>
