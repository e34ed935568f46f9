<?xml version="1.0" encoding="utf-8"?>
<!-- The PDF report as XSL-FO (rendered by FOP): run information, the result per severity, then each
     group with its checks and their findings. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform" xmlns:fo="http://www.w3.org/1999/XSL/Format">
  <xsl:output method="xml" encoding="utf-8" indent="yes" />

  <xsl:template match="/eValidatorReport">
    <fo:root>
      <fo:layout-master-set>
        <fo:simple-page-master master-name="page" page-height="29.7cm" page-width="21cm" margin="1.5cm">
          <fo:region-body />
        </fo:simple-page-master>
      </fo:layout-master-set>
      <fo:page-sequence master-reference="page">
        <fo:flow flow-name="xsl-region-body" font-family="sans-serif" font-size="9pt">
          <fo:block font-size="16pt" font-weight="bold" space-after="8pt">
            <xsl:value-of select="context/item[@i18n='__I18N_RPT_PROFILE']" />: <xsl:value-of select="results/@report_result_text" />
          </fo:block>
          <xsl:for-each select="context/item[normalize-space(.) != '']">
            <fo:block><fo:inline font-weight="bold"><xsl:value-of select="@name" />: </fo:inline><xsl:value-of select="." /></fo:block>
          </xsl:for-each>
          <xsl:apply-templates select="results" />
          <xsl:apply-templates select="group" />
        </fo:flow>
      </fo:page-sequence>
    </fo:root>
  </xsl:template>

  <xsl:template match="results">
    <fo:block space-before="6pt">
      <xsl:for-each select="severity">
        <fo:block><xsl:value-of select="@name" />: <xsl:value-of select="@count" /></fo:block>
      </xsl:for-each>
    </fo:block>
  </xsl:template>

  <xsl:template match="group[@visible='true']">
    <fo:block space-before="10pt" start-indent="{count(ancestor::group) * 12}pt">
      <fo:block font-size="12pt" font-weight="bold"><xsl:value-of select="name" /></fo:block>
      <xsl:apply-templates select="results" />
      <xsl:apply-templates select="check | group" />
    </fo:block>
  </xsl:template>

  <xsl:template match="check[@visible='true']">
    <fo:block space-before="6pt">
      <fo:block font-weight="bold"><xsl:value-of select="description" /></fo:block>
      <xsl:choose>
        <xsl:when test="findings/subject">
          <xsl:for-each select="findings/subject">
            <fo:block font-style="italic"><xsl:value-of select="details" /></fo:block>
            <xsl:for-each select="finding">
              <fo:block start-indent="from-parent(start-indent) + 12pt"><xsl:value-of select="." /></fo:block>
            </xsl:for-each>
          </xsl:for-each>
        </xsl:when>
        <xsl:otherwise><fo:block><xsl:value-of select="@ok_text" /></fo:block></xsl:otherwise>
      </xsl:choose>
    </fo:block>
  </xsl:template>

  <xsl:template match="group | check" />
</xsl:stylesheet>
