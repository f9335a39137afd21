<?xml version="1.0" encoding="utf-8"?>
<!-- The FAQ list: each channel's postings, linked, with the values of their placeholders. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
  <xsl:output method="html" />
  <xsl:template match="/">
    <xsl:for-each select="//channel">
      <h3><xsl:value-of select="@name" /></h3>
      <ul class="faq">
        <xsl:for-each select="post">
          <li>
            <a href="{@url}"><xsl:value-of select="@displayname" /></a>
            <xsl:for-each select="placeholder">
              <div class="{name}"><xsl:copy-of select="value/node()" /></div>
            </xsl:for-each>
          </li>
        </xsl:for-each>
      </ul>
    </xsl:for-each>
  </xsl:template>
</xsl:stylesheet>
