<?xml version="1.0" encoding="utf-8"?>
<!-- Standard holidays (STDHOLIDAYS: STDHOLIDAYSID, COUNTRY, FROMDATE, TODATE, REASON) as calendar events of
     objecttype Holiday, dates yyyy/MM/dd. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
  <xsl:output method="xml" indent="yes" encoding="utf-8"/>
  <xsl:param name="ParamSortOrderValue" select="'1'"/>

  <xsl:template match="/">
    <Calendar>
      <Events>
        <xsl:for-each select="STDHOLIDAYSCOLLECTION/STDHOLIDAYS">
          <Event id="{STDHOLIDAYSID}" name="{REASON}" type="Holiday" objecttype="Holiday" country="{COUNTRY}" SortOrderValue="{$ParamSortOrderValue}">
            <xsl:attribute name="startdate"><xsl:apply-templates select="FROMDATE" mode="Date"/></xsl:attribute>
            <xsl:attribute name="enddate">
              <xsl:choose>
                <xsl:when test="TODATE/YEAR"><xsl:apply-templates select="TODATE" mode="Date"/></xsl:when>
                <xsl:otherwise><xsl:apply-templates select="FROMDATE" mode="Date"/></xsl:otherwise>
              </xsl:choose>
            </xsl:attribute>
          </Event>
        </xsl:for-each>
      </Events>
    </Calendar>
  </xsl:template>

  <xsl:template match="*" mode="Date">
    <xsl:value-of select="concat(YEAR, '/', format-number(MONTH, '00'), '/', format-number(DAY, '00'))"/>
  </xsl:template>
</xsl:stylesheet>
