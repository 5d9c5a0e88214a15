<?xml version="1.0" encoding="utf-8"?>
<!-- CBQQueryOverride's item style: a row's title, then its other view fields. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
  <xsl:template match="Row" mode="itemstyle">
    <div class="cbq-item">
      <span class="cbq-title"><xsl:value-of select="@Title" /></span>
      <xsl:for-each select="@*[not(name() = 'Title' or name() = 'ID' or name() = 'ListId' or name() = 'WebId')]">
        <xsl:text> </xsl:text><span class="cbq-field-{name()}"><xsl:value-of select="." /></span>
      </xsl:for-each>
    </div>
  </xsl:template>
</xsl:stylesheet>
