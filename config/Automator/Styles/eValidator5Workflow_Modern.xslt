<?xml version="1.0" encoding="utf-8"?>
<!-- The main HTML report: run information, the result per severity, then each group with its checks
     and their findings. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
  <xsl:output method="html" encoding="utf-8" indent="yes" />

  <xsl:template match="/eValidatorReport">
    <html>
      <head>
        <meta charset="utf-8" />
        <title><xsl:value-of select="context/item[@i18n='__I18N_RPT_PROFILE']" /> - <xsl:value-of select="context/item[@i18n='__I18N_RPT_APPLICATION']" /></title>
        <style>
          body { font-family: sans-serif; margin: 2em; }
          table { border-collapse: collapse; margin-bottom: 1em; }
          td, th { border: 1px solid #ccc; padding: 0.2em 0.6em; text-align: left; vertical-align: top; }
          .group { margin-left: 1.5em; }
        </style>
      </head>
      <body>
        <h1 style="color: {results/@reportcolor_toplevel}">
          <xsl:value-of select="context/item[@i18n='__I18N_RPT_PROFILE']" />: <xsl:value-of select="results/@report_result_text" />
        </h1>
        <table class="context">
          <xsl:for-each select="context/item[normalize-space(.) != '']">
            <tr><th><xsl:value-of select="@name" /></th><td><xsl:value-of select="." /></td></tr>
          </xsl:for-each>
        </table>
        <xsl:apply-templates select="results" />
        <xsl:apply-templates select="group" />
      </body>
    </html>
  </xsl:template>

  <xsl:template match="results">
    <table class="results">
      <tr><th>Severity</th><th>Findings</th></tr>
      <xsl:for-each select="severity">
        <tr style="color: {@reportcolor}"><td><xsl:value-of select="@name" /></td><td><xsl:value-of select="@count" /></td></tr>
      </xsl:for-each>
    </table>
  </xsl:template>

  <xsl:template match="group[@visible='true']">
    <div class="group" id="{id}">
      <h2><xsl:value-of select="name" /></h2>
      <xsl:apply-templates select="results" />
      <xsl:apply-templates select="check | group" />
    </div>
  </xsl:template>

  <xsl:template match="check[@visible='true']">
    <div class="check" id="{id}">
      <h3 style="color: {result/@reportcolor}"><xsl:value-of select="description" /></h3>
      <xsl:choose>
        <xsl:when test="findings/subject">
          <p class="count"><xsl:value-of select="findings/count" /> finding(s)</p>
          <xsl:for-each select="findings/subject">
            <table class="findings">
              <tr><th><xsl:value-of select="details" /></th></tr>
              <xsl:for-each select="finding">
                <tr><td><xsl:value-of select="." /></td></tr>
              </xsl:for-each>
            </table>
          </xsl:for-each>
        </xsl:when>
        <xsl:otherwise><p class="ok"><xsl:value-of select="@ok_text" /></p></xsl:otherwise>
      </xsl:choose>
    </div>
  </xsl:template>

  <xsl:template match="group | check" />
</xsl:stylesheet>
