using System.Security.Cryptography;
using System.Text;
using System.Xml.Linq;
using Zalvavia.Workflow.Engine.Testing;
using Zalvavia.Workflow.Extension.VALMEMEX;

namespace Zalvavia.WorkflowExtension.VALMEMEX.Tests;

/// <summary>
/// The tests' eCTD 4.0 application 123456 (US, nda), the region settings that read it and the
/// VALMEMEX jobs that run on it.
/// </summary>
internal static class EctdApplication
{
    public const string RegionSettings = """
        <regions>
          <region id="US">
            <application_identifier>ApplicationIdExtension</application_identifier>
            <xpath_submission>any:componentOf1/any:submission</xpath_submission>
            <xpath_submission_id_root>any:id/any:item/@root</xpath_submission_id_root>
            <application_match>
              <submission_unit_property>Region</submission_unit_property>
              <submission_unit_property>ApplicationIdExtension</submission_unit_property>
              <submission_unit_property>ApplicationCode</submission_unit_property>
            </application_match>
            <forward_compatibility enabled="false" />
          </region>
        </regions>
        """;

    /// <summary>
    /// Writes sequence N (folder N, as eCTD 4.0 names them) with its sha256.txt, unless the checksum is to stay as it
    /// was. Sequence 1 defines document doc-1, keyword k1 and context of use cou-1 on doc-1; later
    /// sequences replace cou-1 by cou-N on doc-1 and add cou-9 on doc-9, a document nobody defines.
    /// </summary>
    public static void WriteSequence(string application, int sequence, string documentTitle, bool keepChecksum = false)
    {
        var keywordDefinition = sequence == 1
            ? """<referencedBy><keywordDefinition><code code="kt" codeSystem="kts" /><statusCode code="active" /><value><item code="k1" codeSystem="ks"><displayName value="kv" /></item></value></keywordDefinition></referencedBy>"""
            : string.Empty;
        var keyword = Keyword("k1", "ks");
        var contextsOfUse = sequence == 1
            ? ContextOfUse("cou-1", "c1", 1000, "doc-1", keyword)
            : ContextOfUse($"cou-{sequence}", "c1", sequence * 1000, "doc-1", keyword, "cou-1") + ContextOfUse("cou-9", "c1", 9000, "doc-9", keyword);
        WriteSubmissionUnit(application, sequence, $"su-{sequence}", keywordDefinition + Document($"doc-{sequence}", documentTitle), contextsOfUse, keepChecksum);
    }

