/*
 * Exercises XML and JSON rules and a submission-version rule in one engine run. The test writes
 * sample files into the harness, builds a profile in which every rule has its own id, and runs the
 * job once against an application sequence. It then checks each rule's findings in the XML report
 * or the files the rules wrote. The helper methods prefill Rule parameters, so rules in the
 * profile differ only by file, XPath, key or expected value.
 */
using System.Security.Cryptography;
using System.Xml;
using Zalvavia.Configuration;
using Zalvavia.Workflow.Engine.Testing;
using Zalvavia.Workflow.Engine.Tests;
using Xunit;
using static Zalvavia.WorkflowExtensions.Tests.EctdApplication;

namespace Zalvavia.WorkflowExtensions.Tests;

/// <summary>XmlGeneric: XPath checks, data retrieval (XML, JSON), XSD/DTD validation and signatures.</summary>
public class XmlGenericTests : IDisposable
{
    // ActionIds of XmlGeneric and XMLAnalysis's IdentifySubmissionVersion
    private const string CheckXPathValueSingleFile = "b878a0ee-b877-43c1-8236-55761fd2556a";
    private const string CheckValueUniqueness = "4c1e5998-bb97-42e0-865d-d043b5965223";
    private const string CheckValueUniquenessBackbones = "3b5c00e9-70ed-464e-b5ee-c07132c4b0bd";
    private const string RetrieveDataFromXmlSingleFile = "6c80ed55-7f53-43c4-a21d-8216bcf3da51";
    private const string CheckXPathValueBackbones = "8aac9b8c-7054-4089-9a70-29b5c5696510";
    private const string GetInnerOuterXml = "9bfd04a2-c8f8-4fe6-8a53-441c8e7d78fe";
    private const string RetrieveDataFromJson = "5d979503-4e02-4912-859a-8ff58a0fb35f";
    private const string ValidateXml = "a0674881-e934-4b07-b574-e4f5b5dfa704";
    private const string VerifyXmlSignature = "69245de5-12d2-49a4-a50c-21a17b108919";
    private const string IdentifySubmissionVersion = "69663057-8894-4c77-b419-81f7f14d7dbe";

    /// <summary>
    /// Three items where two share id 2, with prices 10, 30 and 5; the price, count, uniqueness,
    /// retrieve and JSON expectations below depend on these exact values.
    /// </summary>
    private const string Catalog = """<catalog><item id="1"><name>Alpha</name><price>10</price></item><item id="2"><name>Beta</name><price>30</price></item><item id="2"><name>Gamma</name><price>5</price></item></catalog>""";
    /// <summary>
    /// Requires each item to have an integer id attribute and a name followed by an int price;
    /// there is no uniqueness constraint, so only the datatype of price decides validity here.
    /// </summary>
    private const string Schema = """
        <xs:schema xmlns:xs="http://www.w3.org/2001/XMLSchema">
          <xs:element name="catalog"><xs:complexType><xs:sequence><xs:element name="item" maxOccurs="unbounded"><xs:complexType>
            <xs:sequence><xs:element name="name" type="xs:string" /><xs:element name="price" type="xs:int" /></xs:sequence>
            <xs:attribute name="id" type="xs:int" use="required" />
          </xs:complexType></xs:element></xs:sequence></xs:complexType></xs:element>
        </xs:schema>
        """;

    private readonly EngineHarness _harness = TestConfiguration.CreateHarness();

    public void Dispose() => _harness.Dispose();

    /// <summary>
    /// Leaves helper and result variable empty and DTD parsing off, so callers give only id, file,
    /// XPath, relation and value.
    /// </summary>
    private static string XPathRule(string id, string file, string xpath, string relation, string value) => Rule(id, CheckXPathValueSingleFile,
        ("xml_file", file), ("xpath", xpath), ("custom_relation", relation), ("custom_value", value), ("findings_helper", ""), ("save_result_to", ""), ("parse_dtd", "false"));

    private static string Validate(string id, string file, string schema) => Rule(id, ValidateXml, ("xml_file", file), ("use_schema", "true"), ("dtd_or_schema_location", schema));

    /// <summary>
    /// The result goes to a variable named p_ plus the rule id, e.g. rule "signed" writes p_signed,
    /// which Shows reads later.
    /// </summary>
    private static string Verify(string id, string file, string key) => Rule(id, VerifyXmlSignature, ("xml_file", file), ("public_key", key), ("save_success_to", "p_" + id));

