<%@ Page Language="C#" %>
<script runat="server">
// The calendar pop-up: writes the picked date into the opener's input named by ?src= (or
// the input whose id ends as it does), in a form that any culture parses.
void Pick(object sender, EventArgs e)
{
    string src = HttpUtility.JavaScriptStringEncode(Request.QueryString["src"]);
    picked.Text = "<script>var d = window.opener.document; var box = d.getElementById('" + src + "') || d.querySelector('input[id$=\"" + src.Substring(src.LastIndexOf('_') + 1)
        + "\"]'); box.value = '" + calendar.SelectedDate.ToString("yyyy-MM-dd") + "'; window.close();</" + "script>";
}
</script>
<html>
<head><title>Pick a date</title></head>
<body>
<form runat="server">
<asp:Calendar id="calendar" runat="server" OnSelectionChanged="Pick" />
<asp:Literal id="picked" runat="server" />
</form>
</body>
</html>
