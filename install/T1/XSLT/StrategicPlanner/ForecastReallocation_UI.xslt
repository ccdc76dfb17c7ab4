<?xml version="1.0" encoding="utf-8"?>
<!-- Input of the forecast reallocation grid: one gridnode per plan and activity of the sandbox data set, each with the
     forecast duration of its level and its forecast amount (DefaultInitialAmount when it has none). -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform" xmlns:planner="urn:Welbeza-PlannerFacade" exclude-result-prefixes="planner">
  <xsl:output method="xml" indent="yes" />
  <xsl:param name="str_forecastConfig_PLAN" />
  <xsl:param name="str_forecastConfig_ACTIVITYLEVEL1" />
  <xsl:param name="str_forecastConfig_ACTIVITYLEVEL2" />
  <xsl:param name="str_ViewMore" />
  <xsl:param name="str_TenantName" />
  <xsl:param name="str_ForecastLabel" />
  <xsl:param name="b_IsAddForecastAttributesAtPlanLevel" />
  <xsl:param name="DefaultInitialAmount" />
  <xsl:param name="ViewAll_Label" />
  <xsl:param name="Total_Label" />
  <xsl:param name="Remove_Label" />
  <xsl:param name="Add_Label" />
  <xsl:param name="PeriodCount" />
  <xsl:template match="/">
    <griddata forecastlabel="{$str_ForecastLabel}" periodcount="{$PeriodCount}" viewmore="{$str_ViewMore}" addforecastattributesatplanlevel="{$b_IsAddForecastAttributesAtPlanLevel}"
              title="{planner:GetLocalizedString('SP_ForecastReallocation_Title')}">
      <xsl:apply-templates select="//PLAN[not(ancestor::PLAN)]" />
      <footer totallabel="{$Total_Label}" viewalllabel="{$ViewAll_Label}" addlabel="{$Add_Label}" removelabel="{$Remove_Label}" />
    </griddata>
  </xsl:template>
  <xsl:template match="PLAN">
    <gridnode id="{PLANID}" level="0" name="{TITLE}" duration="{$str_forecastConfig_PLAN}">
      <xsl:call-template name="Forecast" />
      <xsl:apply-templates select="MARKETINGACTIVITY" />
    </gridnode>
  </xsl:template>
  <xsl:template name="Forecast">
    <xsl:attribute name="forecast">
      <xsl:choose>
        <xsl:when test="FORECASTEDAMOUNT"><xsl:value-of select="FORECASTEDAMOUNT" /></xsl:when>
        <xsl:otherwise><xsl:value-of select="$DefaultInitialAmount" /></xsl:otherwise>
      </xsl:choose>
    </xsl:attribute>
  </xsl:template>
  <xsl:template match="MARKETINGACTIVITY">
    <xsl:variable name="Level" select="count(ancestor::MARKETINGACTIVITY) + 1" />
    <gridnode id="{MARKETINGACTIVITYID}" level="{$Level}" name="{NAME}">
      <xsl:call-template name="Forecast" />
      <xsl:attribute name="duration">
        <xsl:choose>
          <xsl:when test="$Level = 1"><xsl:value-of select="$str_forecastConfig_ACTIVITYLEVEL1" /></xsl:when>
          <xsl:otherwise><xsl:value-of select="$str_forecastConfig_ACTIVITYLEVEL2" /></xsl:otherwise>
        </xsl:choose>
      </xsl:attribute>
      <xsl:apply-templates select="MARKETINGACTIVITY" />
    </gridnode>
  </xsl:template>
</xsl:stylesheet>
