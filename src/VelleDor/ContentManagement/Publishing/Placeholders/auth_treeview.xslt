<?xml version="1.0" encoding="utf-8"?>
<!-- The contact picker: channels that open and close with the page's Expand(), and postings
     that the page's insertGuid() picks. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
  <xsl:output method="html" />
  <xsl:template match="/channels">
    <ul><xsl:apply-templates select="channel" /></ul>
  </xsl:template>
  <xsl:template match="channel">
    <li>
      <a href="javascript:Expand('{generate-id()}')"><img id="img{generate-id()}" src="" alt="+" /></a>
      <xsl:value-of select="@name" />
      <span id="{generate-id()}" style="display:none">
        <ul>
          <xsl:for-each select="post | departmentPost">
            <li><a href="javascript:insertGuid('{@guid}', '{selectedPlaceholder}')"><xsl:value-of select="selectedPlaceholder" /></a></li>
          </xsl:for-each>
          <xsl:apply-templates select="channel" />
        </ul>
      </span>
    </li>
  </xsl:template>
</xsl:stylesheet>
