<?xml version="1.0" encoding="utf-8"?>
<!-- Orders the events by SortOrderValue (as a number), then start date, then name. Everything else is copied. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
  <xsl:output method="xml" indent="yes" encoding="utf-8"/>

  <xsl:template match="@* | node()">
    <xsl:copy>
      <xsl:apply-templates select="@* | node()"/>
    </xsl:copy>
  </xsl:template>

  <xsl:template match="Calendar/Events">
    <xsl:copy>
      <xsl:apply-templates select="@*"/>
      <xsl:apply-templates select="Event">
        <xsl:sort select="@SortOrderValue" data-type="number" order="ascending"/>
        <xsl:sort select="translate(@startdate, '/', '')" data-type="number" order="ascending"/>
        <xsl:sort select="@name" data-type="text" order="ascending"/>
      </xsl:apply-templates>
      <xsl:apply-templates select="node()[not(self::Event)]"/>
    </xsl:copy>
  </xsl:template>
</xsl:stylesheet>
