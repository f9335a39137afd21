<%@ Page Language="C#" AutoEventWireup="false" Inherits="AZ_Admin.channel_list" %>
<html>
<head><title>Pick a channel</title><script src="pick.js"></script></head>
<body>
<h1>Pick a channel</h1>
<asp:Literal id="error" runat="server" />
<ul id="channels"></ul>
<script>
// lists the channels of channel.xml, written by this page, from the home channel <%= homeGuid %>
var request = new XMLHttpRequest();
request.open('GET', 'channel.xml?' + new Date().getTime(), false);
request.send();
var channels = request.responseXML ? request.responseXML.getElementsByTagName('channel') : [];
for (var i = 0; i < channels.length; i++) {
  var item = document.createElement('li');
  var link = document.createElement('a');
  link.href = '#';
  link.setAttribute('onclick', "pick('guidChannel', '" + channels[i].getAttribute('guid') + "', 'guidPosting')");
  link.appendChild(document.createTextNode(channels[i].getAttribute('path')));
  item.appendChild(link);
  document.getElementById('channels').appendChild(item);
}
</script>
</body>
</html>