    /// <summary>
    /// Writes sequence N (folder N, as eCTD 4.0 names them) of the application with the given
    /// submission unit id, application content (keyword definitions, documents) and contexts of
    /// use, with its sha256.txt unless the checksum is to stay as it was.
    /// </summary>
    public static void WriteSubmissionUnit(string application, int sequence, string submissionUnitId, string applicationContent, string contextsOfUse, bool keepChecksum = false)
    {
        var folder = Directory.CreateDirectory(Path.Combine(application, sequence.ToString())).FullName;
        var xml = $"""
            <PORP_IN000001UV xmlns="urn:hl7-org:v3">
              <controlActProcess><subject><submissionUnit>
                <id root="{submissionUnitId}" />
                <code code="original" codeSystem="suc" />
                <componentOf1>
                  <sequenceNumber value="{sequence}" />
                  <submission>
                    <id><item root="sub-root" extension="sub-ext" /></id>
                    <code code="orig" codeSystem="sc" />
                    <componentOf><application>
                      <id><item root="app-root" extension="123456" /></id>
                      <code code="nda" codeSystem="ac" />
                      {applicationContent}
                    </application></componentOf>
                  </submission>
                </componentOf1>
                {contextsOfUse}
              </submissionUnit></subject></controlActProcess>
            </PORP_IN000001UV>
            """;
        File.WriteAllText(Path.Combine(folder, "submissionunit.xml"), xml);
        if (!keepChecksum)
            File.WriteAllText(Path.Combine(folder, "sha256.txt"), Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(xml))).ToLowerInvariant());
    }

    public static string Document(string id, string title) =>
        $"""<component><document><id root="{id}" /><title value="{title}" /><text language="en"><reference value="m1/{id}.pdf" /></text></document></component>""";

    public static string Keyword(string code, string codeSystem) => $"""<keyword><code code="{code}" codeSystem="{codeSystem}" /></keyword>""";

    /// <summary>An active context of use on the document, replacing the one given, if any.</summary>
    public static string ContextOfUse(string id, string code, int priority, string document, string keywords, string? replaces = null) => $"""
        <component><priorityNumber value="{priority}" /><contextOfUse>
          <id root="{id}" />
          <code code="{code}" codeSystem="cs" />
          <statusCode code="active" />
          <derivedFrom><documentReference><id root="{document}" /></documentReference></derivedFrom>
          {(replaces == null ? string.Empty : $"""<replacementOf><relatedContextOfUse><id root="{replaces}" /></relatedContextOfUse></replacementOf>""")}
          <referencedBy>{keywords}</referencedBy>
        </contextOfUse></component>
        """;

    /// <summary>
    /// A VALMEMEX job with the given cache: it sets the application scope on sequence N with the
    /// vocabularies of the CV folder, then runs the rules.
    /// </summary>
    public static string Profile(string cacheType, int sequence, string cvFolder, string rules)
    {
        var scope = Rule("scope", ActionIds.SetApplicationScope, $$$"""
            <param name="xml_file">{{r_app_path}}/{{{sequence}}}/submissionunit.xml</param>
            <param name="region">US</param>
            <param name="application_number">123456</param>
            <param name="application_type">nda</param>
            <param name="application_root_id">app-root</param>
            <param name="submission_root_id">sub-root</param>
            <param name="cv_folder_paths">{{{cvFolder}}}</param>
            <param name="ovewrite_sequence_based_on">ApplicationIdExtension,ApplicationCode,SequenceNumber</param>
            """);
        return $"""
            <profile name="VALMEMEX" format="AppBased" version="1.0" is_protected="false">
              <settings>
                <setting name="r_editor_debug">false</setting>
                <setting name="r_module_context_activity"></setting>
                <setting name="r_invoke_item_context_activity"></setting>
                <setting name="r_keep_raw_xml_reports">false</setting>
                <setting name="r_report_copy_to_zip_application">false</setting>
                <setting name="r_submission_cache">{cacheType}</setting>
              </settings>
              <severities default_color="Green"><severity level="3" name="error" reportcolor="Red" /></severities>
              <resx><root /></resx>
              <group guid="g1" id="G1" name="eCTD 4.0" enabled="true" visible="true" progress_anchor="0" show_in_summary="true">
                {scope}
                {rules}
              </group>
            </profile>
            """;
    }

    /// <summary>A rule that runs the action and reports its findings.</summary>
    public static string Rule(string id, Guid action, string parameters = "") => $"""
        <rule guid="{id}" id="{id}" name="{id}" enabled="true" visible="true" progress_anchor="0" severity="3">
          <implementation internal_id="{id}"><meta name="id">{action:B}</meta><param name="report_error">true</param>{parameters}</implementation>
        </rule>
        """;

    /// <summary>
    /// The findings by check of the run's XML report (beside which the scope writes cv.xml); the
    /// scope has none.
    /// </summary>
    public static Dictionary<string, string[]> Findings(JobRun run)
    {
        Assert.True(run.Completed, run.Output);
        var findings = XDocument.Load(Directory.EnumerateFiles(run.ReportFolder, "*.xml").Single(path => !path.EndsWith("profile.xml") && !path.EndsWith("cv.xml")))
            .Descendants("check").ToDictionary(check => (string)check.Element("id")!,
                check => check.Elements("findings").Elements("subject").Elements("finding").Select(finding => finding.Value).ToArray());
        Assert.Empty(findings["scope"]);
        return findings;
    }
}
