<?xml version="1.0" encoding="utf-8"?>
<!-- The baseline of a deliverable: from the deliverable search (WORKFLOWPROCESSCOLLECTION/WORKFLOWPROCESS with its
     activities, their sub-flow processes and the activities of those), the object manager's UPDATEDATA input that
     keeps each record's STARTDATE and DUEDATE as its BASELINESTARTDATE and BASELINEDUEDATE, one record after another. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
  <xsl:output method="xml" omit-xml-declaration="yes"/>
  <xsl:template match="/">
    <xsl:for-each select="//WORKFLOWPROCESS[WORKFLOWPROCESSID] | //ACTIVITY[ACTIVITYID]">
      <xsl:element name="{name()}">
        <xsl:copy-of select="*[name() = concat(name(current()), 'ID')]"/>
        <xsl:if test="STARTDATE/*">
          <BASELINESTARTDATE><xsl:copy-of select="STARTDATE/*"/></BASELINESTARTDATE>
        </xsl:if>
        <xsl:if test="DUEDATE/*">
          <BASELINEDUEDATE><xsl:copy-of select="DUEDATE/*"/></BASELINEDUEDATE>
        </xsl:if>
      </xsl:element>
    </xsl:for-each>
  </xsl:template>
</xsl:stylesheet>
