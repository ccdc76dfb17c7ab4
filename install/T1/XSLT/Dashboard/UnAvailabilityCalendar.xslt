<?xml version="1.0" encoding="utf-8"?>
<!-- A resource's unavailability (RESOURCEDEF / RESOURCEDEF_UNAVAILABILITY: FROMDATE, TODATE, REASON) as
     calendar events of objecttype UnAvailable, dates yyyy/MM/dd. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
  <xsl:output method="xml" indent="yes" encoding="utf-8"/>

  <xsl:template match="/">
    <Calendar>
      <Events>
        <xsl:for-each select="RESOURCEDEFCOLLECTION/RESOURCEDEF/RESOURCEDEF_UNAVAILABILITY/*">
          <Event id="{UNAVAILABILITYID}" name="{REASON}" type="UnAvailable" objecttype="UnAvailable" resourcedefid="{../../RESOURCEDEFID}">
            <xsl:attribute name="startdate"><xsl:apply-templates select="FROMDATE" mode="Date"/></xsl:attribute>
            <xsl:attribute name="enddate"><xsl:apply-templates select="TODATE" mode="Date"/></xsl:attribute>
          </Event>
        </xsl:for-each>
      </Events>
    </Calendar>
  </xsl:template>

  <xsl:template match="*" mode="Date">
    <xsl:value-of select="concat(YEAR, '/', format-number(MONTH, '00'), '/', format-number(DAY, '00'))"/>
  </xsl:template>
</xsl:stylesheet>
