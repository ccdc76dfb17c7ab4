<?xml version="1.0" encoding="utf-8"?>
<!-- Estimate list of the estimate widget: one ROW per estimate of the search answer. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
  <xsl:output method="xml" omit-xml-declaration="yes" />
  <xsl:template match="/">
    <ESTIMATELIST>
      <xsl:for-each select="ESTIMATECOLLECTION/ESTIMATE">
        <ROW ID="{ESTIMATEID}" NAME="{ESTIMATENAME}" STATUS="{ESTIMATESTATUS}" />
      </xsl:for-each>
    </ESTIMATELIST>
  </xsl:template>
</xsl:stylesheet>
