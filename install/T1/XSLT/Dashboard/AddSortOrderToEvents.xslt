<?xml version="1.0" encoding="utf-8"?>
<!-- Stamps SortOrderValue on every event: the Order of the legend colour whose Name is the event's value of
     the colour attribute (Series/Colors/@EventAttributeName, default objecttype), else DefaultColorConfigOrder.
     Everything else is copied. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
  <xsl:output method="xml" indent="yes" encoding="utf-8"/>
  <xsl:param name="DefaultColorConfigOrder" select="'2'"/>
  <xsl:variable name="Colors" select="/Calendar/SeriesCollection/Series/Colors"/>
  <xsl:variable name="ColorAttributeName">
    <xsl:choose>
      <xsl:when test="string-length($Colors/@EventAttributeName) &gt; 0"><xsl:value-of select="$Colors/@EventAttributeName"/></xsl:when>
      <xsl:otherwise>objecttype</xsl:otherwise>
    </xsl:choose>
  </xsl:variable>

  <xsl:template match="@* | node()">
    <xsl:copy>
      <xsl:apply-templates select="@* | node()"/>
    </xsl:copy>
  </xsl:template>

  <xsl:template match="Calendar/Events/Event">
    <xsl:variable name="ColorName" select="string(@*[name()=$ColorAttributeName])"/>
    <xsl:variable name="Color" select="$Colors/Attribute[@Name=$ColorName and string-length(@Order) &gt; 0][1]"/>
    <xsl:copy>
      <xsl:apply-templates select="@*[name() != 'SortOrderValue']"/>
      <xsl:attribute name="SortOrderValue">
        <xsl:choose>
          <xsl:when test="$Color"><xsl:value-of select="$Color/@Order"/></xsl:when>
          <xsl:otherwise><xsl:value-of select="$DefaultColorConfigOrder"/></xsl:otherwise>
        </xsl:choose>
      </xsl:attribute>
      <xsl:apply-templates select="node()"/>
    </xsl:copy>
  </xsl:template>
</xsl:stylesheet>