    /// <summary>A rule with a finding only when the variable holds the value.</summary>
    private static string Shows(string id, string variable, string value)
        => Rule(id, CheckXPathValueSingleFile, ("xml_file", "{{p_catalog}}"), ("xpath", "false()"), ("custom_relation", "Equal"), ("custom_value", ""), ("findings_helper", ""), ("save_result_to", ""), ("parse_dtd", "false"))
            .Replace("severity=\"3\"", $"severity=\"3\" condition=\"eq_str[{{{{{variable}}}}},{value}]\"");

    [Fact]
    public void Job_queries_retrieves_validates_and_verifies_xml()
    {
        // WriteFile returns the path, which is passed to the job as p_catalog and also appears in
        // the expected finding texts.
        var catalog = _harness.WriteFile("data/catalog.xml", Catalog);
        // The price "five" breaks the xs:int type, giving exactly one schema error.
        var invalid = _harness.WriteFile("data/invalid.xml", Catalog.Replace("<price>5</price>", "<price>five</price>"));
        // The valid copy differs from the catalog only in Gamma's id.
        var valid = _harness.WriteFile("data/valid.xml", Catalog.Replace("id=\"2\"><name>Gamma", "id=\"3\"><name>Gamma"));
        var schema = _harness.WriteFile("data/catalog.xsd", Schema);
        // A fresh key each run; the rules get only the public half from ToXmlString(false), while
        // signing uses both halves.
        using var rsa = RSA.Create(1024);
        var key = rsa.ToXmlString(false);
        var document = new XmlDocument();
        document.LoadXml(Catalog);
        // The return value of Sign is ignored, so it changes the document in place and OuterXml
        // below carries the signature.
        new XmlSignatureService(key, rsa.ToXmlString(true)).Sign(document);
        var signed = _harness.WriteFile("data/signed.xml", document.OuterXml);
        // Replacing Alpha with Omega after signing changes signed content, so verification of this
        // file has to fail.
        var tampered = _harness.WriteFile("data/tampered.xml", document.OuterXml.Replace("Alpha", "Omega"));
        var json = _harness.WriteFile("data/catalog.json", """{"items":[{"name":"Alpha","price":10},{"name":"Beta","price":30},{"name":"Gamma","price":5}]}""");
        string retrieved = Path.Combine(_harness.WorkFolder, "retrieved.txt"), jsonRetrieved = Path.Combine(_harness.WorkFolder, "json.txt"), outer = Path.Combine(_harness.WorkFolder, "outer.xml");
        var app = new EctdApplication(Path.Combine(_harness.WorkFolder, "app"));
        // Leaves a and b share the title "Same" for the uniqueness check, and leaf d has operation
        // "remove", which the DTD rejects and the operation pattern does not match.
        app.WriteSequence("0000", [new Leaf("a", "m2/a.pdf", Title: "Same"), new Leaf("b", "m2/b.pdf", Title: "Same"), new Leaf("c", "m2/c.pdf", Title: "Other"), new Leaf("d", "m2/d.pdf", "remove")]);
        // All rules go into one profile so a single run covers them; {{p_catalog}} is filled from
        // the /p_catalog option passed to RunJob.
        var profile = _harness.WriteFile("profiles/xml-generic.xml", Profile(string.Concat(
            XPathRule("price", "{{p_catalog}}", "//item/price", "LessOrEqual", "20"),
            XPathRule("count", "{{p_catalog}}", "count(//item)", "Match", "^2$"),
            Rule("unique", CheckValueUniqueness, ("xml_file", "{{p_catalog}}"), ("xpath", "//item/@id"), ("findings_helper", ""), ("parse_dtd", "false")),
            Rule("retrieve", RetrieveDataFromXmlSingleFile, ("xml_file", "{{p_catalog}}"), ("xpath", "//item/name"), ("xpath_1", "../price"), ("xpath_2", "../@id"),
                ("regex", "^[AB].*"), ("save_to_file", retrieved), ("save_to_variable", ""), ("parse_dtd", "false")),
            Rule("outer", GetInnerOuterXml, ("xml_file", "{{p_catalog}}"), ("xpath", "//item[name='Beta']"), ("get_innerxml", "false"), ("add_root_element", "false"),
                ("save_result_to_file", outer), ("save_result_to_variable", ""), ("namespaces", ""), ("save_error_to", ""), ("invoke", "")),
            Rule("json", RetrieveDataFromJson, ("json_file", json), ("json_path", "$.items[?(@.price > 8)].name"), ("result_separator", "|"), ("save_result_to_file", jsonRetrieved),
                ("save_result_to_var", ""), ("save_success_to", ""), ("save_error_to", ""), ("save_result_count_to", "")),
            Validate("valid", valid, schema), Validate("invalid", invalid, schema),
            Rule("dtd", ValidateXml, ("xml_file", "{{r_sequence_path}}/index.xml"), ("use_schema", "false"), ("dtd_or_schema_location", "")),
            Verify("signed", signed, key), Verify("tampered", tampered, key), Shows("signed_ok", "p_signed", "True"), Shows("tampered_ok", "p_tampered", "True"),
            Rule("identify", IdentifySubmissionVersion, ("backbones", Ich), ("check_transition_for", ""), ("parse_dtd", "true")),
            Rule("operations", CheckXPathValueBackbones, ("backbones", Ich), ("xpath", "//leaf/@operation"), ("custom_relation", "Match"), ("custom_value", "^(new|append|replace|delete)$"),
                ("findings_helper", ""), ("save_result_to", ""), ("parse_dtd", "false")),
            Rule("titles", CheckValueUniquenessBackbones, ("backbones", Ich), ("xpath", "//leaf/title"), ("findings_helper", ""), ("parse_dtd", "true")))));

        var run = _harness.RunJob(profile, app.SequenceFolder("0000"), $"/p_catalog:{catalog}");

        // run.Output becomes the failure message, showing the engine's output when the job did not
        // complete.
        Assert.True(run.Completed, run.Output);
        var report = run.XmlReport;
        // Only Beta's price 30 exceeds 20, so LessOrEqual reports one finding, numbered [01] as
        // the second price.
        Assert.Equal([$"{catalog} | [01] <price>30</price>"], Findings(report, "price"));
        // count(//item) yields 3, which does not match ^2$, so the finding reports the value
        // found.
        Assert.Equal([$"Invalid value | {catalog}: 3Found matches"], Findings(report, "count"));
        // Id 2 occurs twice and is reported once.
        Assert.Equal([" | Duplicate(s) found for:2"], Findings(report, "unique"));
        // The regex keeps names starting with A or B, dropping Gamma; each line joins the name
        // with the values of ../price and ../@id by tabs.
        Assert.Equal(["Alpha\t10\t1", "Beta\t30\t2"], File.ReadAllLines(retrieved));
        // get_innerxml false gives the whole matched element, and add_root_element false writes it
        // without a wrapper.
        Assert.Equal("""<item id="2"><name>Beta</name><price>30</price></item>""", File.ReadAllText(outer));
        // The filter price > 8 keeps Alpha (10) and Beta (30) but not Gamma (5); the names are
        // joined by the given separator.
        Assert.Equal("Alpha|Beta", File.ReadAllText(jsonRetrieved));
        Assert.Empty(Findings(report, "valid"));
        // The catalog is a single line, so the column points within Gamma's price element.
        Assert.Equal([$"{invalid} | Line 1, column 163: The 'price' element is invalid - The value 'five' is invalid according to its datatype 'http://www.w3.org/2001/XMLSchema:int' - The string 'five' is not a valid Int32 value."], Findings(report, "invalid"));
        // The DTD check of the generated index.xml rejects the operation value "remove";
        // StartsWith leaves the rest of the message open.
        Assert.Single(Findings(report, "dtd"), finding => finding.StartsWith($"{app.IndexFile("0000")} | Line 15, column 18: 'remove' is not in the enumeration list."));
        // Shows adds a finding only when its variable equals "True", so one finding here means the
        // signed file verified and none below means the tampered file did not.
        Assert.Single(Findings(report, "signed_ok"));
        Assert.Empty(Findings(report, "tampered_ok"));
        // Two leaves share the title "Same", which is reported once.
        Assert.Equal([" | Duplicate(s) found for:Same"], Findings(report, "titles"));
        // Only leaf d fails the operation pattern; its finding names ID, href, operation and
        // title.
        Assert.Equal(["/0000/index.xml | ID=[d] xlink:href=[m2/d.pdf] operation=[remove] Title=[d]"], Findings(report, "operations"));
    }
}
