<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
	<xsl:template match="/">
		<html><head><title>Client Financial Summary</title></head><body><h1>Client Financial Summary</h1><table>
			<xsl:for-each select="//*[text()[normalize-space()]]">
				<tr><th><xsl:value-of select="name()"/></th><td><xsl:value-of select="text()[normalize-space()]"/></td></tr>
			</xsl:for-each>
		</table></body></html>
	</xsl:template>
</xsl:stylesheet>
