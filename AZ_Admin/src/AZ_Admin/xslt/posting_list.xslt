<?xml version="1.0" encoding="utf-8"?>
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
  <xsl:output method="html" />
  <xsl:template match="/posting_form">
    <ul>
      <xsl:for-each select="posting_list/posting">
        <li><a href="#" onclick="pick('guidPosting', '{guid}', 'guidChannel')"><xsl:value-of select="path" /></a></li>
      </xsl:for-each>
    </ul>
  </xsl:template>
</xsl:stylesheet>
