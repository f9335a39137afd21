<?xml version="1.0" encoding="utf-8"?>
<!-- The approved stories (PostingList) or an RSS feed's items, as a list of headlines. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
  <xsl:output method="html" />
  <xsl:template match="/PostingList">
    <ul class="news">
      <xsl:for-each select="Posting">
        <li class="{xslName}">
          <a href="{postingUrl}"><xsl:value-of select="news_title" /></a>
          <xsl:if test="news_image != ''"><img src="{news_image}" alt="{news_image_alt}" /></xsl:if>
          <p><xsl:value-of select="news_summary" /></p>
        </li>
      </xsl:for-each>
    </ul>
  </xsl:template>
  <xsl:template match="/rss">
    <ul class="news">
      <xsl:for-each select="channel/item">
        <li><a href="{link}"><xsl:value-of select="title" /></a><p><xsl:value-of select="description" /></p></li>
      </xsl:for-each>
    </ul>
  </xsl:template>
</xsl:stylesheet>
