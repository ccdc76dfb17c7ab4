<?xml version="1.0" encoding="utf-8"?>
<!-- A resource's allocations to marketing activities (RESOURCEDEF / RESOURCEDEFALLOCATION: FROMDATE, TODATE,
     PERCENTAGEALLOCATION / MARKETINGACTIVITY_ALLOCATION: NAME, ACTIVITYPATH, STATUS, ACTIVITYTYPE) as calendar
     events of objecttype Allocation, dates yyyy/MM/dd. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
  <xsl:output method="xml" indent="yes" encoding="utf-8"/>

  <xsl:template match="/">
    <Calendar>
      <Events>
        <xsl:for-each select="RESOURCEDEFCOLLECTION/RESOURCEDEF/RESOURCEDEFALLOCATION/*">
          <xsl:variable name="Activity" select="MARKETINGACTIVITY_ALLOCATION/*[1]"/>
          <Event id="{*[substring(name(), string-length(name()) - 1) = 'ID' and not(*)][1]}" name="{$Activity/NAME}" type="Allocation" objecttype="Allocation"
                 activitypath="{$Activity/ACTIVITYPATH}" activitytype="{$Activity/ACTIVITYTYPE}" status="{$Activity/STATUS}"
                 percentageallocation="{PERCENTAGEALLOCATION}">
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
