<?xml version="1.0" encoding="utf-8"?>
<!-- A clinical document without namespace as HTML: title, patient, author and sections. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
  <xsl:output method="html" encoding="utf-8" />
  <xsl:template match="/ClinicalDocument">
    <html>
      <head>
        <title><xsl:value-of select="title" /></title>
      </head>
      <body>
        <h1><xsl:value-of select="title" /></h1>
        <xsl:for-each select="recordTarget/patientRole">
          <p>Patient: <xsl:value-of select="patient/name/given" /><xsl:text> </xsl:text><xsl:value-of select="patient/name/family" /> (<xsl:value-of select="id/@extension" />)</p>
        </xsl:for-each>
        <xsl:for-each select="author/assignedAuthor">
          <p>Author: <xsl:value-of select="id/@extension" />, <xsl:value-of select="representedOrganization/id/@extension" /></p>
        </xsl:for-each>
        <xsl:for-each select="component/structuredBody/component/section">
          <h2><xsl:value-of select="title" /></h2>
          <div><xsl:copy-of select="text/node()" /></div>
        </xsl:for-each>
      </body>
    </html>
  </xsl:template>
</xsl:stylesheet>
