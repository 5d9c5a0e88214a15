<?xml version="1.0" encoding="utf-8"?>
<!-- CarouselCBQQueryOverride's item style: one carousel frame per row, padded as the part says. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
  <xsl:param name="CarouselItemLeftPad" select="5" />
  <xsl:param name="CarouselItemRightPad" select="5" />
  <xsl:template match="Row" mode="itemstyle">
    <div class="carousel-item" style="padding-left:{$CarouselItemLeftPad}px;padding-right:{$CarouselItemRightPad}px">
      <xsl:value-of select="@Title" />
    </div>
  </xsl:template>
</xsl:stylesheet>
