<?xml version="1.0" encoding="utf-8"?>
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
  <xsl:output method="html" />
  <xsl:template match="/data">
    <table>
      <tr><th>Name</th><th>Display name</th><th></th></tr>
      <xsl:for-each select="Post">
        <tr>
          <td><a href="post_form.aspx?id={@postId}"><xsl:value-of select="@postName" /></a></td>
          <td><xsl:value-of select="@displayName" /></td>
          <td><form method="post" action="post_maint.aspx"><input type="hidden" name="postId" value="{@postId}" /><input type="submit" value="Delete" /></form></td>
        </tr>
      </xsl:for-each>
    </table>
  </xsl:template>
</xsl:stylesheet>
