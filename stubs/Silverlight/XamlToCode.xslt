<?xml version="1.0" encoding="utf-8"?>
<!-- Stand-in for Silverlight's XAML build: XAML root -> C# partial class (generated code). -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform"
                xmlns:x="http://schemas.microsoft.com/winfx/2006/xaml">
  <xsl:output method="text" />
  <xsl:param name="uri" />

  <xsl:template match="/*">
    <xsl:variable name="ns">
      <xsl:call-template name="before-last-dot"><xsl:with-param name="s" select="@x:Class" /></xsl:call-template>
    </xsl:variable>
    <xsl:text>// &lt;auto-generated /&gt; from XAML by the Silverlight stand-in's build&#10;</xsl:text>
    <xsl:text>namespace </xsl:text><xsl:value-of select="$ns" /><xsl:text>&#10;{&#10;    public partial class </xsl:text>
    <xsl:value-of select="substring(@x:Class, string-length($ns) + 2)" />
    <xsl:text> : </xsl:text><xsl:apply-templates select="." mode="type" /><xsl:text>&#10;    {&#10;</xsl:text>
    <xsl:for-each select="//*[@x:Name]">
      <xsl:text>        internal </xsl:text><xsl:apply-templates select="." mode="type" />
      <xsl:value-of select="concat(' ', @x:Name, ';&#10;')" />
    </xsl:for-each>
    <xsl:text>        private bool _contentLoaded;&#10;&#10;        public void InitializeComponent()&#10;        {&#10;</xsl:text>
    <xsl:text>            if (_contentLoaded) return;&#10;            _contentLoaded = true;&#10;</xsl:text>
    <xsl:text>            global::System.Windows.Application.LoadComponent(this, new global::System.Uri("</xsl:text>
    <xsl:value-of select="$uri" /><xsl:text>", global::System.UriKind.Relative));&#10;</xsl:text>
    <xsl:for-each select="//*[@x:Name]">
      <xsl:text>            this.</xsl:text><xsl:value-of select="@x:Name" /><xsl:text> = (</xsl:text>
      <xsl:apply-templates select="." mode="type" /><xsl:text>)this.FindName("</xsl:text>
      <xsl:value-of select="@x:Name" /><xsl:text>");&#10;</xsl:text>
    </xsl:for-each>
    <xsl:text>        }&#10;</xsl:text>
    <xsl:if test="local-name() = 'Application'">
      <xsl:text>&#10;        public static void Main(string[] args)&#10;        {&#10;</xsl:text>
      <xsl:text>            global::SilverlightStandIn.PluginHost.Main(args, () => new </xsl:text>
      <xsl:value-of select="substring(@x:Class, string-length($ns) + 2)" /><xsl:text>());&#10;        }&#10;</xsl:text>
    </xsl:if>
    <xsl:text>    }&#10;}&#10;</xsl:text>
  </xsl:template>

  <!-- element -> C# type: clr-namespace elements by their namespace, shapes in .Shapes, the rest in .Controls or System.Windows -->
  <xsl:template match="*" mode="type">
    <xsl:text>global::</xsl:text>
    <xsl:choose>
      <xsl:when test="starts-with(namespace-uri(), 'clr-namespace:')">
        <xsl:variable name="rest" select="concat(substring-after(namespace-uri(), 'clr-namespace:'), ';')" />
        <xsl:value-of select="substring-before($rest, ';')" /><xsl:text>.</xsl:text>
      </xsl:when>
      <xsl:when test="contains(' Rectangle Ellipse Line Path Polygon Polyline ', concat(' ', local-name(), ' '))">System.Windows.Shapes.</xsl:when>
      <xsl:when test="local-name() = 'Application'">System.Windows.</xsl:when>
      <xsl:otherwise>System.Windows.Controls.</xsl:otherwise>
    </xsl:choose>
    <xsl:value-of select="local-name()" />
  </xsl:template>

  <xsl:template name="before-last-dot">
    <xsl:param name="s" />
    <xsl:if test="contains($s, '.')">
      <xsl:value-of select="substring-before($s, '.')" />
      <xsl:if test="contains(substring-after($s, '.'), '.')">
        <xsl:text>.</xsl:text>
        <xsl:call-template name="before-last-dot"><xsl:with-param name="s" select="substring-after($s, '.')" /></xsl:call-template>
      </xsl:if>
    </xsl:if>
  </xsl:template>
</xsl:stylesheet>
