<?xml version="1.0" encoding="utf-8"?>
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
  <xsl:output method="html" />
  <xsl:template match="/data">
    <table>
      <tr><th>Name</th><th>Display name</th><th></th></tr>
      <xsl:for-each select="ServiceArea">
        <tr>
          <td><a href="post.aspx?id={@areaId}"><xsl:value-of select="@serviceName" /></a></td>
          <td><xsl:value-of select="@displayName" /></td>
          <td><form method="post" action="section_maint.aspx"><input type="hidden" name="areaId" value="{@areaId}" /><input type="submit" value="Delete" /></form></td>
        </tr>
      </xsl:for-each>
    </table>
  </xsl:template>
</xsl:stylesheet>
