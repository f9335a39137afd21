<?xml version="1.0" encoding="utf-8"?>
<!-- The approved stories (PostingList) as an RSS 2.0 feed. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
  <xsl:output method="xml" />
  <xsl:template match="/PostingList">
    <rss version="2.0">
      <channel>
        <title>News</title>
        <link>/</link>
        <description>The approved news stories</description>
        <xsl:for-each select="Posting">
          <item>
            <title><xsl:value-of select="news_title" /></title>
            <link><xsl:value-of select="postingUrl" /></link>
            <description><xsl:value-of select="news_summary" /></description>
            <guid isPermaLink="false"><xsl:value-of select="guidPosting" /></guid>
          </item>
        </xsl:for-each>
      </channel>
    </rss>
  </xsl:template>
</xsl:stylesheet>
