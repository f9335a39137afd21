<?xml version="1.0" encoding="utf-8"?>
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
  <xsl:output method="html" />
  <xsl:template match="/service">
    <xsl:for-each select="//message_list/*"><p class="error"><xsl:value-of select="." /></p></xsl:for-each>
    <form method="post">
      <p>Name <input name="serviceName" value="{(//formdata/serviceName[. != ''])[last()]}" /></p>
      <p>Display name <input name="displayName" value="{(//formdata/displayName[. != ''])[last()]}" /></p>
      <p>Link: <xsl:value-of select="(//channel_info/path | //posting/path)[last()]" />
        <input type="hidden" name="guidChannel" value="{(//channel_info | //posting)[last()]/self::channel_info/guid}" />
        <input type="hidden" name="guidPosting" value="{(//channel_info | //posting)[last()]/self::posting/guid}" />
        <a href="#" onclick="window.open('channel_list.aspx')">Pick a channel</a> |
        <a href="#" onclick="window.open('posting_list.aspx')">Pick a posting</a></p>
      <input type="submit" name="cmdSubmit" value="Save" />
    </form>
  </xsl:template>
</xsl:stylesheet>
