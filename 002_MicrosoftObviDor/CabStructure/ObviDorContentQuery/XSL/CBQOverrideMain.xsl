<?xml version="1.0" encoding="utf-8"?>
<!-- CBQQueryOverride's main style sheet: each row through the item style; with paging on, a link to
     each page that sets the part's page key (<qualifier>pg) in the address (cbqGoToPage, CarouselClass.js). -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
  <xsl:output method="html" omit-xml-declaration="yes" />
  <xsl:param name="EnablePaging" select="'False'" />
  <xsl:param name="TotalRecords" select="0" />
  <xsl:param name="PageSize" select="0" />
  <xsl:param name="PagingContainerID" />
  <xsl:param name="CBQQualifier" />
  <xsl:param name="PageIndex" select="1" />
  <xsl:template match="/">
    <div class="cbq-override">
      <xsl:apply-templates select="/dsQueryResponse/Rows/Row" mode="itemstyle" />
      <xsl:if test="translate($EnablePaging, 'TRUE', 'true') = 'true' and $PageSize &gt; 0">
        <div class="cbq-paging" id="{$PagingContainerID}" title="{$TotalRecords}">
          <xsl:call-template name="page">
            <xsl:with-param name="n" select="1" />
          </xsl:call-template>
        </div>
      </xsl:if>
    </div>
  </xsl:template>
  <xsl:template name="page">
    <xsl:param name="n" />
    <xsl:if test="$n &lt;= ceiling($TotalRecords div $PageSize)">
      <xsl:choose>
        <xsl:when test="$n = $PageIndex"><span class="cbq-page-current"><xsl:value-of select="$n" /></span></xsl:when>
        <xsl:otherwise><a class="cbq-page" href="javascript:cbqGoToPage('{$CBQQualifier}pg', {$n});"><xsl:value-of select="$n" /></a></xsl:otherwise>
      </xsl:choose>
      <xsl:text> </xsl:text>
      <xsl:call-template name="page">
        <xsl:with-param name="n" select="$n + 1" />
      </xsl:call-template>
    </xsl:if>
  </xsl:template>
</xsl:stylesheet>
