<?xml version="1.0" encoding="utf-8"?>
<!-- Resource Gantt chart: one Point per allocation of each resource definition (dates as yyyy-m-d). -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
  <xsl:output method="xml" omit-xml-declaration="yes" />
  <xsl:param name="ALLOCATIONCOLOR" />
  <xsl:param name="UNAVAILABLECOLOR" />
  <xsl:template match="/">
    <Points>
      <xsl:for-each select="RESOURCEDEFCOLLECTION/RESOURCEDEF">
        <xsl:variable name="Name" select="RESDEFNAME" />
        <xsl:for-each select="RESOURCEDEF_ALLOCATION/ALLOCATION">
          <Point Name="{$Name}" Start="{STARTDATE/YEAR}-{STARTDATE/MONTH}-{STARTDATE/DAY}" End="{ENDDATE/YEAR}-{ENDDATE/MONTH}-{ENDDATE/DAY}" Hours="{HOURS}" Color="{$ALLOCATIONCOLOR}" />
        </xsl:for-each>
      </xsl:for-each>
    </Points>
  </xsl:template>
</xsl:stylesheet>
