<?xml version="1.0" encoding="utf-8"?>
<!-- The comment board's base XSL: a page of comments (DataTable "Comments" rows) as HTML. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
  <xsl:output method="html" omit-xml-declaration="yes" />
  <xsl:template match="/">
    <div class="comments">
      <xsl:for-each select="*/Comments">
        <div class="comment">
          <div class="comment-author">
            <xsl:choose>
              <xsl:when test="string(DiscussionCreatedAccount)"><xsl:value-of select="DiscussionCreatedAccount" /></xsl:when>
              <xsl:otherwise>Anonymous</xsl:otherwise>
            </xsl:choose>
            <xsl:text> </xsl:text>
            <span class="comment-date"><xsl:value-of select="Created" /></span>
          </div>
          <div class="comment-body"><xsl:value-of select="DiscussionBody" /></div>
        </div>
      </xsl:for-each>
    </div>
  </xsl:template>
</xsl:stylesheet>
