<?xml version="1.0" encoding="utf-8"?>
<!-- The page's contact: the values of the placeholders ticked in presentationSettings, and a
     link to the contact's page. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
  <xsl:output method="html" />
  <xsl:template match="/*">
    <xsl:variable name="settings" select="presentationSettings" />
    <table class="{$settings/@presTableClass}">
      <tr><td class="{$settings/@presTitleClass}"><xsl:value-of select="$settings/@controlTitle" /></td></tr>
      <xsl:for-each select="post/placeholder">
        <xsl:variable name="name" select="@name" />
        <xsl:if test="$settings/@*[name() = $name] = 'True'">
          <tr><td class="{$settings/@presDetailsClass}"><xsl:value-of select="value" /></td></tr>
        </xsl:if>
      </xsl:for-each>
      <tr><td><a href="{post/@url}"><xsl:value-of select="$settings/@linkText" /><xsl:text> </xsl:text><xsl:value-of select="$settings/@linkSymbol" /></a></td></tr>
    </table>
  </xsl:template>
</xsl:stylesheet>
