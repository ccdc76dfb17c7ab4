<?xml version="1.0" encoding="utf-8"?>
<!-- Turns the records of a calendar channel's search into calendar events:
     <Calendar><Events><Event id name type objecttype startdate enddate link OBJECT.FIELD="…"/></Events></Calendar>.
     Dates are written yyyy/MM/dd; every plain field of the record and of its related records becomes an
     attribute named RELATIONSHIP.FIELD (the record's own fields: TARGETOBJECT.FIELD). -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
  <xsl:output method="xml" indent="yes" encoding="utf-8"/>
  <xsl:param name="ParamTargetObjectName"/>
  <xsl:param name="ParamStartDateField"/>
  <xsl:param name="ParamEndDateField"/>
  <xsl:param name="Paramobjecttype"/>
  <xsl:param name="ParamDateObjectType" select="'TARGETOBJECT'"/>
  <xsl:param name="ParamIDAttribField"/>
  <xsl:param name="ParamDateObjectRelationshipName"/>
  <xsl:param name="ParamDateObjectName"/>

  <xsl:template match="/">
    <Calendar>
      <Events>
        <xsl:for-each select="/*/*[name()=$ParamTargetObjectName]">
          <xsl:choose>
            <xsl:when test="$ParamDateObjectType='RELATEDOBJECT'">
              <xsl:variable name="Record" select="."/>
              <xsl:for-each select="*[name()=$ParamDateObjectRelationshipName]/*[name()=$ParamDateObjectName]">
                <xsl:call-template name="Event">
                  <xsl:with-param name="Record" select="$Record"/>
                  <xsl:with-param name="DateRecord" select="."/>
                </xsl:call-template>
              </xsl:for-each>
            </xsl:when>
            <xsl:otherwise>
              <xsl:call-template name="Event">
                <xsl:with-param name="Record" select="."/>
                <xsl:with-param name="DateRecord" select="."/>
              </xsl:call-template>
            </xsl:otherwise>
          </xsl:choose>
        </xsl:for-each>
      </Events>
    </Calendar>
  </xsl:template>

  <xsl:template name="Event">
    <xsl:param name="Record"/>
    <xsl:param name="DateRecord"/>
    <xsl:variable name="StartDate">
      <xsl:call-template name="DateField">
        <xsl:with-param name="Record" select="$Record"/>
        <xsl:with-param name="DateRecord" select="$DateRecord"/>
        <xsl:with-param name="Field" select="$ParamStartDateField"/>
      </xsl:call-template>
    </xsl:variable>
    <xsl:variable name="EndDate">
      <xsl:call-template name="DateField">
        <xsl:with-param name="Record" select="$Record"/>
        <xsl:with-param name="DateRecord" select="$DateRecord"/>
        <xsl:with-param name="Field" select="$ParamEndDateField"/>
      </xsl:call-template>
    </xsl:variable>
    <xsl:if test="string-length($StartDate) &gt; 0">
      <Event>
        <xsl:attribute name="id"><xsl:value-of select="$DateRecord/*[name()=$ParamIDAttribField]"/></xsl:attribute>
        <xsl:attribute name="name">
          <xsl:value-of select="($Record/NAME | $Record/*[substring(name(), string-length(name()) - 3) = 'NAME' and not(*)])[1]"/>
        </xsl:attribute>
        <xsl:attribute name="type"><xsl:value-of select="$ParamTargetObjectName"/></xsl:attribute>
        <xsl:attribute name="objecttype">
          <xsl:choose>
            <xsl:when test="string-length($Paramobjecttype) &gt; 0 and $Record/*[name()=$Paramobjecttype]">
              <xsl:value-of select="$Record/*[name()=$Paramobjecttype]"/>
            </xsl:when>
            <xsl:otherwise><xsl:value-of select="$ParamTargetObjectName"/></xsl:otherwise>
          </xsl:choose>
        </xsl:attribute>
        <xsl:attribute name="startdate"><xsl:value-of select="$StartDate"/></xsl:attribute>
        <xsl:attribute name="enddate">
          <xsl:choose>
            <xsl:when test="string-length($EndDate) &gt; 0"><xsl:value-of select="$EndDate"/></xsl:when>
            <xsl:otherwise><xsl:value-of select="$StartDate"/></xsl:otherwise>
          </xsl:choose>
        </xsl:attribute>
        <xsl:if test="$Record/Link">
          <xsl:attribute name="link"><xsl:value-of select="$Record/Link[1]"/></xsl:attribute>
        </xsl:if>
        <xsl:for-each select="$Record/*[not(*) and name() != 'Link']">
          <xsl:attribute name="{concat($ParamTargetObjectName, '.', name())}"><xsl:value-of select="."/></xsl:attribute>
        </xsl:for-each>
        <xsl:for-each select="$Record/*[DAY and MONTH and YEAR]">
          <xsl:attribute name="{concat($ParamTargetObjectName, '.', name())}"><xsl:apply-templates select="." mode="Date"/></xsl:attribute>
        </xsl:for-each>
        <xsl:for-each select="$Record/*/*/*[not(*)]">
          <xsl:attribute name="{concat(name(../..), '.', name())}"><xsl:value-of select="."/></xsl:attribute>
        </xsl:for-each>
        <xsl:for-each select="$Record/*/*/*[DAY and MONTH and YEAR]">
          <xsl:attribute name="{concat(name(../..), '.', name())}"><xsl:apply-templates select="." mode="Date"/></xsl:attribute>
        </xsl:for-each>
      </Event>
    </xsl:if>
  </xsl:template>

  <!-- A field named FIELD (of the date record) or RELATIONSHIP.FIELD (of a related record), as yyyy/MM/dd. -->
  <xsl:template name="DateField">
    <xsl:param name="Record"/>
    <xsl:param name="DateRecord"/>
    <xsl:param name="Field"/>
    <xsl:variable name="FieldName">
      <xsl:choose>
        <xsl:when test="contains($Field, '.')"><xsl:value-of select="substring-after($Field, '.')"/></xsl:when>
        <xsl:otherwise><xsl:value-of select="$Field"/></xsl:otherwise>
      </xsl:choose>
    </xsl:variable>
    <xsl:variable name="Relationship" select="substring-before($Field, '.')"/>
    <xsl:apply-templates select="($DateRecord/*[name()=$FieldName] | $Record/*[name()=$Relationship]/*/*[name()=$FieldName])[1]" mode="Date"/>
  </xsl:template>

  <xsl:template match="*" mode="Date">
    <xsl:if test="YEAR and MONTH and DAY">
      <xsl:value-of select="concat(YEAR, '/', format-number(MONTH, '00'), '/', format-number(DAY, '00'))"/>
    </xsl:if>
  </xsl:template>
</xsl:stylesheet>
