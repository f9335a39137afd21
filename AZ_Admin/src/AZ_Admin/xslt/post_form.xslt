<?xml version="1.0" encoding="utf-8"?>
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
  <xsl:output method="html" />
  <xsl:template match="/post">
    <xsl:for-each select="//message_list/*"><p class="error"><xsl:value-of select="." /></p></xsl:for-each>
    <form method="post">
      <p>Service area: <xsl:value-of select="//ServiceArea/@displayName" />
        <input type="hidden" name="areaId" value="{//ServiceArea/@areaId}" />
        <a href="#" onclick="window.open('service_list.aspx')">Pick a service area</a></p>
      <p>Posting: <xsl:value-of select="//posting/path" />
        <input type="hidden" name="guidPosting" value="{//posting/guid}" />
        <a href="#" onclick="window.open('posting_list.aspx')">Pick a posting</a></p>
      <p>Name <input name="postName" value="{(//formdata/postName[. != ''])[1]}" /></p>
      <p>Display name <input name="displayName" value="{(//formdata/displayName[. != ''])[1]}" /></p>
      <p>Alt text <input name="altText" value="{(//formdata/altText[. != ''])[1]}" /></p>
      <input type="submit" name="cmdSubmit" value="Save" />
    </form>
  </xsl:template>
</xsl:stylesheet>
