<?xml version="1.0" encoding="utf-8"?>
<!-- The default A to Z list: service areas and entries together, by the first letter of their
     display names, each linked to its CMS page. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
  <xsl:output method="html" />
  <xsl:variable name="lower" select="'abcdefghijklmnopqrstuvwxyz'" />
  <xsl:variable name="upper" select="'ABCDEFGHIJKLMNOPQRSTUVWXYZ'" />
  <xsl:key name="letter" match="ServiceArea | Post" use="translate(substring(@displayName, 1, 1), 'abcdefghijklmnopqrstuvwxyz', 'ABCDEFGHIJKLMNOPQRSTUVWXYZ')" />
  <xsl:template match="/az_list">
    <div class="az">
      <xsl:for-each select="data/*[count(. | key('letter', translate(substring(@displayName, 1, 1), $lower, $upper))[1]) = 1]">
        <xsl:sort select="translate(@displayName, $lower, $upper)" />
        <xsl:variable name="letter" select="translate(substring(@displayName, 1, 1), $lower, $upper)" />
        <h3><xsl:value-of select="$letter" /></h3>
        <ul>
          <xsl:for-each select="key('letter', $letter)">
            <xsl:sort select="translate(@displayName, $lower, $upper)" />
            <li><a href="{@cmsUrl}" title="{@altText}"><xsl:value-of select="@displayName" /></a></li>
          </xsl:for-each>
        </ul>
      </xsl:for-each>
    </div>
  </xsl:template>
</xsl:stylesheet>
