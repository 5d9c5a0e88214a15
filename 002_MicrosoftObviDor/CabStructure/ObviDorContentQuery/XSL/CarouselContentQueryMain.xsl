<?xml version="1.0" encoding="utf-8"?>
<!-- CarouselCBQQueryOverride's main style sheet: the rows in the carousel's div, its previous/next
     links, and the script that runs it (CarouselClass, CarouselClass.js) with the part's settings. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
  <xsl:output method="html" omit-xml-declaration="yes" />
  <xsl:param name="NumSize" select="3" />
  <xsl:param name="ScrollSpeed" select="3" />
  <xsl:param name="Easing" select="4" />
  <xsl:param name="ScrollType" select="3" />
  <xsl:param name="divId" />
  <xsl:param name="AutoScrollTimer" select="3500" />
  <xsl:param name="CarouselHeight" select="400" />
  <xsl:param name="CarouselWidth" select="454" />
  <xsl:param name="RandomAutoStart" select="1" />
  <xsl:template match="/">
    <div class="carousel">
      <a class="carousel-prev" href="javascript:carousel{$divId}.move(-1);">&lt;</a>
      <div id="{$divId}" class="carousel-items" style="width:{$CarouselWidth}px;height:{$CarouselHeight}px;overflow:hidden">
        <xsl:apply-templates select="/dsQueryResponse/Rows/Row" mode="itemstyle" />
      </div>
      <a class="carousel-next" href="javascript:carousel{$divId}.move(1);">&gt;</a>
      <script type="text/javascript">var carousel<xsl:value-of select="$divId" /> = new CarouselClass('<xsl:value-of select="$divId" />', <xsl:value-of select="concat($NumSize, ', ', $ScrollSpeed, ', ', $Easing, ', ', $ScrollType, ', ', $AutoScrollTimer, ', ', $RandomAutoStart)" />);</script>
    </div>
  </xsl:template>
</xsl:stylesheet>
