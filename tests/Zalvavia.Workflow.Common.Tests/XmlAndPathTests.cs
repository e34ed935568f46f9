/*
 * Tests XmlHelper's node builders and XPath readers, prefix binding for namespaced XPath, and the
 * reversible encoding of characters that are unsafe in XML or XPath, plus IO path helpers.
 * Expected paths are composed with Path.Combine, so the path tests hold on both Windows and Unix.
 */
using Xunit;
using System.Xml;
using Zalvavia.Workflow.Common;

namespace Zalvavia.Workflow.Common.Tests;

public class XmlHelperTests
{
    [Fact]
    public void ChildAndAttrBuildReportNodesThatGetXmlValueReadsBack()
    {
        var doc = new XmlDocument();
        // Child and Attr only create nodes and the caller appends them. Child with extra arguments
        // also sets the new element's text and attributes.
        doc.AppendChild(XmlHelper.Child(doc, "root"));
        doc.DocumentElement!.AppendChild(doc.Child("page", "text", XmlHelper.Attr(doc, "number", "3")));

        Assert.Equal("<root><page number=\"3\">text</page></root>", doc.OuterXml);
        // GetXmlValue evaluates an XPath relative to the given node and returns the last argument
        // when nothing matches.
        Assert.Equal("3", XmlHelper.GetXmlValue(doc.DocumentElement, "page/@number", ""));
        Assert.Equal("text", doc.DocumentElement.GetXmlValue("page", ""));
        Assert.Equal("none", XmlHelper.GetXmlValue(doc.DocumentElement, "missing", "none"));
        // ValueFromNode converts the attribute's text "3" into an int.
        Assert.Equal(3, XmlHelper.ValueFromNode<int>(doc.SelectSingleNode("//@number")));
    }

    [Theory]
    [InlineData("<ectd:ectd xmlns:ectd='http://www.ich.org/ectd' xmlns:xlink='http://www.w3c.org/1999/xlink'><m1><leaf xlink:href='a.pdf'/></m1></ectd:ectd>")]
    [InlineData("<submissionUnit xmlns='urn:hl7-org:v3' xmlns:xlink='http://www.w3c.org/1999/xlink'><leaf xlink:href='a.pdf'/></submissionUnit>")]
    public void SetNamespacesBindsDeclaredPrefixesAndTheUnprefixedNamespace(string xml)
    {
        var doc = new XmlDocument();
        doc.LoadXml(xml);
        var nsmgr = new XmlNamespaceManager(doc.NameTable);

        // The extra string binds further prefixes as prefix=uri. Prefixes declared in the document
        // are bound as declared, and xxx reaches the leaf both with and without a default
        // namespace on the root.
        XmlHelper.SetNamespaces(nsmgr, doc, "v=urn:x");

        Assert.Equal("a.pdf", XmlHelper.GetXmlValue(doc.DocumentElement!, "//xxx:leaf/@xlink:href", nsmgr));
        Assert.Equal("urn:x", nsmgr.LookupNamespace("v"));
    }

    [Fact]
    public void NonXmlCharsAreEncodedForXPathAndRestored()
    {
        // true selects the XPath variant, so the apostrophe is replaced as well.
        var encoded = XmlHelper.ReplaceNonXmlChars("it's \"x\"\u0001", true);

        Assert.DoesNotContain("'", encoded);
        // The encoded text is already XML compliant, so MakeStringXmlCompliant leaves it
        // unchanged. Restore returns the original quotes, apostrophe and control character.
        Assert.Equal(encoded, XmlHelper.MakeStringXmlCompliant(encoded));
        Assert.Equal("it's \"x\"\u0001", XmlHelper.RestoreNonXmlChars(encoded));
        Assert.Equal("ab", "a\u0001b".MakeStringXmlCompliant());
    }
}

public class PathTests
{
    [Fact]
    public void BuildFullPath1ResolvesHrefsAgainstTheFolder()
    {
        var folder = Path.Combine(Path.GetTempPath(), "app", "0001");

        // ../ climbs out of 0001, so the href lands in the sibling folder 0000.
        Assert.Equal(Path.Combine(Path.GetTempPath(), "app", "0000", "m1", "x.pdf"), IO.BuildFullPath1(folder, "../0000/m1/x.pdf"));
        // The backslash in the href is treated as a separator, so m1\y.pdf becomes a subfolder
        // path even on Unix.
        Assert.Equal(Path.Combine(folder, "m1", "y.pdf"), IO.BuildFullPath1(folder, "m1\\y.pdf"));
    }

    /// <summary>
    /// Drive-letter and UNC paths count as rooted on every OS, as do Unix absolute paths; a
    /// relative href does not.
    /// </summary>
    [Theory]
    [InlineData("C:\\app\\x", true)]
    [InlineData("\\\\server\\share", true)]
    [InlineData("/opt/app", true)]
    [InlineData("m1/eu/x.pdf", false)]
    public void IsPathRootedAcceptsWindowsPathsOnEverySystem(string path, bool rooted)
        => Assert.Equal(rooted, path.IsPathRooted());
}
