<?xml version="1.0" encoding="utf-8"?>
<!-- Sorts the rows of a list (children of the root's first child level) by the column, order and data type that the
     extension object urn:ListControl (SortInfo) gives. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform" xmlns:ListControl="urn:ListControl" exclude-result-prefixes="ListControl">
  <xsl:output method="xml" omit-xml-declaration="yes" />
  <xsl:param name="Language" />
  <xsl:variable name="Column" select="ListControl:GetSortColumn()" />
  <xsl:template match="/*">
    <xsl:copy>
      <xsl:copy-of select="@*" />
      <xsl:for-each select="*">
        <xsl:sort select="*[local-name() = $Column]" order="{ListControl:GetSortOrder()}" data-type="{ListControl:GetSortDataType()}" />
        <xsl:copy-of select="." />
      </xsl:for-each>
    </xsl:copy>
  </xsl:template>
</xsl:stylesheet>
