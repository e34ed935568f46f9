using System.Security.Cryptography;
using System.Text;

namespace Zalvavia.WorkflowExtension.VALMEMEX.Tests;

/// <summary>
/// The tests' eCTD 4.0 application 123456 (US, nda) and the region settings that read it.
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
        var folder = Directory.CreateDirectory(Path.Combine(application, sequence.ToString())).FullName;
        var keywordDefinition = sequence == 1
            ? """<referencedBy><keywordDefinition><code code="kt" codeSystem="kts" /><statusCode code="active" /><value><item code="k1" codeSystem="ks"><displayName value="kv" /></item></value></keywordDefinition></referencedBy>"""
            : string.Empty;
        var contextsOfUse = sequence == 1
            ? ContextOfUse(1, "doc-1", string.Empty)
            : ContextOfUse(sequence, "doc-1", """<replacementOf><relatedContextOfUse><id root="cou-1" /></relatedContextOfUse></replacementOf>""") + ContextOfUse(9, "doc-9", string.Empty);
        var xml = $"""
            <PORP_IN000001UV xmlns="urn:hl7-org:v3">
              <controlActProcess><subject><submissionUnit>
                <id root="su-{sequence}" />
                <code code="original" codeSystem="suc" />
                <componentOf1>
                  <sequenceNumber value="{sequence}" />
                  <submission>
                    <id><item root="sub-root" extension="sub-ext" /></id>
                    <code code="orig" codeSystem="sc" />
                    <componentOf><application>
                      <id><item root="app-root" extension="123456" /></id>
                      <code code="nda" codeSystem="ac" />
                      {keywordDefinition}
                      <component><document><id root="doc-{sequence}" /><title value="{documentTitle}" /><text language="en"><reference value="m1/doc.pdf" /></text></document></component>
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

    private static string ContextOfUse(int number, string document, string replacement) => $"""
        <component><priorityNumber value="{number}000" /><contextOfUse>
          <id root="cou-{number}" />
          <code code="c1" codeSystem="cs" />
          <statusCode code="active" />
          <derivedFrom><documentReference><id root="{document}" /></documentReference></derivedFrom>
          {replacement}
          <referencedBy><keyword><code code="k1" codeSystem="ks" /></keyword></referencedBy>
        </contextOfUse></component>
        """;
}
