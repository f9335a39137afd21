<?xml version="1.0" encoding="utf-8"?>
<!-- The selected links: the list's title, then each link with its description. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
  <xsl:output method="html" />
  <xsl:template match="/items">
    <div class="affinity">
      <h3><xsl:value-of select="@title" /></h3>
      <ul>
        <xsl:for-each select="affinity_item">
          <li><a href="{url}" target="{target}" title="{description}"><xsl:value-of select="display_text" /></a></li>
        </xsl:for-each>
      </ul>
    </div>
  </xsl:template>
</xsl:stylesheet>
