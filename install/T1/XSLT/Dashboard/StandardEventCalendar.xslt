<?xml version="1.0" encoding="utf-8"?>
<!-- Marketing events (MARKETINGEVENT: MARKETINGEVENTID, EVENTNAME, EVENTDESCRIPTION, EVENTSTARTDATE,
     EVENTENDDATE, EVENTTYPE, EVENTMODE, PUBLISHMODE) as calendar events, dates yyyy/MM/dd. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
  <xsl:output method="xml" indent="yes" encoding="utf-8"/>
  <xsl:param name="ParamSortOrderValue" select="'0'"/>

  <xsl:template match="/">
    <Calendar>
      <Events>
        <xsl:for-each select="MARKETINGEVENTCOLLECTION/MARKETINGEVENT">
          <Event id="{MARKETINGEVENTID}" name="{EVENTNAME}" type="MARKETINGEVENT" description="{EVENTDESCRIPTION}"
                 eventmode="{EVENTMODE}" publishmode="{PUBLISHMODE}" SortOrderValue="{$ParamSortOrderValue}">
            <xsl:attribute name="objecttype">
              <xsl:choose>
                <xsl:when test="string-length(EVENTTYPE) &gt; 0"><xsl:value-of select="EVENTTYPE"/></xsl:when>
                <xsl:otherwise>MARKETINGEVENT</xsl:otherwise>
              </xsl:choose>
            </xsl:attribute>
            <xsl:attribute name="startdate"><xsl:apply-templates select="EVENTSTARTDATE" mode="Date"/></xsl:attribute>
            <xsl:attribute name="enddate">
              <xsl:choose>
                <xsl:when test="EVENTENDDATE/YEAR"><xsl:apply-templates select="EVENTENDDATE" mode="Date"/></xsl:when>
                <xsl:otherwise><xsl:apply-templates select="EVENTSTARTDATE" mode="Date"/></xsl:otherwise>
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
