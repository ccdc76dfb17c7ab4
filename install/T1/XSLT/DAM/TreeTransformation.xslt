<?xml version="1.0" encoding="utf-8"?>
<!-- Section search output (SEARCHOUTPUTXML/SECTIONCOLLECTION/SECTION or SECTIONCOLLECTION/SECTION, with
     subsections under SECTION_SUBSECTION) to TreeNodes/TreeNode with Text, ToolTip, NodeData and SORTORDER.
     The root tree (IsRootSectionTree 1) shows the top sections with their subsections nested; a subsection
     tree (0) shows the subsections of the first section. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
  <xsl:output method="xml" omit-xml-declaration="yes" indent="no" />
  <xsl:param name="ShowSectionAssetCount" select="'false'" />
  <xsl:param name="TextDataColumnVaule" select="'NAME'" />
  <xsl:param name="TooltipDataColumnValue" select="''" />
  <xsl:param name="IsRootSectionTree" select="'1'" />

  <xsl:template match="/">
    <TreeNodes>
      <xsl:choose>
        <xsl:when test="$IsRootSectionTree = '1'">
          <xsl:apply-templates select="//SECTIONCOLLECTION/SECTION" />
        </xsl:when>
        <xsl:otherwise>
          <xsl:apply-templates select="//SECTIONCOLLECTION/SECTION[1]/SECTION_SUBSECTION/SECTION" />
        </xsl:otherwise>
      </xsl:choose>
    </TreeNodes>
  </xsl:template>

  <xsl:template match="SECTION">
    <xsl:variable name="Text">
      <xsl:choose>
        <xsl:when test="string($TextDataColumnVaule) != '' and *[name() = $TextDataColumnVaule]">
          <xsl:value-of select="*[name() = $TextDataColumnVaule]" />
        </xsl:when>
        <xsl:otherwise><xsl:value-of select="NAME" /></xsl:otherwise>
      </xsl:choose>
    </xsl:variable>
    <TreeNode Text="{$Text}" NodeData="{SECTIONID}" SORTORDER="{SORTORDER}">
      <xsl:attribute name="ToolTip">
        <xsl:choose>
          <xsl:when test="string($TooltipDataColumnValue) != '' and *[name() = $TooltipDataColumnValue]">
            <xsl:value-of select="*[name() = $TooltipDataColumnValue]" />
          </xsl:when>
          <xsl:otherwise><xsl:value-of select="$Text" /></xsl:otherwise>
        </xsl:choose>
      </xsl:attribute>
      <xsl:if test="$ShowSectionAssetCount = 'true'">
        <xsl:attribute name="AssetCount"><xsl:value-of select="count(SECTION_DIGITALASSET/DIGITALASSET)" /></xsl:attribute>
      </xsl:if>
      <xsl:if test="$IsRootSectionTree = '1'">
        <xsl:for-each select="SECTION_SUBSECTION/SECTION">
          <xsl:sort select="SORTORDER" data-type="number" />
          <xsl:apply-templates select="." />
        </xsl:for-each>
      </xsl:if>
    </TreeNode>
  </xsl:template>
</xsl:stylesheet>
