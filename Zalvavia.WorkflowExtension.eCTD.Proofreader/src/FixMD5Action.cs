/*
 * Reads a proofreader report snapshot and writes corrected checksum values into an eCTD index or
 * regional XML file. Execute resolves the parameters and the index file. FixChecksums then applies
 * each finding of the chosen rule through one of two parsers: the standard one finds a leaf by ID
 * and href, and the JP regional one finds a doc-content by href and title. After each change it
 * saves the whole document back to the same path. It then blanks checksums on entries marked for
 * deletion, and for index.xml it also refreshes the m1 leaf checksum and the index-md5.txt file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using static Zalvavia.Cryptography.HashAlgorithms;
using Zalvavia.Workflow.Backbones;
using Zalvavia.Workflow.Common;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;

namespace Zalvavia.Workflow.Extension.eCTD.Proofreader
{
    /// <summary>
    /// MD5 Value Correction
    /// </summary>
    public class FixMD5Action : IWorkflowExtensionAction
    {
        private readonly IWorkflowEngine _engine;
        private readonly IBackboneManager _backboneManager;

        /// <summary>
        /// Arguments that can be passed using a <see cref="IActionParameters"/> in Execute method
        /// </summary>
        public IEnumerable<string> Parameters { get; } = new HashSet<string>
        {
            ParameterNames.BackboneId
            , ParameterNames.ReportSnapshot
            , ParameterNames.RuleWithFindings
            , ParameterNames.IgnoreDtd
        };

        public FixMD5Action(IWorkflowEngine engine, IBackboneManager backboneManager)
        {
            _engine = engine;
            _backboneManager = backboneManager;
        }

        /// <summary>
        /// Action Id
        /// </summary>
        public string Id => ActionIds.FixMD5.ToString();

        /// <summary>
        /// Metadata (category)
        /// </summary>
        public string Category => MetaDataConstants.Category;

        /// <summary>
        /// Metadata (subject)
        /// </summary>
        public string Subject => MetaDataConstants.Subject;

        /// <summary>
        /// Metadata (Name)
        /// </summary>
        public string Name => "MD5 Correction";

        /// <summary>
        /// License key (By reflection)
        /// </summary>
        public string LicenseKey => "eCTD";

        /// <summary>
        /// Execute
        /// </summary>
        /// <param name="action">IWorkflowSettings containing current action settings</param>
        /// <param name="parameters">DSL's parameters (ScriptRunner only)</param>
        public void Execute(IWorkflowAction action, IActionParameters parameters)
        {
            // The report path defaults to an empty string, and FixChecksums loads whatever path is
            // resolved here as an XML document.
            var report = parameters.GetParameterResolved(ParameterNames.ReportSnapshot, false, string.Empty);
            var backboneKey = parameters.GetParameterResolved(ParameterNames.BackboneId, false);
            var ruleWithFindings = parameters.GetParameterResolved(ParameterNames.RuleWithFindings, false);
            // The DTD switch defaults to "false", so DTD handling stays on unless requested;
            // FixChecksums passes the negated value to both engine loaders.
            var ignoreDtd = _engine.BoolFromString(parameters.GetParameterResolved(ParameterNames.IgnoreDtd, false, "false"));
            var indexFile = _backboneManager.GetIndexFileFromBackboneKeyOrFile(action, backboneKey, true);

            // When no index file can be resolved, the action ends quietly with no finding added.
            if (string.IsNullOrEmpty(indexFile))
                return;

            FixChecksums(action, indexFile, report, ruleWithFindings, ignoreDtd);
        }

        private void FixChecksums(IWorkflowAction action, string file, string report, string ruleWithFindings, bool ignoreDtd)
        {
            var elements = new XmlDocument();
            // The report is loaded before the index file is touched, so a report that cannot be
            // read stops the run before any change.
            elements.Load(report);

            var xDoc = _engine.GetXmlDocument(file, !ignoreDtd);
            var nsmgr = _engine.GetXmlNameSpaceManager(file, !ignoreDtd);
            // Only the namespace manager is checked. When it is null, a localized load error
            // finding is added and the file is left unchanged.
            if (nsmgr == null)
            {
                _engine.Reporting.AddFinding(action, null, null, _engine.Localization.AddWrapper("i18n_rpt_cannot_load_file"), true
                    , false, false, file);
                return;
            }

            // The encoding is detected once, from the file as it is before any save, and reused
            // for every write below.
            var settings = CreateXmlWriterSettings(file);
            // This is the separator that is not native to the platform, used to normalize paths in
            // report messages; on Linux, '\\' becomes '/'.
            var otherSeparator = Path.DirectorySeparatorChar == '/' ? '\\' : '/';

            // This removes every occurrence of the r_app_path value from the path (or "?" when the
            // variable is unset), to keep report text short.
            var relativePath = file.Replace(_engine.GetVariable("r_app_path", "?"), "");

            // Each details node carries one finding's text. Its sibling "finding" node holds the
            // calculated checksum that both helper methods read.
            foreach (XmlNode finding in elements.SelectNodes($"//check[id='{ruleWithFindings}']/findings/subject/details"))
            {
                // Details that contain neither an "ID=[" nor a "Title=" marker are not handled.
                if (finding.InnerText.IndexOf("ID=[", StringComparison.Ordinal) >= 0
                    || finding.InnerText.IndexOf("Title=", StringComparison.Ordinal) >= 0)
                {
                    // Text with "ID=[" takes the standard route even if it also has a title; only
                    // text without an ID goes to the JP regional parser.
                    var fix = finding.InnerText.IndexOf("ID=[", StringComparison.Ordinal) < 0
                        ? FixChecksums_JP_Regional(finding, xDoc, nsmgr, file)
                        : FixChecksums_Standard(finding, xDoc, nsmgr, file);

                    if (fix)
                    {
                        try
                        {
                            // The whole document is saved after each successful fix, so n fixes
                            // write the file n times. The settings keep the detected encoding,
                            // CRLF line ends and two-space indents.
                            using (var writer = XmlWriter.Create(file, settings))
                            {
                                xDoc?.Save(writer);
                            }

                            // Only the first ':' segment, the file path, has its separators
                            // normalized before the text is joined again. For example, "\m1\a.xml:
                            // ..." on Linux is reported as "/m1/a.xml: ...".
                            var messages = finding.InnerText.Split(':');
                            if (messages.Length > 0)
                            {
                                messages[0] = messages[0].Replace(otherSeparator
                                    , Path.DirectorySeparatorChar);
                                _engine.Reporting.AddFinding(action, null, null, "Fixed Checksums", false, false, false
                                    , string.Join(":", messages));
                            }
                            else
                            {
                                _engine.Reporting.AddFinding(action, null, null, "Fixed Checksums", false, false, false
                                    , finding.InnerText);
                            }
                        }
                        catch (Exception ex)
                        {
                            _engine.Reporting.AddFinding(action, null, null, "Error updating index file", false, false
                                , false
                                , $"{relativePath}: {ex.Message}");
                        }
                    }
                }
            }

            // Leaves marked operation="delete" that still carry a checksum get it cleared. The
            // "jw" prefix must be bound in nsmgr for this query.
            foreach (XmlNode leafWithOperation in xDoc?.SelectNodes("//jw:leaf[@operation='delete']", nsmgr))
            {
                if (!string.IsNullOrEmpty(leafWithOperation.Attributes["checksum"]?.Value))
                {
                    // The checksum attribute is known to exist here because the condition above
                    // found it non-empty.
                    leafWithOperation.Attributes["checksum"].Value = "";
                    try
                    {
                        using (var writer = XmlWriter.Create(file, settings))
                        {
                            xDoc?.Save(writer);
                        }

                        _engine.Reporting.AddFinding(action, null, null, "Removed Checksums", false, false, false
                            , $"{relativePath}: {leafWithOperation.InnerText}");
                    }
                    catch (Exception ex)
                    {
                        _engine.Reporting.AddFinding(action, null, null, "Error updating index file", false, false
                            , false
                            , $"{relativePath}: {ex.Message}");
                    }
                }
            }

            // This is the regional counterpart: checksum properties of doc-content entries whose
            // operation property is delete (only in files that bind the "jp" prefix).
            foreach (XmlNode probContentTypeWithOperation in nsmgr.HasNamespace("jp") ? xDoc?.SelectNodes("//jp:doc-content[jp:property[@name='operation']='delete']/jp:property[@name='checksum']", nsmgr) : new XmlDocument().ChildNodes)
            {
                // This is the same rule as for leaves: a non-empty checksum property on a deleted
                // doc-content is emptied, then the file is saved and the change reported.
                if (!string.IsNullOrEmpty(probContentTypeWithOperation.InnerText))
                {
                    probContentTypeWithOperation.InnerText = "";
                    try
                    {
                        using (var writer = XmlWriter.Create(file, settings))
                        {
                            xDoc?.Save(writer);
                        }

                        // The title is looked up on the doc-content parent. When it is absent, a
                        // placeholder text is reported instead.
                        var nodeTitle = probContentTypeWithOperation.ParentNode.SelectSingleNode("jp:title", nsmgr);
                        _engine.Reporting.AddFinding(action, null, null, "Removed Checksums", false, false, false
                            , $"{relativePath} : {(nodeTitle != null ? nodeTitle.InnerText : "Title is missing?")}");
                    }
                    catch (Exception ex)
                    {
                        _engine.Reporting.AddFinding(action, null, null, "Error updating index file", false, false
                            , false
                            , $"{relativePath}: {ex.Message}");
                    }
                }
            }

            //flag index.md5 file
            if (file.EndsWith("\\index.xml") ||
                file.EndsWith("/index.xml"))
            {
                // This step runs only for files ending in index.xml with either separator. It
                // takes the first leaf under the m1 administrative section, whose checksum covers
                // another file.
                var md5Leaf = xDoc?.SelectSingleNode(
                    "//m1-administrative-information-and-prescribing-information/leaf", nsmgr);
                var href = md5Leaf.Attributes["xlink:href"].Value;
                // The href uses '/' separators. They are made native and the path is resolved
                // against the index file's directory before hashing.
                href = href.Replace('/', Path.DirectorySeparatorChar);

                href = Path.Combine(Path.GetDirectoryName(file), href);
                var md5 = MD5.ComputeHashString(href);
                var oldMd5 = md5Leaf.Attributes["checksum"].Value;
                // The stored checksum is replaced only when the hash differs. The finding is added
                // before the save, so a failed save reports both the fix and an error.
                if (!md5.Equals(oldMd5))
                {
                    md5Leaf.Attributes["checksum"].Value = md5;
                    _engine.Reporting.AddFinding(action, null, null, "Fixed Checksums", false, false, false
                        , $"{relativePath}: {XmlHelper.GetLeafDescription(md5Leaf, nsmgr)}");

                    try
                    {
                        using (var writer = XmlWriter.Create(file, settings))
                        {
                            xDoc?.Save(writer);
                        }
                    }
                    catch (Exception ex)
                    {
                        _engine.Reporting.AddFinding(action, null, null, "Error updating index file", false, false
                            , false
                            , $"{relativePath}: {ex.Message}");
                    }
                }

                // The index file's own MD5 is computed after all saves above, so it reflects the
                // final content.
                md5 = MD5.ComputeHashString(file);

                var md5Path = Path.Combine(Path.GetDirectoryName(file), "index-md5.txt");

                string indexMD5;

                // The whole of index-md5.txt is read as the stored value. Any difference, such as
                // a trailing newline or letter case, counts as a mismatch and the file is
                // rewritten with just the hash.
                using (var sr = new StreamReader(md5Path))
                {
                    indexMD5 = sr.ReadToEnd();
                }

                if (!indexMD5.Equals(md5))
                {
                    try
                    {
                        File.WriteAllText(md5Path, md5);
                        _engine.Reporting.AddFinding(action, null, null, "Fixed Checksums", false, false, false
                            , md5Path.Replace(_engine.GetVariable("r_app_path", "?"), ""));
                    }
                    catch (Exception ex)
                    {
                        _engine.Reporting.AddFinding(action, null, null, "Error updating index-md5.txt", false, false, false
                            , ex.Message);
                    }
                }
            }
        }

        /// <summary>
        /// Fix Checksums for Standard Content Types
        /// </summary>
        /// <param name="finding">Finding's XmlNode with the file to fix in it's inner text</param>
        /// <param name="xDoc">Index File's XmlDocument</param>
        /// <param name="nsmgr">Xml Namespace Manager</param>
        /// <param name="indexFileName">Index/Index-(*)/*-regional.xml file name</param>
        /// <returns></returns>
        private static bool FixChecksums_Standard(XmlNode finding, XmlDocument xDoc, XmlNamespaceManager nsmgr, string indexFileName)
        {
            // example: 47: @1.1.1.1.2[we]: \9-other\96-non-clinical-pdfmissing[14-8-IQ.txt] Correct (calculated) checksum: df8da6589eff344f575c3d4893d0d429
            // ID in original value: <leaf ID="4437E138-6427-4660-8890-FB729ECB37F3" 
            // operation in original value: xlink:href="04-other-study-reports/04-non-clinical-pdf/14-8-IQ.pdf" xlink:type="simple" operation="new" checksum="a9f7141ab5ed492a69dade8e2e3faba9" 
            var posIdBegin = finding.InnerText.IndexOf("ID=[", StringComparison.Ordinal);
            // Example: "...ID=[ABC] xlink:href=[a/b.pdf] operation=..." gives id "ABC", taken
            // after the 4-character "ID=[" up to "] xlink". It gives href "a/b.pdf", taken after
            // the 12-character "xlink:href=[" up to "] operation".
            var posXlinkHrefBegin = finding.InnerText.IndexOf("xlink:href=[", StringComparison.Ordinal);
            var id = finding.InnerText.Substring(posIdBegin + 4, finding.InnerText.IndexOf("] xlink", StringComparison.Ordinal) - posIdBegin - 4);
            var xlinkHref = finding.InnerText.Substring(posXlinkHrefBegin + 12, finding.InnerText.IndexOf("] operation", StringComparison.Ordinal) - posXlinkHrefBegin - 12);

            // A finding names its file before a ':'. Findings for a regional file are skipped
            // unless the current file is regional.
            if (finding.InnerText.Contains("-regional.xml:") && !indexFileName.Contains("-regional.xml"))
                return false;

            // Likewise, findings raised against index.xml apply only when the current file is
            // index.xml, whichever separator appears.
            if ((finding.InnerText.Contains("\\index.xml:")
                || finding.InnerText.Contains("/index.xml:"))
                && (!indexFileName.Contains("\\index.xml") && !indexFileName.Contains("/index.xml")))
                return false;

            // The label is stripped and the first 32 characters are kept, the length of a hex MD5.
            // For example, "Correct (calculated) checksum: df8d…d429" gives "df8d…d429".
            var correctMD5 = finding.SelectSingleNode("../finding").InnerText
                .Replace("Correct (calculated) checksum: ", "")
                .Substring(0, 32);

            // The leaf must match both the ID and the href. When none matches, nothing changes
            // and false is returned, so the caller neither saves nor reports it as fixed.
            var genericNode = xDoc.SelectSingleNode($"//jw:leaf[@ID='{id}'][@xlink:href='{xlinkHref}']", nsmgr);
            if (genericNode == null)
                return false;

            // The matched leaf is assumed to carry a checksum attribute, which is overwritten in
            // place.
            genericNode.Attributes["checksum"].Value = correctMD5;

            return true;
        }

        /// <summary>
        /// Fix Checksums for Regional Content Types
        /// </summary>
        /// <param name="finding">Finding's XmlNode with the file to fix in it's inner text</param>
        /// <param name="xDoc">Index File's XmlDocument</param>
        /// <param name="nsmgr">Xml Namespace Manager</param>
        /// <param name="indexFileName">Index/Index-(*)/*-regional.xml file name</param>
        /// <returns></returns>
        private static bool FixChecksums_JP_Regional(XmlNode finding, XmlDocument xDoc, XmlNamespaceManager nsmgr, string indexFileName)
        {
            // example: 45: @1.1.1.2.1.1.1.1.1.1.1[w6]: \m1\jp\cover-letter\submission\68-written-confirmation-letter[12-136-IQ.pdf] Correct (calculated) checksum: 5dc348342bf51d4fa1f4f04aec636a25
            // Title in original value: <jp:title>68 Written Confirmation Letter</jp:title> 
            // operation in original value: <jp:content-block jp:param="m1/jp/cover-letter/submission" jp:type="other" xlink:href="68-written-confirmation-letter/12-136-IQ.pdf" xlink:type="simple">

            if (finding.InnerText.Contains("-regional-") && !indexFileName.Contains("-regional-"))
                return false;

            // As in the standard case, index.xml findings are applied only to an index.xml file.
            if ((finding.InnerText.Contains("\\index.xml:")
                || finding.InnerText.Contains("/index.xml:"))
                && (!indexFileName.Contains("\\index.xml") && !indexFileName.Contains("/index.xml")))
                return false;

            var posLeafTitleBegin = finding.InnerText.IndexOf("Title=[", StringComparison.Ordinal);
            var posLeafXlinkHrefBegin = finding.InnerText.IndexOf("xlink:href=[", StringComparison.Ordinal);
            // The title runs from after the 7-character "Title=[" to one before the end, which
            // drops the closing bracket. For example, "...Title=[68 Letter]" gives "68 Letter".
            var leafTitle = finding.InnerText.Substring(posLeafTitleBegin + 7, (finding.InnerText.Length - 1) - posLeafTitleBegin - 7);
            // The href ends at its closing bracket, before the operation and title that may follow.
            var leafXlinkHref = finding.InnerText.Substring(posLeafXlinkHrefBegin + 12, finding.InnerText.IndexOf(']', posLeafXlinkHrefBegin) - posLeafXlinkHrefBegin - 12);
            // The null-conditional covers the whole chain, so a missing sibling finding node gives
            // null instead of an exception.
            var correctMD5 = finding.SelectSingleNode("../finding")?.InnerText
                .Replace("Correct (calculated) checksum: ", "")
                .Substring(0, 32);

            // Only content blocks whose param (plain or jp:param, as in the example above) starts
            // with "m" are searched, and the document is matched on both href and title.
            var regionalNode = xDoc.SelectSingleNode($"//jp:content-block[substring(@param|@jp:param,1,1)='m']/jp:doc-content[@xlink:href='{leafXlinkHref}'][jp:title='{leafTitle}']/jp:property[@name='checksum']", nsmgr);
            // When no matching checksum property exists, nothing is fixed and nothing saved.
            if (regionalNode == null)
                return false;

            // The corrected hash replaces the text of the jp:property element, not an attribute.
            regionalNode.InnerText = correctMD5;

            return true;
        }

        /// <summary>
        /// Get File's Encoding
        /// </summary>
        /// <param name="file">File</param>
        /// <returns>File's encoding</returns>
        private static System.Text.Encoding GetFileEncoding(string file)
        {
            // Byte-order mark detection is on, and the encoding passed in is used when no mark is
            // found.
            using (var sr = new StreamReader(file, System.Text.Encoding.Default, true))
            {
                // An empty file has nothing to detect, so UTF-8 is assumed.
                if (sr.Peek() < 0)
                    return System.Text.Encoding.UTF8;

                // Detection happens only on the first read, so one character is consumed before
                // CurrentEncoding is trusted.
                sr.Read();
                return sr.CurrentEncoding;
            }
        }

        /// <summary>
        /// Create XmlWriter settings
        /// </summary>
        /// <param name="file">Index file's path and name</param>
        /// <returns>XmlWriterSetting object</returns>
        private static XmlWriterSettings CreateXmlWriterSettings(string file)
        {
            // With indenting on, the saved file is re-indented with two spaces. Replace handling
            // turns newlines inside text into CRLF as well.
            return new XmlWriterSettings
            {
                NewLineHandling = NewLineHandling.Replace,
                NewLineChars = "\r\n",
                Indent = true,
                IndentChars = "  ",
                Encoding = GetFileEncoding(file)
            };
        }
    }
}
