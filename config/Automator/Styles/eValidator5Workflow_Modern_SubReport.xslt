<?xml version="1.0" encoding="utf-8"?>
<!-- A sub-report (auxrpt): its title, run information and each subject with its findings. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
  <xsl:output method="html" encoding="utf-8" indent="yes" />

  <xsl:template match="/auxrpt">
    <html>
      <head>
        <meta charset="utf-8" />
        <title><xsl:value-of select="@title" /></title>
        <style>
          body { font-family: sans-serif; margin: 2em; }
          table { border-collapse: collapse; margin-bottom: 1em; }
          td, th { border: 1px solid #ccc; padding: 0.2em 0.6em; text-align: left; vertical-align: top; }
        </style>
      </head>
      <body>
        <h1><xsl:value-of select="@title" /></h1>
        <table class="context">
          <xsl:for-each select="context/item[normalize-space(.) != '']">
            <tr><th><xsl:value-of select="@name" /></th><td><xsl:value-of select="." /></td></tr>
          </xsl:for-each>
        </table>
        <xsl:for-each select="subject">
          <table class="findings">
            <tr><th colspan="{count(header/column) + 1}"><xsl:value-of select="details" /></th></tr>
            <xsl:if test="header/column">
              <tr><xsl:for-each select="header/column"><th><xsl:value-of select="." /></th></xsl:for-each></tr>
            </xsl:if>
            <xsl:for-each select="*[not(self::details or self::header)]">
              <tr>
                <xsl:choose>
                  <xsl:when test="*"><xsl:for-each select="*"><td><xsl:value-of select="." /></td></xsl:for-each></xsl:when>
                  <xsl:otherwise><td><xsl:value-of select="." /></td></xsl:otherwise>
                </xsl:choose>
              </tr>
            </xsl:for-each>
          </table>
        </xsl:for-each>
      </body>
    </html>
  </xsl:template>
</xsl:stylesheet>
