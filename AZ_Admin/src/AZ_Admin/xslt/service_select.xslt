<?xml version="1.0" encoding="utf-8"?>
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
  <xsl:output method="html" />
  <xsl:template match="/data">
    <ul>
      <xsl:for-each select="ServiceArea">
        <li><a href="#" onclick="pick('areaId', '{@areaId}')"><xsl:value-of select="@displayName" /></a></li>
      </xsl:for-each>
    </ul>
  </xsl:template>
</xsl:stylesheet>
