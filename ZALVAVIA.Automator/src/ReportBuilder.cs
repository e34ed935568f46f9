/*
 * Builds a validation run's main XML report and its summary XML report in memory, then renders
 * both to HTML through XSLT stylesheets. Initialize resets the two documents and writes a zero
 * counter for each severity. It then adds a group and check tree from the profile, and
 * InitializeReportContext fills the context items and derives the output folder. As the run
 * proceeds, the finding, info, hyperlink, panel and section methods add content to the shared
 * Report document. Rules with a report name other than the main one are routed into SubReportBag
 * objects. Save rolls severity counts up the group tree, optionally drops low-severity checks from
 * a copy, writes the files and closes the sub-reports.
 */
namespace ZALVAVIA.Automator
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.Text;

    using System.Xml;
    using System.Xml.XPath;
    using System.Xml.Linq;
    using System.Xml.Xsl;

    using ZALVAVIA.Automator.Globals;
    using System.Globalization;
    using Common.Logging;


    internal class ReportBuilder
    {
        #region Variable Declaration

        /// <summary>
        /// Creating the logger lazily defers the LogManager lookup until the first error or debug
        /// message is written; every instance shares this one logger.
        /// </summary>
        private static readonly Lazy<ILog> LoggerLazy = new Lazy<ILog>(LogManager.GetLogger<ReportBuilder>);

        private static ILog Logger => LoggerLazy.Value;

        /// <summary>
        /// Holds one SubReportBag per distinct report name; CreateSubReport and GetSubReportBag
        /// search it by name, and Initialize clears it so a restarted run starts without
        /// sub-reports.
        /// </summary>
        List<SubReportBag> _subReportList;
        string _profileName;
        string _sequence;
        string _applicationPath;
        string _reportTitle;
        string _reportDescription;

        /// <summary>
        /// Stylesheet file name, not a path, set by SetGeneralParameters; it is written into the
        /// xml-stylesheet processing instruction and combined with ConfigDir plus Styles when HTML
        /// is rendered.
        /// </summary>
        internal string _mainStylesheet;
        string _summaryStylesheet;
        /// <summary>
        /// Negation of r_keep_raw_xml_reports, whose default is true, so the flag stays false
        /// unless that variable is switched off; Initialize and SetGeneralParameters both refresh
        /// it.
        /// </summary>
        bool _deleteXmlReports;

        /// <summary>
        /// UTC start of the run, set at the end of Initialize; FinalizeContextInfo may replace it
        /// with the parsed UTC date context item before computing the runtime.
        /// </summary>
        DateTime _startValidationTimestamp;

        /// <summary>
        /// Pool URL and pool path come from the app pool variables; _useAppPoolURL is true only
        /// when both are non-empty, and only then does MakeURL rewrite paths.
        /// </summary>
        internal string _poolURL;
        internal string _poolPath;
        internal bool _useAppPoolURL;

        #endregion

        #region Properties

        internal IProfileData ProfileData { get; set; }

        internal IWorkflowRuntimeData RuntimeData { get; set; }

        internal ILicenseData LicenseData { get; set; }

        internal ZALVAVIA.Automator.Globals.Extension Extension { get; set; }

        /// <summary>
        /// Number of failed XSLT renderings from CreateHtmlReport, with their messages collected
        /// line by line in HtmlErrors; Initialize resets both, Save does not.
        /// </summary>
        internal int HtmlErrorCount { get; set; }

        internal string HtmlErrors { get; set; }

        internal string ConfigDir { get; set; }

        internal XmlDocument Report { get; set; }
        internal XmlDocument SummaryReport { get; set; }

        public string MainReportFileNameHtml { get; set; }
        public string SummaryReportFileNameHtml { get; set; }

        public string SummaryReportFileName { get; set; }
        public string MainReportFileName { get; set; }

        public string SubReportFileNameCommonPart { get; set; }

        public string ReportFolder { get; set; }

        public string ReportSubFolder { get; set; }

        internal string BrandingText { get; set; }

        internal string AppName { get; set; }

        internal string ReportPrefix { get; set; }
        internal string ReportSummaryPrefix { get; set; }

        /// <summary>
        /// Save sets this to true before any filtering or writing; once it is true
        /// AddModifiedSettings returns at once, and Initialize sets it back to false.
        /// </summary>
        internal bool SnapshotTaken { get; set; }
        /// <summary>
        /// Wrapped in Lazy so r_cut_off_text_from_findings is read on the first CutOffPathInfo call
        /// rather than in Initialize; each Initialize installs a new Lazy, so a restarted workflow
        /// reads the variable again.
        /// </summary>
        internal Lazy<string> CutOff { get; set; }

        /// <summary>
        /// Read from the app setting disable_long_path_support with a default of true; only when it
        /// is false does CutOffPathInfo strip the long-path prefixes.
        /// </summary>
        internal bool DisableLongPathSupport { get; set; }

        internal string ConfigPackageVersion { get; set; }
        internal string I18NProfileStatus { get; set; }
        /// <summary>
        /// Number of panel pages already split off by CreateNewPanelsReport; 0 means the current
        /// document is the main page, and a value n makes Save write a file with the suffix _n.
        /// </summary>
        int _splitCount;

        #endregion

        /// <summary>
        /// Only stores the collaborators and reads the general parameters; Report and SummaryReport
        /// stay null until Initialize runs, so every method that touches the report needs
        /// Initialize first.
        /// </summary>
        internal ReportBuilder(IProfileData p, IWorkflowRuntimeData r, ZALVAVIA.Automator.Globals.Extension extension, ILicenseData l)
        {
            ProfileData = p;
            RuntimeData = r;
            LicenseData = l;
            Extension = extension;
            ReportFolder = "";
            MainReportFileName = "";
            _profileName = "";
            _subReportList = new List<SubReportBag>();
            _deleteXmlReports = false;
            // Called here so the stylesheet names exist before Initialize writes them into the
            // processing instructions; Initialize itself does not refresh them.
            SetGeneralParameters();
        }

        /// <summary>
        /// Kann sein, dass diese Methode mehrfach aufgerufen wird (Workflow neu gestartet wird) => alles was hier drin steht muss mehrfach ausgeführt werden können!
        /// </summary>
        internal void Initialize(string applicationPath, string sequence, string reportFolder, string profile, bool skipFileCreation, TimeZoneInfo userTimeZone)
        {
            SkipFileCreation = skipFileCreation;
            UserTimeZone = userTimeZone;

            // The logo file is read on every Initialize. A missing root or logo element leaves
            // Base64Logo null, while a missing file makes XDocument.Load throw out of this method.
            XDocument xdocLogoRoot = XDocument.Load(System.IO.Path.Combine(Config.ConfigPath, "Styles", "logo.sd7"));
            string configBase64Logo = xdocLogoRoot.Element("root")?.Element("logo")?.Value;

            Base64Logo = configBase64Logo;

            SnapshotTaken = false;
            // The previous run's documents are emptied before the new documents below replace
            // these fields.
            if (Report != null) Report.RemoveAll();
            if (SummaryReport != null) SummaryReport.RemoveAll();
            CutOff = new Lazy<string>(() =>
            {
                return Extension.GetVariable("r_cut_off_text_from_findings", "");
            });
            DisableLongPathSupport = Config.GetAppSetting("disable_long_path_support", true);

            HtmlErrorCount = 0;
            HtmlErrors = "";
            ReportFolder = reportFolder;
            _profileName = profile;
            _deleteXmlReports = !Extension.GetVariable("r_keep_raw_xml_reports", true);

            Report = new XmlDocument();
            SummaryReport = new XmlDocument();

            // Config path ending in a backslash; Save, FillSummaryReport and CreateNewPanelsReport
            // look up stylesheets in its Styles subfolder.
            ConfigDir = RuntimeData.Get<string>("r_config_path_backslash");

            // The main prefix comes from the app setting or a localized default, and a non-empty
            // p_report_name then overrides it. The summary prefix is built separately and
            // p_report_name does not affect it.
            ReportPrefix = Config.GetAppSetting("report_prefix", I18N.L10N("__I18N_REPORT_REPORT_PREFIX").Trim());
            ReportSummaryPrefix = Config.GetAppSetting("report_summary_prefix", I18N.L10N("__I18N_REPORT_REPORT_PREFIX").Trim() + I18N.L10N("__I18N_REPORT_REPORTSUMMARY_PREFIX"));
            string name = ProfileData.Get<string>("p_report_name", "");
            if (!string.IsNullOrEmpty(name)) ReportPrefix = name;

            // The root element is added first, then the declaration and the stylesheet instruction
            // are each inserted before it. This gives the prolog order declaration, processing
            // instruction, root.
            Report.AppendChild(Report.CreateElement("eValidatorReport"));
            SummaryReport.AppendChild(SummaryReport.CreateElement("eValidatorReport"));

            Report.InsertBefore(Report.CreateXmlDeclaration("1.0", Encoding.UTF8.HeaderName, "yes"), Report.DocumentElement);
            SummaryReport.InsertBefore(SummaryReport.CreateXmlDeclaration("1.0", Encoding.UTF8.HeaderName, "yes"), SummaryReport.DocumentElement);

            XmlProcessingInstruction xmlProcessingInstruction = Report.CreateProcessingInstruction("xml-stylesheet", "type=\"text/xsl\" href=\"" + _mainStylesheet + "\"");
            Report.InsertBefore(xmlProcessingInstruction, Report.DocumentElement);
            xmlProcessingInstruction = SummaryReport.CreateProcessingInstruction("xml-stylesheet", "type=\"text/xsl\" href=\"" + _summaryStylesheet + "\"");
            SummaryReport.InsertBefore(xmlProcessingInstruction, SummaryReport.DocumentElement);

            // AddContext writes into these context elements of both documents, so they must exist
            // before InitializeReportContext runs.
            XmlElement nContext = Report.CreateElement("context");
            Report.DocumentElement.AppendChild(nContext);
            nContext = SummaryReport.CreateElement("context");
            SummaryReport.DocumentElement.AppendChild(nContext);

            XmlElement nResults = Report.CreateElement("results");
            // Severities are fetched by consecutive level numbers starting at 1 until GetSeverity
            // returns null. With levels 1 to 3, the loop adds three counters and stops at
            // GetSeverity(4). A gap in the numbering ends the loop early.
            int iSeverity = 1;
            Severity severity;
            while ((severity = ProfileData.GetSeverity(iSeverity++)) != null)
            {
                XmlNode nResult = nResults.AppendChild(Report.CreateElement("severity"));
                nResult.Attributes.Append(XmlHelper.Attr(Report, "level", severity.Level.ToString()));
                nResult.Attributes.Append(XmlHelper.Attr(Report, "i18n", severity.Name));
                nResult.Attributes.Append(XmlHelper.Attr(Report, "name", I18N.L10N(severity.Name)));
                nResult.Attributes.Append(XmlHelper.Attr(Report, "reportcolor", severity.Color));
                nResult.Attributes.Append(XmlHelper.Attr(Report, "count", "0"));
            }
            // Placeholders that SetGroupResults overwrites on Save with the colour of the worst
            // severity found and the passed, warnings or failed text.
            nResults.Attributes.Append(XmlHelper.Attr(Report, "reportcolor_toplevel", ProfileData.DefaultColor));
            nResults.Attributes.Append(XmlHelper.Attr(Report, "report_result_text", ""));
            nResults.Attributes.Append(XmlHelper.Attr(Report, "report_result_ok", ""));
            nResults.Attributes.Append(XmlHelper.Attr(Report, "report_result_ok_color", ProfileData.DefaultColor));
            Report.DocumentElement.AppendChild(nResults);

            // The summary gets the same per-severity counters but only the top-level colour
            // attribute, not the result text or ok flag.
            nResults = SummaryReport.CreateElement("results");
            iSeverity = 1;
            while ((severity = ProfileData.GetSeverity(iSeverity++)) != null)
            {
                XmlNode nResult = nResults.AppendChild(SummaryReport.CreateElement("severity"));
                nResult.Attributes.Append(XmlHelper.Attr(SummaryReport, "level", severity.Level.ToString()));
                nResult.Attributes.Append(XmlHelper.Attr(SummaryReport, "i18n", severity.Name));
                nResult.Attributes.Append(XmlHelper.Attr(SummaryReport, "name", I18N.L10N(severity.Name)));
                nResult.Attributes.Append(XmlHelper.Attr(SummaryReport, "reportcolor", severity.Color));
                nResult.Attributes.Append(XmlHelper.Attr(SummaryReport, "count", "0"));
            }
            nResults.Attributes.Append(XmlHelper.Attr(SummaryReport, "reportcolor_toplevel", ProfileData.DefaultColor));
            SummaryReport.DocumentElement.AppendChild(nResults);

            // Only the main report gets the group and check tree; FillSummaryReport later copies
            // the results of selected groups into the summary.
            foreach (IWorkflowCompositeItem group in ProfileData.GetRootGroups())
            {
                CreateGroupTree(group, Report.DocumentElement);
            }

            _reportTitle = Extension.GetVariable<string>("p_report_title", "");
            _reportDescription = Extension.GetVariable<string>("p_report_description", "");
            _subReportList.Clear();


            // Must follow the creation of the context elements and the assignment of ReportFolder.
            // It appends context items and extends ReportFolder with application, sequence and
            // optional date segments. Its -1 result for an uncreatable folder is not checked here.
            InitializeReportContext(applicationPath, sequence);

            // Uses the folder as extended by InitializeReportContext; Save recomputes this name
            // with a page suffix once pages have been split.
            MainReportFileName = System.IO.Path.Combine(ReportFolder, ReportPrefix + ".xml");
            RuntimeData.Set<string>("r_report_file_xml", MainReportFileName);

            // Reset last, so a restarted run measures its runtime from here and starts again at
            // the main page.
            _startValidationTimestamp = DateTime.UtcNow;
            _splitCount = 0;
        }

        /// <summary>
        /// Renders an XML report into an HTML file beside it by replacing the last '.xml' in the
        /// path, so 'C:\r\Report.xml' becomes 'C:\r\Report.html'. Every failure is caught, logged
        /// and added to HtmlErrorCount and HtmlErrors instead of being thrown to the caller.
        /// </summary>
        internal void CreateHtmlReport(string xmlFile, string stylesheet)
        {
            XPathDocument xpathDocument = new XPathDocument(xmlFile);

            // The resolver carries the process's default network credentials and is passed to
            // XslCompiledTransform.Load, which uses it to resolve the stylesheet's imports and
            // includes.
            XmlUrlResolver res = new XmlUrlResolver();
            res.Credentials = CredentialCache.DefaultCredentials;

            // Load the Xsl Engine
            XslCompiledTransform xslt = new XslCompiledTransform();

            try
            {
                // For a stylesheet path containing eValidatorAux.xslt, a copy with a prefixed name
                // is made and every 'href' in it is renamed to 'hrefxxxxxx'. The copy is compiled
                // and applied, the marker is renamed back in the produced HTML, and the copy is
                // deleted. The deletion only happens when no earlier step threw.
                if (stylesheet.Contains("eValidatorAux.xslt")) // quick patch for eVal4 style
                {
                    string nStylesheet = stylesheet.Replace("eValidatorAux.xslt", "xxxxxxeValidatorAux.xslt");

                    System.IO.File.Copy(stylesheet, nStylesheet, true);
                    string strTemp = System.IO.File.ReadAllText(nStylesheet);
                    strTemp = strTemp.Replace("href", "hrefxxxxxx");
                    System.IO.File.WriteAllText(nStylesheet, strTemp, Encoding.UTF8);

                    xslt.Load(nStylesheet, null, res);

                    XmlWriterSettings settings = new XmlWriterSettings();
                    settings.Indent = true;

                    // A path without '.xml' gives LastIndexOf -1, so Substring throws and the
                    // catch below records the error as a failed HTML rendering.
                    int strIndex = xmlFile.LastIndexOf(".xml");
                    string htmlPath = xmlFile.Substring(0, strIndex) + ".html";
                    // The writer takes the stylesheet's own xsl:output settings, so the stylesheet
                    // decides indentation and output method.
                    XmlWriter writer = XmlWriter.Create(htmlPath, xslt.OutputSettings);
                    xslt.Transform(xpathDocument, null, writer);
                    writer.Flush();
                    writer.Close();

                    strTemp = System.IO.File.ReadAllText(htmlPath);
                    strTemp = strTemp.Replace("hrefxxxxxx", "href");
                    System.IO.File.WriteAllText(htmlPath, strTemp, Encoding.UTF8);

                    System.IO.File.Delete(nStylesheet);
                }
                else
                {
                    xslt.Load(stylesheet, null, res);

                    XmlWriterSettings settings = new XmlWriterSettings();
                    settings.Indent = true;

                    int strIndex = xmlFile.LastIndexOf(".xml");
                    string htmlPath = xmlFile.Substring(0, strIndex) + ".html";
                    XmlWriter writer = XmlWriter.Create(htmlPath, xslt.OutputSettings);
                    xslt.Transform(xpathDocument, null, writer);
                    writer.Close();
                }
            }
            catch (Exception ex)
            {
                HtmlErrorCount++;
                Logger.Error(h => h(I18N.L10N("__I18N_REPORT_EXCEPTION")));
                Logger.Error(h => h("CreateHtmlReport for {0}:{1}", xmlFile, ex.Message));
                HtmlErrors += I18N.L10N("i18n_txt_rpt_reporting_html_failed") + xmlFile + ":" + ex.Message + "\n";
            }

        }

        /// <summary>
        /// Adds or refreshes the context items that depend on the whole run: application, link
        /// cut-off, sequence lists, runtime, PDF pages, header texts, labels and logo. Save calls
        /// it on every save, including page splits, and AddContext replaces existing values unless
        /// replace is false.
        /// </summary>
        internal void FinalizeContextInfo()
        {
            // The application path and name items are only added when missing, so values written
            // earlier through AddContext are kept.
            XmlNode itemAppPath = Report.DocumentElement.SelectSingleNode(string.Format("context/item[@i18n='{0}']", "__I18N_RPT_APP_PATH"));
            XmlNode itemApp = Report.DocumentElement.SelectSingleNode(string.Format("context/item[@i18n='{0}']", "__I18N_RPT_APPLICATION"));

            // A non-empty r_app_single_file marks a single-file run. The file path and its file
            // name fill the two items, and the link cut-off is shown as not configured.
            if (!string.IsNullOrEmpty(RuntimeData.Get<string>("r_app_single_file", "")))
            {
                if (itemAppPath == null) AddContext("__I18N_RPT_APP_PATH", RuntimeData.Get<string>("r_app_single_file"));
                if (itemApp == null) AddContext("__I18N_RPT_APPLICATION", Path.GetFileName(RuntimeData.Get<string>("r_app_single_file")));
                AddContext("__I18N_RPT_LINK_URL_CUT_OFF", "---NOT CONFIGURED---");
            }
            else
            {
                // Drops one trailing backslash, so 'D:\apps\MyApp\' becomes 'D:\apps\MyApp'.
                if (itemAppPath == null) AddContext("__I18N_RPT_APP_PATH", _applicationPath.EndsWith("\\") ? _applicationPath.Substring(0, _applicationPath.Length - 1) : _applicationPath);
                if (itemApp == null) AddContext("__I18N_RPT_APPLICATION", AppName);

                string cut_off = String.Empty;

                // Computes the cut-off shown in the report. With r_cut_off_pool_url_from_links on,
                // its default, the pool URL is used when set and gets a trailing '/' appended;
                // otherwise r_cut_off_text_from_findings is used. With the flag off the value
                // stays empty.
                string local_cut_off_text = Extension.GetVariable("r_cut_off_text_from_findings", "");
                bool local_pool_url = Extension.GetVariable("r_cut_off_pool_url_from_links", true);

                if (local_pool_url)
                {
                    if (local_pool_url && !string.IsNullOrEmpty(_poolURL)) // local pool URL
                    {
                        cut_off = _poolURL;
                        if (!_poolURL.EndsWith("/")) cut_off += "/";
                    }
                    else // cut off text
                    {
                        cut_off = local_cut_off_text;
                    }
                }

                {
                    // force NOT CONFIGURED if string is empty
                    if (string.IsNullOrEmpty(cut_off.Trim()) || cut_off.Length < 2) cut_off = "---NOT CONFIGURED---";

                    // Whitespace-only or single-character values have already been replaced by the
                    // not-configured placeholder at this point.
                    AddContext("__I18N_RPT_LINK_URL_CUT_OFF", cut_off);
                }
            }
            // Sequence information is computed only for the eCTD and SequenceBased formats,
            // compared case-insensitively; all other formats get 'n/a' for the three sequence
            // items.
            if (ProfileData.Format.Equals("eCTD", StringComparison.InvariantCultureIgnoreCase) || ProfileData.Format.Equals("SequenceBased", StringComparison.InvariantCultureIgnoreCase))
            {
                try
                {
                    // Lists the earlier sequences found beside the current one; an empty list
                    // becomes 'n/a' and any exception becomes '?'.
                    string precedingSeqs = GetOptimizedSequenceList(RuntimeData.Get<string>("r_app_path"));
                    if (string.IsNullOrEmpty(precedingSeqs)) precedingSeqs = "n/a";
                    AddContext("__I18N_REPORT_PRECEDINGSEQS", precedingSeqs);
                }
                catch
                {
                    AddContext("__I18N_REPORT_PRECEDINGSEQS", "?");
                }

                if (Extension.GetVariable("r_context_info_sequences", true))
                {
                    List<string> referencedSequences = Extension.GetVariable<List<string>>("r_referenced_seqs", null);
                    List<string> missingSequences = Extension.GetVariable<List<string>>("r_missing_seqs", null);

                    if (referencedSequences != null)
                    {
                        // List.Sort orders the strings as text, which matches numeric order only
                        // while all names have the same number of digits, as with zero-padded 0001
                        // to 0012.
                        referencedSequences.Sort();
                        string s = "";
                        OptimizeSummary(referencedSequences);
                        s = "";
                        foreach (string seq in referencedSequences)
                        {
                            // Renders the optimized list: a real entry adds 'seq,' and a run of
                            // '-1' markers adds a single '-'. For example, 0001,0002,0003,0005 is
                            // optimized to 0001,-1,0003,0005 and built up as '0001,-0003,0005,'.
                            // The trailing comma is then cut and ',-' becomes '-', giving
                            // '0001-0003,0005'.
                            s += seq == "-1" ? !s.EndsWith("-") ? "-" : "" : seq + ",";
                        }
                        if (s.EndsWith(",")) s = s.Remove(s.Length - 1);
                        s = s.Replace(",-", "-");
                        if (string.IsNullOrEmpty(s)) s = "n/a";
                        AddContext("__I18N_REPORT_REFERENCEDSEQS", s);
                    }
                    else AddContext("__I18N_REPORT_REFERENCEDSEQS", "n/a");

                    if (missingSequences != null)
                    {
                        missingSequences.Sort();
                        string s = "";
                        OptimizeSummary(missingSequences);
                        s = "";
                        foreach (string seq in missingSequences)
                        {
                            // Same rendering as for the referenced sequences; an empty result
                            // becomes 'n/a'.
                            s += seq == "-1" ? !s.EndsWith("-") ? "-" : "" : seq + ",";
                        }
                        if (s.EndsWith(",")) s = s.Remove(s.Length - 1);
                        s = s.Replace(",-", "-");
                        if (string.IsNullOrEmpty(s)) s = "n/a";
                        AddContext("__I18N_REPORT_MISSINGSEQS", s);
                    }
                    else AddContext("__I18N_REPORT_MISSINGSEQS", "n/a");
                }
            }
            else
            {
                AddContext("__I18N_REPORT_PRECEDINGSEQS", "n/a");
                AddContext("__I18N_REPORT_MISSINGSEQS", "n/a");
                AddContext("__I18N_REPORT_REFERENCEDSEQS", "n/a");
            }


            TimeSpan ts = new TimeSpan();

            // If the UTC date item written by InitializeReportContext parses with DateTime.Parse,
            // it becomes the start time. A parse failure is ignored and the timestamp from
            // Initialize stays.
            XmlNode node = Report.DocumentElement.SelectSingleNode(string.Format("context/item[@i18n='{0}']", "__I18N_RPT_DATETIME_UTC"));

            if (node != null && !string.IsNullOrEmpty(node.InnerText.Trim()))
            {
                try
                {
                    _startValidationTimestamp = DateTime.Parse(node.InnerText.Trim());
                }
                catch { }
            }

            ts = DateTime.UtcNow - _startValidationTimestamp;

            // Only the Hours, Minutes and Seconds components are formatted, so whole days are not
            // shown; a run of 25 h 3 min 4 s appears as '01:03:04'.
            AddContext("__I18N_RPT_RUNTIME", ts.Hours.ToString("00") + ":" + ts.Minutes.ToString("00") + ":" + ts.Seconds.ToString("00"));

            if (Extension.GetVariable("p_report_show_pdf_info", true))
            {
                // With baseline optimization enabled and a previous cache present, the page total
                // is always shown with a localized suffix, even when it is 0. Otherwise it is
                // shown only when above 0.
                if (RuntimeData.Get<bool>("r_baseline_optimization_enabled", false) && RuntimeData.Get<XmlDocument>("r_baseline_optimization_previous_cache", null) != null)
                {
                    AddContext("__I18N_RPT_TOTAL_PDF_PAGES", RuntimeData.Get<double>("r_pdf_total_pages", 0).ToString() + I18N.L10N("i18n_rpt_baseline_impact"));
                }
                else
                {
                    if (RuntimeData.Get<double>("r_pdf_total_pages", 0) > 0)
                    {
                        AddContext("__I18N_RPT_TOTAL_PDF_PAGES", RuntimeData.Get<double>("r_pdf_total_pages", 0).ToString());
                    }
                }
            }

            // replace is false, so a title or description item that already holds text keeps it
            // instead of taking the profile values.
            AddContext("__I18N_RPT_HEADER_TITLE", _reportTitle, false);
            AddContext("__I18N_RPT_HEADER_DESCRIPTION", _reportDescription, false);

            // Reads the item that InitializeReportContext created; if it were missing, the
            // InnerText access would throw NullReferenceException, and Save's outer catch would
            // log it.
            string profileStatus = Report.DocumentElement.SelectSingleNode(string.Format("context/item[@i18n='{0}']", "__I18N_RPT_PROFILESTATUS")).InnerText;
            if (RuntimeData.Get<bool>("r_baseline_optimization_enabled", false) && RuntimeData.Get<XmlDocument>("r_baseline_optimization_previous_cache", null) != null)
            {
                profileStatus += I18N.L10N("i18n_rpt_baseline_optimization");
                AddContext("__I18N_RPT_PROFILESTATUS", profileStatus, false);
            }

            // Label items carry an empty value or a fallback word; AddContext still stores the
            // localized caption of each in the item's name attribute.
            AddContext("__I18N_RPT_FOLD_ALL", I18N.L10NEx("__I18N_RPT_FOLD_ALL", "Fold"));
            AddContext("__I18N_RPT_UNFOLD_ALL", I18N.L10NEx("__I18N_RPT_UNFOLD_ALL", "Unfold"));

            AddContext("__I18N_RPT_TABLE_OF_CONTENT", "");
            AddContext("__I18N_RPT_GENERAL_INFORMATION", "");
            AddContext("__I18N_RPT_STRUCTURED_OVERVIEW", "");
            AddContext("__I18N_RPT_DETAILS", "");
            AddContext("__I18N_RPT_ADDITIONAL_INFORMATION", "");
            AddContext("__I18N_RPT_OVERVIEW_START", "");
            AddContext("__I18N_RPT_OVERVIEW_END", "");
            AddContext("__I18N_RPT_SKIPPED", "");
            AddContext("__I18N_RPT_APPENDIX", "");

            // Base64Logo was read from logo.sd7 in Initialize; AddContext stores a null value as
            // an empty item.
            AddContext("__I18N_RPT_LOGO_BASE64", Base64Logo);
        }

        /// <summary>
        /// Adds a changedsettings block to the context of both documents. It lists the profile
        /// settings that differ from their defaults, plus entries for a changed initial sequence
        /// and for alternative root paths. Each call appends a new block, and nothing here checks
        /// for one already present.
        /// </summary>
        internal void AddModifiedSettings()
        {
            // After Save has taken its snapshot, or for the AutoDetect profile, no block is
            // written.
            if (SnapshotTaken) return;

            if (ProfileData.FullName.EndsWith("AutoDetect.xml", StringComparison.InvariantCultureIgnoreCase)) return;

            // The indexer returns the first child element named context, which is the one created
            // in Initialize.
            XmlNode nChangedSettings = Report.DocumentElement["context"].AppendChild(Report.CreateElement("changedsettings"));
            nChangedSettings.Attributes.Append(XmlHelper.Attr(Report, "name", I18N.L10N("i18n_txt_rpt_elem_changed_settings")));
            nChangedSettings.Attributes.Append(XmlHelper.Attr(Report, "OLD", I18N.L10N("i18n_txt_rpt_elem_changed_setting_value_old")));
            nChangedSettings.Attributes.Append(XmlHelper.Attr(Report, "NEW", I18N.L10N("i18n_txt_rpt_elem_changed_setting_value_new")));

            XmlNode nSummaryChangedSettings = SummaryReport.DocumentElement["context"].AppendChild(SummaryReport.CreateElement("changedsettings"));
            nSummaryChangedSettings.Attributes.Append(XmlHelper.Attr(SummaryReport, "name", I18N.L10N("i18n_txt_rpt_elem_changed_settings")));
            nSummaryChangedSettings.Attributes.Append(XmlHelper.Attr(SummaryReport, "OLD", I18N.L10N("i18n_txt_rpt_elem_changed_setting_value_old")));
            nSummaryChangedSettings.Attributes.Append(XmlHelper.Attr(SummaryReport, "NEW", I18N.L10N("i18n_txt_rpt_elem_changed_setting_value_new")));

            List<string[]> lChangedSettings = new List<string[]>();
            // If the lookup throws, the error is logged only for unencrypted profiles. The block
            // is still written, holding only its header attributes.
            try
            {
                lChangedSettings.AddRange(ProfileData.GetModifiedProfileSettings(true));
            }
            catch (Exception err)
            {
                if (!ProfileData.IsEncrypted)
                {
                    Logger.Error("Error getting modified settings. This can happen when rule guids are not unique.", err);
                }
            }

            // Each entry is read as [i18n key, display name, old value, new value], so every array
            // needs at least four members, or IndexOutOfRangeException leaves this method.
            foreach (string[] key_value in lChangedSettings)
            {
                XmlNode nChangedSetting = nChangedSettings.AppendChild(Report.CreateElement("changedsetting"));
                XmlNode nSummaryChangedSetting = nSummaryChangedSettings.AppendChild(SummaryReport.CreateElement("changedsetting"));
                nChangedSetting.Attributes.Append(XmlHelper.Attr(Report, "i18n", key_value[0]));
                XmlHelper.Append(Report, nChangedSetting, "name", key_value[1]).Attributes.Append(XmlHelper.Attr(Report, "name", I18N.L10N("i18_txt_rpt_elem_changed_setting_name")));
                XmlHelper.Append(Report, nChangedSetting, "changedsetting_value_old", key_value[2]);
                XmlHelper.Append(Report, nChangedSetting, "changedsetting_value_new", key_value[3]);
                nSummaryChangedSetting.Attributes.Append(XmlHelper.Attr(SummaryReport, "i18n", key_value[0]));
                XmlHelper.Append(SummaryReport, nSummaryChangedSetting, "name", key_value[1]).Attributes.Append(XmlHelper.Attr(SummaryReport, "name", I18N.L10N("i18_txt_rpt_elem_changed_setting_name")));
                XmlHelper.Append(SummaryReport, nSummaryChangedSetting, "changedsetting_value_old", key_value[2]);
                XmlHelper.Append(SummaryReport, nSummaryChangedSetting, "changedsetting_value_new", key_value[3]);
            }

            //- initial_sequence
            if (!RuntimeData.Get<string>("r_app_sequence_initial", "0000").Equals(RuntimeData.Get<string>("r_app_sequence_initial_default", "0000")))
            {
                // This entry exists only when r_app_sequence_initial differs from
                // r_app_sequence_initial_default. Both default to '0000', so with neither variable
                // set nothing is added. The default is listed as the old value and the current
                // value as the new one.
                XmlNode nChangedSetting = nChangedSettings.AppendChild(Report.CreateElement("changedsetting"));
                XmlNode nSummaryChangedSetting = nSummaryChangedSettings.AppendChild(SummaryReport.CreateElement("changedsetting"));
                nChangedSetting.Attributes.Append(XmlHelper.Attr(Report, "i18n", "initial_sequence"));
                XmlHelper.Append(Report, nChangedSetting, "name", I18N.L10N("__I18N_INITIAL_SEQUENCE")).Attributes.Append(XmlHelper.Attr(Report, "name", I18N.L10N("i18_txt_rpt_elem_changed_setting_name")));
                XmlHelper.Append(Report, nChangedSetting, "changedsetting_value_old", RuntimeData.Get<string>("r_app_sequence_initial_default", "0000"));
                XmlHelper.Append(Report, nChangedSetting, "changedsetting_value_new", RuntimeData.Get<string>("r_app_sequence_initial", ""));
                nSummaryChangedSetting.Attributes.Append(XmlHelper.Attr(SummaryReport, "i18n", "initial_sequence"));
                XmlHelper.Append(SummaryReport, nSummaryChangedSetting, "name", I18N.L10N("__I18N_INITIAL_SEQUENCE")).Attributes.Append(XmlHelper.Attr(SummaryReport, "name", I18N.L10N("i18_txt_rpt_elem_changed_setting_name")));
                XmlHelper.Append(SummaryReport, nSummaryChangedSetting, "changedsetting_value_old", RuntimeData.Get<string>("r_app_sequence_initial_default", "0000"));
                XmlHelper.Append(SummaryReport, nSummaryChangedSetting, "changedsetting_value_new", RuntimeData.Get<string>("r_app_sequence_initial", ""));
            }

            //- alternative root
            if (!string.IsNullOrEmpty(RuntimeData.Get<string>("r_alternative_root_paths", "")))
            {
                // Alternative roots have no default, so their old value is written empty and their
                // new value is the raw r_alternative_root_paths text.
                XmlNode nChangedSetting = nChangedSettings.AppendChild(Report.CreateElement("changedsetting"));
                XmlNode nSummaryChangedSetting = nSummaryChangedSettings.AppendChild(SummaryReport.CreateElement("changedsetting"));
                nChangedSetting.Attributes.Append(XmlHelper.Attr(Report, "i18n", "alternative_root"));
                XmlHelper.Append(Report, nChangedSetting, "name", I18N.L10N("__I18N_ALTERNATIVE_ROOT")).Attributes.Append(XmlHelper.Attr(Report, "name", I18N.L10N("i18_txt_rpt_elem_changed_setting_name")));
                XmlHelper.Append(Report, nChangedSetting, "changedsetting_value_old", "");
                XmlHelper.Append(Report, nChangedSetting, "changedsetting_value_new", RuntimeData.Get<string>("r_alternative_root_paths", ""));
                nSummaryChangedSetting.Attributes.Append(XmlHelper.Attr(SummaryReport, "i18n", "alternative_root"));
                XmlHelper.Append(SummaryReport, nSummaryChangedSetting, "name", I18N.L10N("__I18N_ALTERNATIVE_ROOT")).Attributes.Append(XmlHelper.Attr(SummaryReport, "name", I18N.L10N("i18_txt_rpt_elem_changed_setting_name")));
                XmlHelper.Append(SummaryReport, nSummaryChangedSetting, "changedsetting_value_old", "");
                XmlHelper.Append(SummaryReport, nSummaryChangedSetting, "changedsetting_value_new", RuntimeData.Get<string>("r_alternative_root_paths", ""));
            }

        }

        /// <summary>
        /// Writes the current report state. It refreshes general parameters, finalizes the context,
        /// rolls severity counts up the groups, optionally filters by minimum severity, then writes
        /// XML and HTML for the main, summary and sub-reports. CreateNewPanelsReport also calls it
        /// once per page split. Exceptions are logged, not thrown.
        /// </summary>
        internal void Save()
        {
            try
            {
                SetGeneralParameters();
                FinalizeContextInfo();

                // The page suffix only goes into the file name, and ReportPrefix is restored right
                // after. Prefix 'Report' with _splitCount 2 saves 'Report_2.xml' and keeps
                // 'Report' for the next page. The summary file name never gets a suffix.
                string orgReportPrefix = ReportPrefix;
                if (_splitCount > 0)
                {
                    ReportPrefix = ReportPrefix + "_" + _splitCount.ToString();
                }

                MainReportFileName = System.IO.Path.Combine(ReportFolder, ReportPrefix + ".xml");
                SummaryReportFileName = System.IO.Path.Combine(ReportFolder, ReportSummaryPrefix + ".xml");

                ReportPrefix = orgReportPrefix;
                // Keeps the live document, because the filter below works on a deep copy assigned
                // to Report. The live document is put back afterwards even if the inner block
                // threw, so checks removed from the file stay available for further findings.
                XmlDocument liveReport = Report;

                try
                {
                    SnapshotTaken = true;

                    CheckForProcessingErrors(Report);
                    // Counts are rolled up on the live document before filtering, so the severity
                    // totals in the saved file include checks the filter then removes.
                    SetGroupResults();

                    // minimum severity & info handling (report level reduction)
                    string min_sev = ProfileData.Get<string>("p_report_min_severity", "");
                    bool keepinfo = ProfileData.Get<bool>("p_report_keep_info", false);
                    // p_report_min_severity is compared as a string with CompareTo. A check whose
                    // result level sorts before it is removed, unless p_report_keep_info is set
                    // and the check has an infoonly subject. Checks that never got a finding have
                    // an empty level, which sorts before any non-empty value, so they go too.
                    // Levels of different digit counts compare as text: '10' sorts before '9'.
                    if (!string.IsNullOrEmpty(min_sev))
                    {
                        Report = (XmlDocument)Report.CloneNode(true);
                        // cleanup checks
                        foreach (XmlNode nCheck in Report.SelectNodes("//check"))
                        {
                            string sev = nCheck.SelectSingleNode("result/@level").Value;
                            if (sev.CompareTo(min_sev) < 0 && (!keepinfo || nCheck.SelectNodes("findings/subject/infoonly").Count == 0))
                            {
                                nCheck.ParentNode.RemoveChild(nCheck);
                            }
                        }

                        bool node_removed;

                        // cleanup empty groups
                        node_removed = false;
                        // node_removed is true when a pass removed nothing, and passes repeat
                        // until then. Removing a child can empty its parent: a group whose only
                        // child is an empty subgroup counts as non-empty while that subgroup is
                        // present, so it is removed in a later pass.
                        while (!node_removed)
                        {
                            node_removed = true;
                            foreach (XmlNode nGroup in Report.SelectNodes("//group"))
                            {
                                if (nGroup.SelectNodes("check").Count == 0 && nGroup.SelectNodes("group").Count == 0)
                                {
                                    nGroup.ParentNode.RemoveChild(nGroup);
                                    node_removed = false;
                                }
                            }
                        }

                        // cleanup severity counter values
                        foreach (XmlNode nSeverity in Report.SelectNodes("//results/severity"))
                        {
                            try
                            {
                                if (nSeverity.Attributes["level"].Value.CompareTo(min_sev) < 0)
                                {
                                    nSeverity.ParentNode.RemoveChild(nSeverity);
                                }
                            }
                            catch { }
                        }

                        // SummaryReport is not cloned, so these removals stay in the summary
                        // document for later saves as well.
                        if (SummaryReport != null)
                        {
                            try
                            {
                                foreach (XmlNode nSeverity in SummaryReport.SelectNodes("//results/severity"))
                                {
                                    try
                                    {
                                        if (nSeverity.Attributes["level"].Value.CompareTo(min_sev) < 0)
                                        {
                                            nSeverity.ParentNode.RemoveChild(nSeverity);
                                        }
                                    }
                                    catch { }
                                }
                            }
                            catch { }
                        }
                    }


                    // With SkipFileCreation set nothing is written to disk. The main XML path is
                    // still published in r_report_file_xml, and MainReportFileNameHtml is still
                    // derived.
                    if (!SkipFileCreation) Report.Save(MainReportFileName);
                    RuntimeData.Set<string>("r_report_file_xml", MainReportFileName);

                    if (!SkipFileCreation) FillSummaryReport();
                    if (!SkipFileCreation) 
                        CreateHtmlReport(MainReportFileName, System.IO.Path.Combine(System.IO.Path.Combine(ConfigDir, "Styles"), _mainStylesheet));

                    int strIndex = MainReportFileName.LastIndexOf(".xml");
                    MainReportFileNameHtml = MainReportFileName.Substring(0, strIndex) + ".html";


                    if (!SkipFileCreation)
                    {
                        // Sub-reports are closed on every Save that creates files, including the
                        // saves triggered by page splits.
                        foreach (var report in _subReportList)
                        {
                            report.CloseReport();
                        }
                    }
                }
                catch (Exception ex)
                {
                    Logger.Error(h => h(I18N.L10N("__I18N_REPORT_EXCEPTION")));
                    Logger.Error(ex.Message);
                }
                Report = liveReport;


            }
            catch (Exception ex)
            {
                Logger.Error(h => h(I18N.L10N("__I18N_REPORT_EXCEPTION")));
                Logger.Error(ex.Message);
            }
        }

        #region Public Evaluation Methods

        internal int InitializeReportContext(string applicationPath, string sequence)
        {
            // Only the stored copy drops the long-path prefix; the applicationPath argument is
            // used unchanged for the directory scan below.
            _applicationPath = IO.RemoveLongPathPrefix(applicationPath);
            _sequence = sequence;

            string DateTimeFormat = Extension.GetDefaultDateTimeFormat();

            // Both dates use the extension's default format. The local one is converted with
            // UserTimeZone, which Initialize sets before calling this method.
            AddContext("__I18N_RPT_DATETIME_UTC", DateTime.UtcNow.ToString(DateTimeFormat));
            AddContext("__I18N_RPT_DATETIME", TimeZoneInfo.ConvertTimeFromUtc(DateTime.UtcNow, UserTimeZone).ToString(DateTimeFormat));
            AddContext("__I18N_RPT_JOB_ID", Extension.GetVariable<string>("r_job_id", string.Empty));
            I18NProfileStatus = I18N.AddWrapper("__I18N_PROFILE_NOT_PROTECTED");
            // Customer protection is checked before the other protection flag, so it wins when
            // both are set; with neither, the status is 'not protected'.
            if (ProfileData.IsProtected_Custom)
            {
                I18NProfileStatus = I18N.AddWrapper("__I18N_PROFILE_PROTECTED_CUSTOMER");
            }
            else if (ProfileData.IsProtected_ZALVAVIA)
            {
                I18NProfileStatus = I18N.AddWrapper("__I18N_PROFILE_PROTECTED");
            }

            string profile_version = string.Empty;
            if (!string.IsNullOrEmpty(ProfileData.ProfileVersion))
                profile_version = " - v" + ProfileData.ProfileVersion;

            ConfigPackageVersion = "";
            if (System.IO.File.Exists(System.IO.Path.Combine(Config.ConfigPath, "ConfigurationPackage.xml")))
            {
                XmlDocument xConfigPkg = new XmlDocument();
                xConfigPkg.Load(System.IO.Path.Combine(Config.ConfigPath, "ConfigurationPackage.xml"));
                ConfigPackageVersion = xConfigPkg.SelectSingleNode("//version").InnerText;
            }

            // The OEM client text is used only when the licence has a lickey_feature_oem_clients
            // value; otherwise the licence info text is shown.
            string oem_clients = RuntimeData.Get<string>("r_clients_license_text_for_report", "");
            if (LicenseData.GetLicenseValue("lickey_feature_oem_clients") == null) oem_clients = "";


            AddContext("__I18N_RPT_PROFILESTATUS", I18N.L10NWrapper(I18NProfileStatus) + profile_version);
            AddContext("__I18N_RPT_PROFILE", _profileName);
            AddContext("__I18N_RPT_PROFILE_PATH", ProfileData.FullName);

            AddContext("__I18N_RPT_COPYRIGHT",
                I18N.L10N("__i18n_copyright") +
                " (" + this.RuntimeData.Get<string>("r_systemversion") +
                (string.IsNullOrEmpty(ConfigPackageVersion) ? ")" : "/Configuration:" + ConfigPackageVersion + ")")
            );


            AddContext("__I18N_RPT_BRANDINGTEXT", BrandingText);
            AddContext("__I18N_RPT_LICENSETEXT", string.IsNullOrEmpty(oem_clients) ? LicenseData.LicenseInfoText : oem_clients);
            AddContext("__I18N_RPT_RESULTS", "");

            // When the user is hidden, a single space is stored rather than an empty string.
            if (Extension.GetVariable("p_report_show_user", true))
            {
                AddContext("__I18N_RPT_USERNAME", RuntimeData.Get<string>("r_user_name", Environment.UserName));
            }
            else
            {
                AddContext("__I18N_RPT_USERNAME", " ");
            }

            // Holds the base folder before any segments are added; it is replaced by the pool URL
            // when r_report_url is derived below.
            string strReportPoolBase = ReportFolder;
            // For format None, the folder segment is r_app_name made URL-safe and trimmed, and no
            // file statistics are computed.
            if (ProfileData.Format.Equals("None"))
            {
                AppName = RuntimeData.Get<string>("r_app_name");
                ReportFolder = System.IO.Path.Combine(ReportFolder, IO.MakeValidFileOrFolderNameForURL(AppName, "_").Trim());
            }
            else
            {
                // AppName is the last path segment, so 'D:\apps\MyApp\' gives 'MyApp'. For a drive
                // root such as 'D:\' the name is 'D:', which ends with ':', so a non-empty
                // sequence becomes the application name and the local sequence is cleared. No
                // sequence subfolder is then added and the sequence item reads 'n/a', while
                // _sequence keeps the original value.
                AppName = _applicationPath;
                if (AppName.EndsWith("\\")) AppName = AppName.Substring(0, AppName.Length - 1);
                AppName = AppName.Substring(AppName.LastIndexOf("\\") + 1);

                if (string.IsNullOrEmpty(AppName) || AppName.EndsWith(":"))
                {
                    if (!string.IsNullOrEmpty(sequence))
                    {
                        AppName = sequence;
                        sequence = "";
                    }
                }

                ReportFolder = System.IO.Path.Combine(ReportFolder, IO.MakeValidFileOrFolderNameForURL(AppName, "_"));

                int counterFiles = 0;
                int counterFolders = 0;
                int counterMatches = 0;
                double totalBytes = 0;

                // Folder runs are scanned below applicationPath combined with _sequence, counting
                // all subfolders and files recursively; an empty _sequence scans the application
                // folder itself. A file whose size cannot be read is logged but still counted.
                if (Directory.Exists(applicationPath) && !ProfileData.Format.Equals("File"))
                {
                    if (!applicationPath.EndsWith("\\")) applicationPath += "\\";

                    try
                    {
                        DirectoryInfo dirInfo = new DirectoryInfo(System.IO.Path.Combine(applicationPath, _sequence));

                        foreach (string folder in IO.EnumerateDirectories(dirInfo.FullName, "*", SearchOption.AllDirectories))
                        {
                            counterFolders++;
                        }

                        foreach (string file in IO.EnumerateFiles(dirInfo.FullName, "*", SearchOption.AllDirectories))
                        {
                            counterFiles++;

                            try
                            {
                                totalBytes += new FileInfo(file).Length;
                            }
                            catch (Exception ex)
                            {
                                Logger.Error(h => h(I18N.L10N("__I18N_REPORT_EXCEPTION")));
                                Logger.Error(ex.Message);
                            }

                            // Any name ending in 'pdf' counts as a PDF, compared
                            // case-insensitively and without requiring a dot.
                            if (file.EndsWith("pdf", StringComparison.InvariantCultureIgnoreCase)) counterMatches++;
                        }

                    }
                    catch (Exception ex)
                    {
                        Logger.Error(h => h(I18N.L10N("__I18N_REPORT_EXCEPTION")));
                        Logger.Error(ex.Message);
                    }
                }
                else if (File.Exists(Extension.GetVariable<string>("r_app_single_file", "")) && ProfileData.Format.Equals("File"))
                {
                    // For the File format only r_app_single_file is counted, as one file with no
                    // folders.
                    counterFiles = 1;

                    try
                    {
                        totalBytes += new FileInfo(Extension.GetVariable<string>("r_app_single_file", "")).Length;
                    }
                    catch (Exception ex)
                    {
                        Logger.Error(h => h(I18N.L10N("__I18N_REPORT_EXCEPTION")));
                        Logger.Error(ex.Message);
                    }

                    if (Extension.GetVariable<string>("r_app_single_file", "").EndsWith("pdf", StringComparison.InvariantCultureIgnoreCase)) counterMatches++;
                }

                AddContext("__I18N_RPT_TOTAL_FILES", counterFiles.ToString());
                AddContext("__I18N_RPT_TOTAL_FOLDERS", counterFolders.ToString());
                // Bytes are shown in mebibytes with two decimals in the current culture, so
                // 5,242,880 bytes gives '5.00'.
                AddContext("__I18N_RPT_TOTAL_SIZE", (totalBytes / (1024.0 * 1024.0)).ToString("#0.00"));

                if (Extension.GetVariable("p_report_show_pdf_info", true) && counterMatches > 0) AddContext("__I18N_RPT_TOTAL_PDF_FILES", counterMatches.ToString());
            }

            if (!string.IsNullOrEmpty(sequence))
            {
                AddContext("__I18N_RPT_SEQUENCE", sequence);
                // The sequence segment is appended with a trailing backslash, as in
                // '...\MyApp\0003\'. The check below adds a trailing backslash in the no-sequence
                // case. Paths here are joined with backslashes only.
                ReportFolder = ReportFolder + "\\" + IO.MakeValidFileOrFolderNameForURL(sequence, "_") + "\\";
            }
            else
            {
                AddContext("__I18N_RPT_SEQUENCE", "n/a");
            }

            if (!ReportFolder.EndsWith("\\")) ReportFolder += "\\";


            // With r_create_datetime_folder, another segment is chosen by p_report_folder_mode.
            // 'ticks' uses DateTime.Now.Ticks, and 'jobid' uses r_job_id, falling back to ticks.
            // 'seconds' uses local time as yyyy-MM-dd--HH-mm-ss. Any other value adds the same
            // timestamp plus a three-character random part.
            if (RuntimeData.Get<bool>("r_create_datetime_folder", false))
            {
                DateTime nowForFolder = DateTime.Now;
                if (ProfileData.Get<string>("p_report_folder_mode", "").Equals("ticks", StringComparison.InvariantCultureIgnoreCase))
                {
                    ReportFolder = ReportFolder + nowForFolder.Ticks.ToString() + "\\";
                }
                else if (ProfileData.Get<string>("p_report_folder_mode", "").Equals("jobid", StringComparison.InvariantCultureIgnoreCase)) // special job id output folder for live 
                {
                    ReportFolder = ReportFolder + RuntimeData.Get<string>("r_job_id", nowForFolder.Ticks.ToString()) + "\\";
                }
                else if (ProfileData.Get<string>("p_report_folder_mode", "").Equals("seconds", StringComparison.InvariantCultureIgnoreCase))
                {
                    ReportFolder = ReportFolder
                        + String.Format("{0:D2}", nowForFolder.Year)
                        + "-" + String.Format("{0:D2}", nowForFolder.Month)
                        + "-" + String.Format("{0:D2}", nowForFolder.Day)
                        + "--" + String.Format("{0:D2}", nowForFolder.Hour)
                        + "-" + String.Format("{0:D2}", nowForFolder.Minute)
                        + "-" + String.Format("{0:D2}", nowForFolder.Second) + "\\";
                }
                else
                {
                    // The random part parses the first four hex digits of a new GUID, giving 0 to
                    // 65535. It pads the decimal to at least three digits and keeps the first
                    // three: '00ff' gives 255, and '1a2b' gives 6699, kept as '669'.
                    int rndNr = int.Parse(Guid.NewGuid().ToString().Substring(0, 4), NumberStyles.HexNumber);
                    ReportFolder = ReportFolder
                        + String.Format("{0:D2}", nowForFolder.Year)
                        + "-" + String.Format("{0:D2}", nowForFolder.Month)
                        + "-" + String.Format("{0:D2}", nowForFolder.Day)
                        + "--" + String.Format("{0:D2}", nowForFolder.Hour)
                        + "-" + String.Format("{0:D2}", nowForFolder.Minute)
                        + "-" + String.Format("{0:D2}", nowForFolder.Second)
                        + "-" + String.Format("{0:D3}", rndNr.ToString("000").Substring(0, 3)) + "\\";
                }
            }

            // Both variants are lower-cased; r_report_path also drops the trailing backslash.
            Extension.SetVariable<string>("r_report_path", ReportFolder.Substring(0, ReportFolder.Length - 1).ToLower());
            Extension.SetVariable<string>("r_report_path_backslash", ReportFolder.ToLower());

            // The URL replaces the lower-cased base folder with r_report_pool_url and switches to
            // forward slashes. Base 'c:\reports' with folder 'c:\reports\myapp\0003\' becomes
            // '<pool>/myapp/0003', and '/', ReportPrefix and '.html' are then appended. With an
            // empty pool URL the base folder is simply removed.
            string strReportURL = ReportFolder.ToLower().Replace(strReportPoolBase.ToLower(), Extension.GetVariable<string>("r_report_pool_url", ""));
            if (strReportURL.EndsWith("\\")) strReportURL = strReportURL.Substring(0, strReportURL.Length - 1);
            strReportURL = strReportURL.Replace("\\", "/");
            Extension.SetVariable<string>("r_report_url", strReportURL + "/" + ReportPrefix + ".html");

            // Sub-report files go into a files subfolder. Creation failures are only logged and
            // are then caught by the existence checks, which return -1.
            ReportSubFolder = System.IO.Path.Combine(ReportFolder, "files");
            if (!Directory.Exists(ReportFolder))
            {
                try
                {
                    Directory.CreateDirectory(ReportFolder);
                }
                catch (Exception ex)
                {
                    Logger.Error(h => h(I18N.L10N("__I18N_REPORT_EXCEPTION")));
                    Logger.Error(ex.Message);
                }
            }

            if (!Directory.Exists(ReportFolder))
            {
                return -1;
            }

            if (!Directory.Exists(ReportSubFolder))
            {
                try
                {
                    Directory.CreateDirectory(ReportSubFolder);
                }
                catch (Exception ex)
                {
                    Logger.Error(h => h(I18N.L10N("__I18N_REPORT_EXCEPTION")));
                    Logger.Error(ex.Message);
                }
            }

            if (!Directory.Exists(ReportSubFolder))
            {
                return -1;
            }

            // Stem for sub-report file names, such as '<folder>\files\Report-', to which
            // CreateSubReport appends the report name.
            SubReportFileNameCommonPart = System.IO.Path.Combine(ReportSubFolder, ReportPrefix + "-");

            return 0;
        }

        /// <summary>
        /// Creates or updates the context item with the given i18n key in both documents. On
        /// creation, its name attribute is the localized text of the key plus '_profile_specific'
        /// if that exists, else of the key, else empty. A null value is stored as ''. With replace
        /// false, an item already holding text in the main report is left alone and the summary is
        /// not touched either.
        /// </summary>
        internal void AddContext(string strElementNameI18N, string strValue, bool replace = true)
        {
            if (strValue == null) strValue = "";
            string strElementName = I18N.L10NEx(strElementNameI18N, "");
            strElementName = I18N.L10NEx(strElementNameI18N + "_profile_specific", strElementName);

            XmlNode existing = Report.DocumentElement.SelectSingleNode(string.Format("context/item[@i18n='{0}']", strElementNameI18N));
            if (existing != null && !string.IsNullOrEmpty(existing.InnerText) && !replace) return;
            if (existing != null)
            {
                existing.InnerText = strValue;
            }
            else
            {
                XmlNode nItem = XmlHelper.Append(Report, Report.DocumentElement.SelectSingleNode("context"), "item", strValue);
                nItem.Attributes.Append(XmlHelper.Attr(Report, "i18n", strElementNameI18N));
                nItem.Attributes.Append(XmlHelper.Attr(Report, "name", strElementName));
            }

            existing = SummaryReport.DocumentElement.SelectSingleNode(string.Format("context/item[@i18n='{0}']", strElementNameI18N));
            if (existing != null)
            {
                existing.InnerText = strValue;
            }
            else
            {
                XmlNode nItem = SummaryReport.DocumentElement["context"].AppendChild(XmlHelper.Child(SummaryReport, "item", strValue));
                nItem.Attributes.Append(XmlHelper.Attr(SummaryReport, "i18n", strElementNameI18N));
                nItem.Attributes.Append(XmlHelper.Attr(SummaryReport, "name", strElementName));
            }
        }

        /// <summary>
        /// Returns the text of the main report's item for the key, or null when the document has no
        /// root element or no such item.
        /// </summary>
        internal string GetContext(string strElementNameI18N)
        {
            XmlNode node = Report.DocumentElement?.SelectSingleNode(string.Format("context/item[@i18n='{0}']", strElementNameI18N));
            return node?.InnerText;
        }

        /// <summary>
        /// Recursively mirrors an enabled profile group as a group element with flags, local and
        /// full name, id and one zero counter per severity. Enabled composite children become
        /// nested groups. Other enabled children become checks with help texts, an empty findings
        /// element and blank result attributes until the first finding. Disabled items are skipped
        /// with everything below them.
        /// </summary>
        void CreateGroupTree(IWorkflowCompositeItem group, XmlNode node)
        {
            if (!group.IsEnabled) return;

            XmlNode nReport = node.AppendChild(Report.CreateElement("group"));
            nReport.Attributes.Append(XmlHelper.Attr(Report, "visible", group.IsVisible ? "true" : "false"));
            nReport.Attributes.Append(XmlHelper.Attr(Report, "completed", "false"));
            nReport.Attributes.Append(XmlHelper.Attr(Report, "show_in_summary", group.ShowInSummary ? "true" : "false"));
            nReport.AppendChild(Report.CreateElement("local_name")).InnerText = group.Name;
            nReport.AppendChild(Report.CreateElement("name")).InnerText = GetFullGroupName(group);
            nReport.AppendChild(Report.CreateElement("id")).InnerText = group.GUID;
            XmlNode nCheck;
            XmlNode nReportResult;
            XmlNode nReportResults = nReport.AppendChild(Report.CreateElement("results"));
            // Stays grey until SetGroupResults finds a severity with findings in this group.
            nReportResults.Attributes.Append(XmlHelper.Attr(Report, "reportcolor", "#CCCCCC"));
            int iSeverity = 1;
            Severity severity;
            while ((severity = ProfileData.GetSeverity(iSeverity++)) != null)
            {
                XmlNode nResult = nReportResults.AppendChild(Report.CreateElement("severity"));
                nResult.Attributes.Append(XmlHelper.Attr(Report, "level", severity.Level.ToString()));
                nResult.Attributes.Append(XmlHelper.Attr(Report, "i18n", severity.Name));
                nResult.Attributes.Append(XmlHelper.Attr(Report, "name", I18N.L10N(severity.Name)));
                nResult.Attributes.Append(XmlHelper.Attr(Report, "reportcolor", severity.Color));
                nResult.Attributes.Append(XmlHelper.Attr(Report, "count", "0"));
            }

            foreach (IWorkflowItem item in ProfileData.GetCompositeChildren(group))
            {
                if (!item.IsEnabled) continue;

                if (item is IWorkflowCompositeItem)
                {
                    CreateGroupTree(item as IWorkflowCompositeItem, nReport);
                }
                else
                {
                    IWorkflowActivity theActivity = item as IWorkflowActivity;
                    nCheck = nReport.AppendChild(Report.CreateElement("check"));

                    nCheck.Attributes.Append(XmlHelper.Attr(Report, "visible", item.IsVisible ? "true" : "false"));
                    nCheck.Attributes.Append(XmlHelper.Attr(Report, "completed", "false"));

                    nCheck.AppendChild(Report.CreateElement("description")).InnerText = theActivity.Name;
                    nCheck.AppendChild(Report.CreateElement("id")).InnerText = theActivity.GUID;

                    string help = I18N.L10N(theActivity.ShortText);
                    string help_more = I18N.L10N(theActivity.Help);

                    nCheck.AppendChild(Report.CreateElement("help")).InnerText = help;
                    nCheck.AppendChild(Report.CreateElement("help_more")).InnerText = help_more;
                    nCheck.AppendChild(Report.CreateElement("help_references"));

                    nReportResult = nCheck.AppendChild(Report.CreateElement("result"));
                    nReportResult.Attributes.Append(XmlHelper.Attr(Report, "name", ""));
                    nReportResult.Attributes.Append(XmlHelper.Attr(Report, "i18n", ""));
                    nReportResult.Attributes.Append(XmlHelper.Attr(Report, "reportcolor", "#CCCCCC"));
                    nReportResult.Attributes.Append(XmlHelper.Attr(Report, "level", ""));
                    
                    nCheck.AppendChild(Report.CreateElement("findings"));
                }
            }
        }

        /// <summary>
        /// The parameter is passed on as a rule id. The result is the file name part of that rule's
        /// sub-report file, and the lookup creates the sub-report if it does not exist yet.
        /// </summary>
        internal string GetLinkToSubReport(string strName)
        {
            SubReportBag bag = GetSubReportBag(strName);
            if (bag != null)
            {
                return new FileInfo(bag._strReportFileName).Name;
            }
            else
            {
                return "";
            }
        }

        /// <summary>
        /// Finds the bag whose name equals the rule's ReportName, and creates one given this rule's
        /// columns when none exists. A bag already in the list does not get SetColumns again for
        /// another rule.
        /// </summary>
        internal SubReportBag GetSubReportBag(string ruleId)
        {
            foreach (SubReportBag bag in _subReportList)
            {
                if (bag.ReportName.Equals(ProfileData.GetActivity(ruleId).ReportName)) return bag;
            }

            SubReportBag subReportBag = CreateSubReport(ProfileData.GetActivity(ruleId).ReportName, ProfileData.GetActivity(ruleId).ReportStyle, ProfileData.GetActivity(ruleId).ReportTitle);
            subReportBag.SetColumns(ruleId, ProfileData.GetActivity(ruleId).ReportColumns);
            return subReportBag;
        }

        /// <summary>
        /// Looks up by report name only and returns null when no sub-report of that name has been
        /// created.
        /// </summary>
        internal XmlDocument GetSubReport(string reportName)
        {
            foreach (SubReportBag subreport in _subReportList)
            {
                if (subreport.ReportName.Equals(reportName)) return subreport.Report;
            }
            return null;
        }

        /// <summary>
        /// Ensures the rule's findings block exists, then appends a subject with a details child
        /// unless some details element already equals the localized data. The stored text is the
        /// data with the cut-off applied, then localized. When no findings block can be found or
        /// created, the resulting null reference is swallowed and nothing is added.
        /// </summary>
        internal void AddSubject(string ruleId, string data)
        {
            XmlNode n = LocateFindingsBlock(ruleId);
            if (n == null)
            {
                CreateFindingsBlock(ruleId);
                n = LocateFindingsBlock(ruleId);
            }

            try
            {
                foreach (XmlNode nTemp in n.SelectNodes("subject/details"))
                {
                    if (nTemp.InnerText.Equals(I18N.L10N(data)))
                        return;
                }
                XmlElement nSubject = Report.CreateElement("subject");
                XmlElement nDetails = Report.CreateElement("details");
                n.AppendChild(nSubject).AppendChild(nDetails).InnerText = I18N.L10N(CutOffPathInfo(data));
            }
            catch
            {
            }
        }

        private string ReplaceNonXmlChars(string strText)
        {
            strText = strText.Replace("<", "&lt;");
            strText = strText.Replace(">", "&gt;");
            strText = strText.Replace("&", "&amp;");
            strText = strText.Replace("\"", "&quot;");
            return strText;
        }

        /// <summary>
        /// Collects the numeric folder names below appPath, and below each '|'-separated
        /// alternative root, that are numerically smaller than the current sequence. It orders them
        /// numerically and renders them in range form like the context lists: folders 0000, 0001
        /// and 0002 before 0003 give '0000-0002'.
        /// </summary>
        private string GetOptimizedSequenceList(string appPath)
        {
            int seqLength = Extension.GetVariable<int>("p_seqnumber_length", 4);
            List<string> sequences = new List<string>();

            string s;
            string s2;

            try
            {
                foreach (string entry in Directory.GetDirectories(appPath))
                {
                    if (entry.EndsWith("\\"))
                        s2 = entry.Substring(entry.Length - seqLength - 2); else
                        s2 = entry;
                    // The folder name is taken after the last backslash, so 'D:\apps\MyApp\0002'
                    // gives '0002'; names that are not numeric are skipped.
                    if (entry.Contains("\\"))
                        s2 = entry.Substring(entry.LastIndexOf("\\") + 1);
                    if (!Misc.IsNumeric(s2))
                    {
                        continue;
                    }
                    // Duplicates are removed by exact text, so '2' and '0002' would both stay. A
                    // non-numeric _sequence makes Convert throw, and the catch then ends the scan
                    // of this root with whatever was collected so far.
                    if (Convert.ToInt32(s2) < Convert.ToInt32(_sequence))
                    {
                        if (!sequences.Contains(s2))
                        {
                            sequences.Add(s2);
                        }
                    }
                }
            }
            catch
            {
            }

            // One try covers all alternative roots, so a root that cannot be listed also stops the
            // scan of every root after it.
            try
            {
                if (!string.IsNullOrEmpty(RuntimeData.Get<string>("r_alternative_root_paths", "")))
                {
                    foreach (string path in RuntimeData.Get<string>("r_alternative_root_paths", "").Split('|'))
                    {
                        foreach (string entry in Directory.GetDirectories(path))
                        {
                            if (entry.EndsWith("\\"))
                                s = entry.Substring(entry.Length - seqLength - 2); else
                                s = entry;
                            if (entry.Contains("\\"))
                                s = entry.Substring(entry.LastIndexOf("\\") + 1);
                            if (!Misc.IsNumeric(s))
                            {
                                continue;
                            }
                            if (Convert.ToInt32(s) < Convert.ToInt32(_sequence))
                            {
                                if (!sequences.Contains(s))
                                {
                                    sequences.Add(s);
                                }
                            }
                        }
                    }
                }
            }
            catch
            {
            }

            // int.Parse gives numeric order, which the neighbour comparisons in OptimizeSummary
            // rely on.
            sequences = sequences.OrderBy(c => int.Parse(c)).ToList();


            s = "";
            OptimizeSummary(sequences);
            s = "";
            foreach (string seq in sequences)
            {
                s += seq == "-1" ? !s.EndsWith("-") ? "-" : "" : seq + ",";
            }
            if (s.EndsWith(",")) s = s.Remove(s.Length - 1);
            string result = s.Replace(",-", "-");
            return result;
        }

        internal void CheckForProcessingErrors(XmlDocument xmlReport)
        {
        }

        /// <summary>
        /// Rebuilds the summary element of the summary document from the groups of the main report,
        /// then writes the summary XML and renders its HTML.
        /// </summary>
        void FillSummaryReport()
        {
            // Runs only when the licence is activated and has the summary report feature; r_is_cde
            // set to true in the profile data bypasses both conditions.
            if (!(LicenseData.IsActivated || ProfileData.Get<bool>("r_is_cde", false)) || !(Misc.BoolFromString(LicenseData.GetLicenseValue("lickey_feature_summary_reports")) || ProfileData.Get<bool>("r_is_cde", false))) return;

            // A summary stylesheet of exactly 'n/a' disables the summary.
            if (ProfileData.Get<string>("p_report_stylesheet_summary", "").Equals("n/a")) return;

            XmlNode summary = SummaryReport.DocumentElement.SelectSingleNode("summary");
            // Any summary element from an earlier Save is removed first, so repeated saves do not
            // pile up groups.
            if (summary != null) SummaryReport.DocumentElement.RemoveChild(SummaryReport.DocumentElement.SelectSingleNode("summary"));
            summary = SummaryReport.DocumentElement.AppendChild(XmlHelper.Child(SummaryReport, "summary", ""));

            XmlNode group;
            // Selects, in document order and flattened, every element whose show_in_summary is
            // 'true' or 'yes' and whose visible attribute exists and is not 'false' or 'no'. In
            // the tree built here only groups carry show_in_summary. Each match contributes its
            // name, a copy of its results, its id as refid and its completed flag.
            XmlNodeList nGroups = Report.SelectNodes("//*[(@show_in_summary='true' or @show_in_summary='yes') and @visible!='false' and @visible!='no']");
            foreach (XmlNode node in nGroups)
            {
                group = summary.AppendChild(XmlHelper.Child(SummaryReport, "group", ""));
                group.Attributes.Append(XmlHelper.Attr(SummaryReport, "name", node.SelectSingleNode("name").InnerText));

                XmlNode resultsImport = SummaryReport.ImportNode(node.SelectSingleNode("results"), true);
                group.AppendChild(resultsImport);

                string groupGuid = node.SelectSingleNode("id").InnerText;
                group.Attributes.Append(XmlHelper.Attr(SummaryReport, "refid", groupGuid));
                group.Attributes.Append(XmlHelper.Attr(SummaryReport, "completed", (node.Attributes["completed"] != null ? node.Attributes["completed"].Value : "true")));
            }

            SummaryReport.Save(SummaryReportFileName);
            CreateHtmlReport(SummaryReportFileName, System.IO.Path.Combine(System.IO.Path.Combine(ConfigDir, "Styles"), _summaryStylesheet));

            int strIndex = SummaryReportFileName.LastIndexOf(".xml");
            SummaryReportFileNameHtml = SummaryReportFileName.Substring(0, strIndex) + ".html";
        }

        /// <summary>
        /// Marks interior members of runs of consecutive numbers with '-1' in place, so renderers
        /// can print ranges. An element becomes '-1' when the next is one higher and the previous
        /// is one lower or already marked. First and last elements are never marked, and lists
        /// shorter than three stay unchanged. 1,2,3,4,7 becomes 1,-1,-1,4,7. A non-numeric element
        /// stops the work with a debug log, keeping earlier marks.
        /// </summary>
        internal static void OptimizeSummary(List<string> list)
        {
            try
            {
                for (int i = 1; i < list.Count - 1; i++)
                {
                    int prev = int.Parse(list[i - 1]);
                    int cur = int.Parse(list[i]);
                    int next = int.Parse(list[i + 1]);
                    if (cur == (next - 1) && (prev == -1 || prev == (cur - 1)))
                    {
                        list[i] = "-1";
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.DebugFormat("Unable to optimize List '{0}'.", ex, string.Join(",", list));
            }
        }

        /// <summary>
        /// Searches only the direct children of the root element.
        /// </summary>
        private XmlNode LocateGroup(string groupId)
        {
            string xpath = string.Format("group[id='{0}']", groupId);

            return Report.DocumentElement.SelectSingleNode(xpath);
        }

        /// <summary>
        /// Finds the first check anywhere in the document whose id child equals the rule id.
        /// </summary>
        private XmlNode LocateCheck(string ruleId)
        {
            string xpath = string.Format("//check[id=\"{0}\"]", ruleId);

            return Report.DocumentElement.SelectSingleNode(xpath);
        }

        /// <summary>
        /// Returns null when the check is absent, for example because it or one of its groups was
        /// disabled when the tree was built.
        /// </summary>
        internal XmlNode LocateFindingsBlock(string ruleId)
        {
            string xpath = string.Format("//check[id=\"{0}\"]/findings", ruleId);

            return Report.DocumentElement.SelectSingleNode(xpath);
        }

        /// <summary>
        /// Compares each details text with the subject after the cut-off, then with its localized
        /// form, since AddSubject stores localized text. It returns the parent subject element of
        /// the first match, or null.
        /// </summary>
        private XmlNode LocateSubjectBlock(string ruleId, string subject)
        {
            string xpath = string.Format("//check[id=\"{0}\"]/findings/subject/details", ruleId);

            foreach (XmlNode node in Report.DocumentElement.SelectNodes(xpath))
            {
                if (node.InnerText.Equals(CutOffPathInfo(subject))) return node.ParentNode;
                if (node.InnerText.Equals(I18N.L10N(CutOffPathInfo(subject)))) return node.ParentNode;
            }

            return null;
        }

        /// <summary>
        /// Returns true only if every data entry, after the cut-off, equals the text of some
        /// finding under the subject. A null subject gives false, and an empty data array gives
        /// true.
        /// </summary>
        private bool IsExistingFinding(XmlNode nSubject, string[] data)
        {
            if (nSubject == null) return false;

            foreach (string entry in data)
            {
                bool isContained = false;
                foreach (XmlNode child in nSubject.SelectNodes("finding"))
                {
                    if (child.InnerText.Equals(CutOffPathInfo(entry)))
                    {
                        isContained = true;
                        break;
                    }
                }
                if (!isContained) return false;
            }
            return true;
        }

        /// <summary>
        /// Fügt der Subjectliste den Eintrag Subject hinzug und trägt unter dem Eintrag
        /// alle Daten des data-Arrays als Finding ein.
        /// </summary>
        internal void UpdateFinding(string ruleId, string subject, int findingsCounterUpdate, string[] data)
        {
            // Invisible rules, and rules below an invisible group, are ignored; any ok_text
            // attribute on the check is removed before the findings change.
            IWorkflowActivity act = ProfileData.GetActivity(ruleId);
            if (IsInvisible(act)) return;

            XmlNode check = Report.SelectSingleNode(string.Format("//check[id='{0}']", ruleId));
            if (check != null && (check as XmlElement).Attributes["ok_text"] != null) (check as XmlElement).Attributes.Remove((check as XmlElement).Attributes["ok_text"]);

            string reportName = act.ReportName;

            XmlNode nFindings = LocateFindingsBlock(ruleId);
            if (nFindings == null)
            {
                return;
            }

            XmlElement nFinding;

            // With an empty subject, only the counter below changes.
            if (!string.IsNullOrEmpty(subject))
            {
                XmlNode nSubject = LocateSubjectBlock(ruleId, subject);
                if (nSubject == null)
                {
                    AddSubject(ruleId, subject);
                }
                nSubject = LocateSubjectBlock(ruleId, subject);

                try
                {
                    try
                    {
                        // The loop ends by exception: once no finding is left, SelectSingleNode
                        // returns null, RemoveChild throws and the empty catch ends the removal.
                        // The new entries then replace the old ones, skipping null or empty
                        // entries.
                        while (nSubject.RemoveChild(nSubject.SelectSingleNode("finding")) != null) { }
                    }
                    catch
                    {
                    }

                    foreach (var entry in data)
                    {
                        if (string.IsNullOrEmpty(entry)) continue;

                        nFinding = Report.CreateElement("finding");
                        nSubject.AppendChild(nFinding).InnerText = CutOffPathInfo(entry);
                    }
                }
                catch (Exception err)
                {
                    Logger.Error("Error in UpdateFinding", err);
                }

            }

            XmlNode nCount = nFindings.SelectSingleNode("count");
            if (nCount == null)
            {
                nCount = nFindings.AppendChild(XmlHelper.Child(Report, "count", "0"));
            }
            // The delta may be negative, so a count of 3 with findingsCounterUpdate -1 becomes 2;
            // a missing count element starts from 0.
            var count = Convert.ToInt32(nCount.InnerText) + findingsCounterUpdate;
            nCount.InnerText = count.ToString();
            XmlNode check2 = LocateCheck(ruleId);

            //prüfungsergebnis nachtragen
            if (string.IsNullOrEmpty(check2.SelectSingleNode("result").InnerText))
            {
                // The result element only carries attributes in the tree built here, so its
                // InnerText is empty. The rule's current severity name, colour and level are
                // therefore written on every call.
                Severity tSeverity = ProfileData.GetSeverity(ProfileData.GetActivity(ruleId).Severity);
                check2.SelectSingleNode("result").Attributes["i18n"].Value = tSeverity.Name;
                check2.SelectSingleNode("result").Attributes["name"].Value = I18N.L10N(tSeverity.Name);
                check2.SelectSingleNode("result").Attributes["reportcolor"].Value = tSeverity.Color;
                check2.SelectSingleNode("result").Attributes["level"].Value = tSeverity.Level.ToString();
            }
        }

        /// <summary>
        /// Replaces a subject's entries as UpdateFinding does, but never touches the counter or the
        /// severity, and does not skip empty entries. Only when the subject did not exist yet is an
        /// infoonly marker added. That marker keeps the check through the minimum-severity filter
        /// in Save when p_report_keep_info is set.
        /// </summary>
        internal void UpdateInfo(string ruleId, string subject, string[] data)
        {
            IWorkflowActivity act = ProfileData.GetActivity(ruleId);
            if (IsInvisible(act)) return;
            string reportName = act.ReportName;

            XmlNode nFindings = LocateFindingsBlock(ruleId);
            if (nFindings == null)
            {
                return;
            }

            XmlElement nFinding;
            bool bFirstTime = false;
            XmlNode nSubject = LocateSubjectBlock(ruleId, subject);
            if (nSubject == null)
            {
                AddSubject(ruleId, subject);
                bFirstTime = true;
            }
            nSubject = LocateSubjectBlock(ruleId, subject);

            try
            {
                try
                {
                    while (nSubject.RemoveChild(nSubject.SelectSingleNode("finding")) != null) { }
                }
                catch
                {
                }

                foreach (string entry in data)
                {
                    nFinding = Report.CreateElement("finding");
                    nSubject.AppendChild(nFinding).InnerText = CutOffPathInfo(entry);
                }
            }
            catch
            {
            }


            if (bFirstTime)
            {
                nFinding = Report.CreateElement("infoonly");
                if (nSubject.SelectNodes("infoonly").Count == 0) nSubject.AppendChild(nFinding);
            }
        }

        /// <summary>
        /// Adds findings for a rule. If the rule's ReportName is empty or the localized main name,
        /// each entry becomes a finding under the subject. For any other report name the entries go
        /// to the sub-report and the main report gets a link subject instead. Afterwards, either an
        /// infoonly marker is set or the counter and severity are updated.
        /// </summary>
        internal void AddFinding(string ruleId, string subject, string[] data, bool infoOnly, bool omitDuplicates, bool isRawText)
        {
            IWorkflowActivity act = ProfileData.GetActivity(ruleId);
            if (IsInvisible(act)) return;

            string reportName = act.ReportName;

            XmlNode nFindings = LocateFindingsBlock(ruleId);
            if (nFindings == null)
            {
                return;
            }

            XmlElement nFinding;
            XmlNode nSubject;


            if (reportName.Equals(I18N.L10N("__I18N_REPORTNAME_MAIN")) || string.IsNullOrEmpty(reportName)) //nur im Falle von Main
            {
                nSubject = LocateSubjectBlock(ruleId, subject);
                if (nSubject == null && (reportName.Equals(I18N.L10N("__I18N_REPORTNAME_MAIN")) || string.IsNullOrEmpty(reportName)))
                {
                    AddSubject(ruleId, subject);
                }
                nSubject = LocateSubjectBlock(ruleId, subject);

                try
                {
                    // With omitDuplicates, a call whose entries all already exist under the
                    // subject returns without adding or counting anything.
                    if (!omitDuplicates || !IsExistingFinding(nSubject, data))
                    {
                        int counter = 0;
                        foreach (string entry in data)
                        {
                            counter++;
                            string clean = XmlHelper.MakeStringXmlCompliant(CutOffPathInfo(entry));

                            nFinding = Report.CreateElement("finding");
                            XmlNode n2 = nSubject.AppendChild(nFinding);

                            // context holds the 1-based position of the entry within this call.
                            nFinding.Attributes.Append(XmlHelper.Attr(Report, "context", counter.ToString()));

                            // A leading format block sets attributes on the finding:
                            // '<fx>color=red,bold=1</fx>Text' adds color and bold attributes and
                            // leaves 'Text' as content. A missing '</fx>' or a pair without '='
                            // makes Substring or the index throw. The error is logged and the
                            // finding keeps no content.
                            if (clean.StartsWith("<fx>"))
                            {
                                try
                                {
                                    string sep = clean.Substring(4, clean.IndexOf("</fx>") - 4);
                                    string[] spl = sep.Split(',');
                                    foreach (var sp in spl)
                                        n2.Attributes.Append(XmlHelper.Attr(Report, sp.Split('=')[0], sp.Split('=')[1]));
                                    // Raw text is parsed as XML markup into the finding and
                                    // flagged raw='true'; malformed markup throws XmlException,
                                    // which the surrounding handler catches and logs.
                                    if (isRawText)
                                    {
                                        n2.InnerXml = clean.Substring(clean.IndexOf("</fx>") + 5);
                                        if (n2 != null && n2.Attributes != null)
                                        {
                                            n2.Attributes.Append(XmlHelper.Attr(Report, "raw", "true"));
                                        }
                                        n2.InnerXml = CutOffPathInfo(n2.InnerXml);
                                    }
                                    else
                                    {
                                        n2.InnerText = clean.Substring(clean.IndexOf("</fx>") + 5);
                                        n2.InnerText = CutOffPathInfo(n2.InnerText);
                                    }
                                }
                                catch
                                {
                                    Logger.Error(h => h("Error in formatting: {0}", data));
                                }
                            }
                            else
                            {
                                if (isRawText)
                                {
                                    n2.InnerXml = CutOffPathInfo(clean);
                                        
                                    if (n2 != null && n2.Attributes != null)
                                    {
                                        n2.Attributes.Append(XmlHelper.Attr(Report, "raw", "true"));
                                    }
                                }
                                else
                                {
                                    n2.InnerText = CutOffPathInfo(clean);
                                }
                            }
                        }
                    }
                    else
                    {
                        return;
                    }
                }
                catch (Exception e)
                {
                    Logger.Error(e);
                }

            }
            else
            {
                // For a sub-report rule, nothing is added or counted when the sub-report declines
                // the finding. Otherwise a link subject with the localized click-here text is
                // ensured and then used for the counting below.
                if (AddFindingToSubReport(ruleId, subject, data))
                {
                    AddLinkToSubReport(ruleId, I18N.L10N("I18N_RPT_CLICK_HERE"), reportName);
                }
                else
                {
                    return;
                }
                nSubject = LocateSubjectBlock(ruleId, I18N.L10N("I18N_RPT_CLICK_HERE"));
            }

            if (infoOnly)
            {
                nFinding = Report.CreateElement("infoonly");
                if (nSubject.SelectNodes("infoonly").Count == 0) nSubject.AppendChild(nFinding);
            }
            else
            {
                XmlNode nCount = nFindings.SelectSingleNode("count");
                if (nCount == null)
                {
                    nCount = nFindings.AppendChild(XmlHelper.Child(Report, "count", "0"));
                }
                int count = Convert.ToInt32(nCount.InnerText) + 1;
                // The first finding sets the count to 1, and later findings raise it only for
                // rules with IsAccumulativeCounting. Five findings therefore give 1 normally and 5
                // for an accumulative rule.
                if (count == 1 || act.IsAccumulativeCounting) nCount.InnerText = count.ToString();
                XmlNode check = LocateCheck(ruleId);
                //prüfungsergebnis nachtragen
                if (string.IsNullOrEmpty(check.SelectSingleNode("result").InnerText))
                {
                    Severity tSeverity = ProfileData.GetSeverity(ProfileData.GetActivity(ruleId).Severity);
                    check.SelectSingleNode("result").Attributes["i18n"].Value = tSeverity.Name;
                    check.SelectSingleNode("result").Attributes["name"].Value = I18N.L10N(tSeverity.Name);
                    check.SelectSingleNode("result").Attributes["reportcolor"].Value = tSeverity.Color;
                    check.SelectSingleNode("result").Attributes["level"].Value = tSeverity.Level.ToString();
                    try
                    {
                        // The expression starts with '//', so it searches the whole document from
                        // the root rather than below this check.
                        XmlNode xml_sp = check.SelectSingleNode(string.Format("//check[id='{0}']", ruleId));
                        if (xml_sp != null && (xml_sp as XmlElement).Attributes["ok_text"] != null)
                        {
                            (xml_sp as XmlElement).Attributes.Remove((xml_sp as XmlElement).Attributes["ok_text"]);
                        }
                    }
                    catch { }
                }
            }
        }

        /// <summary>
        /// Plain-text findings with duplicate suppression.
        /// </summary>
        internal void AddFinding(string ruleId, string subject, string[] data, bool infoOnly)
        {
            AddFinding(ruleId, subject, data, infoOnly, true, false);
        }

        /// <summary>
        /// Same as the plain-text overload, but entries are inserted as XML markup and flagged raw.
        /// </summary>
        internal void AddFindingRawText(string ruleId, string subject, string[] data, bool infoOnly)
        {
            AddFinding(ruleId, subject, data, infoOnly, true, true);
        }

        /// <summary>
        /// Verschiebt die eigentliche Arbeit in die SubReport-Klasse.
        /// </summary>
        /// <returns>False wenn der Bericht nicht verwendet wird.</returns>
        internal bool AddFindingToSubReport(string ruleId, string subject, params string[] data)
        {
            IWorkflowActivity act = ProfileData.GetActivity(ruleId);

            // Invisible rules return false, so AddFinding adds neither a link nor a count for
            // them.
            if (IsInvisible(act)) return false;

            SubReportBag bag = GetSubReportBag(ruleId);
            if (bag != null)
            {
                // A -1 result from the bag's AddFinding is turned into false, which makes
                // AddFinding return without a link or count.
                return (bag.AddFinding(subject, data) != -1);
            }

            return true;
        }

        /// <summary>
        /// For main-report rules, adds a findings element to the check if it is missing; a check
        /// absent from the tree leaves nothing to do. For other report names, it ensures the
        /// sub-report exists and sets this rule's columns on it on every call.
        /// </summary>
        private void CreateFindingsBlock(string ruleId)
        {
            IWorkflowActivity act = ProfileData.GetActivity(ruleId);
            if (IsInvisible(act)) return;
            string reportName = act.ReportName;
            string reportStyle = act.ReportStyle;
            string reportTitle = act.ReportTitle;

            if (reportName.Equals(I18N.L10N("__I18N_REPORTNAME_MAIN")) || string.IsNullOrEmpty(reportName))
            {
                XmlNode nCheck = LocateCheck(ruleId);
                if (nCheck == null)
                {
                    return;
                }

                if (nCheck.SelectSingleNode("findings") == null)
                {
                    nCheck.AppendChild(XmlHelper.Child(Report, "findings", ""));
                }
            }
            else
            {
                SubReportBag subReportBag = CreateSubReport(reportName, reportStyle, reportTitle);
                subReportBag.SetColumns(act.GUID, act.ReportColumns);

            }
        }

        /// <summary>
        /// Returns the existing bag with the same name or creates one. A stylesheet starting with
        /// '!' is used as given without the '!'. Otherwise, if the main profile stylesheet starts
        /// with 'v2_' and old stylesheets are not forced, it is derived: 'v2_Main.xslt' becomes
        /// 'v2_Main_SubReport.xslt'. The file stem needs SubReportFileNameCommonPart from
        /// InitializeReportContext.
        /// </summary>
        private SubReportBag CreateSubReport(string reportName, string reportStyle, string reportTitle)
        {
            foreach (SubReportBag bag in _subReportList)
            {
                if (bag.ReportName.Equals(reportName)) return bag;
            }

            var eval5mainStyle = ProfileData.Get<string>("p_report_stylesheet_main", "");
            if (!reportStyle.StartsWith("!") && eval5mainStyle.StartsWith("v2_", StringComparison.InvariantCultureIgnoreCase) && !RuntimeData.Get<bool>("r_report_use_old_stylesheet", false))
            {
                reportStyle = eval5mainStyle.Replace(".xslt", "_SubReport.xslt"); // always use a subreport stlylesheet
            }
            else if (reportStyle.StartsWith("!"))
            {
                reportStyle = reportStyle.Substring(1);
            }
            SubReportBag bag2 = new SubReportBag(this, SubReportFileNameCommonPart + reportName, reportStyle, reportName, reportTitle, _profileName, SkipFileCreation);
            _subReportList.Add(bag2);

            return bag2;
        }

        /// <summary>
        /// Adds a link element under the subject of a main-report rule, with its href mapped
        /// through MakeURL and an optional target; sub-report rules are ignored. Link text supports
        /// the same '&lt;fx&gt;' attribute block as findings. Unlike AddFinding, each non-info call
        /// raises the counter by one regardless of IsAccumulativeCounting.
        /// </summary>
        internal void AddHyperlink(string ruleId, string subject, string href, string data, bool infoOnly, string target = null)
        {
            IWorkflowActivity act = ProfileData.GetActivity(ruleId);
            if (IsInvisible(act)) return;

            string reportName = act.ReportName;

            XmlNode nFindings = LocateFindingsBlock(ruleId);
            if (nFindings == null)
            {
                return;
            }

            if (!reportName.Equals(I18N.L10N("__I18N_REPORTNAME_MAIN")) && !string.IsNullOrEmpty(reportName))
            {
                return;
            }


            XmlElement nLink;
            XmlNode nSubject = LocateSubjectBlock(ruleId, subject);
            if (nSubject == null && (reportName.Equals(I18N.L10N("__I18N_REPORTNAME_MAIN")) || string.IsNullOrEmpty(reportName))) //nur im Falle von Main
            {
                AddSubject(ruleId, subject);
            }
            nSubject = LocateSubjectBlock(ruleId, subject);

            // Errors while building the link are swallowed; the info marker or the counter is
            // still handled below.
            try
            {
                nLink = Report.CreateElement("link");
                nLink.Attributes.Append(XmlHelper.Attr(Report, "href", MakeURL(href)));

                if (!string.IsNullOrEmpty(target))
                {
                    nLink.Attributes.Append(XmlHelper.Attr(Report, "target", target));
                }

                XmlNode n2 = nSubject.AppendChild(nLink);
                if (data.StartsWith("<fx>"))
                {
                    try
                    {
                        string sep = data.Substring(4, data.IndexOf("</fx>") - 4);
                        string[] spl = sep.Split(',');
                        foreach (var sp in spl)
                            n2.Attributes.Append(XmlHelper.Attr(Report, sp.Split('=')[0], sp.Split('=')[1]));
                        n2.InnerText = data.Substring(data.IndexOf("</fx>") + 5);
                        n2.InnerText = CutOffPathInfo(n2.InnerText);
                    }
                    catch
                    {
                        Logger.Error(h => h("Error in formatting: {0}", data));
                    }
                }
                else
                {
                    n2.InnerText = CutOffPathInfo(data);
                }
            }
            catch
            {
            }
            if (infoOnly)
            {
                nLink = Report.CreateElement("infoonly");
                if (nSubject.SelectNodes("infoonly").Count == 0) nSubject.AppendChild(nLink);
            }
            else
            {
                XmlNode nCount = nFindings.SelectSingleNode("count");
                if (nCount == null)
                {
                    nCount = nFindings.AppendChild(XmlHelper.Child(Report, "count", "0"));
                }
                int count = Convert.ToInt32(nCount.InnerText) + 1;
                nCount.InnerText = count.ToString();
                //prüfungsergebnis nachtragen

                XmlNode check = LocateCheck(ruleId);
                if (string.IsNullOrEmpty(check.SelectSingleNode("result").InnerText))
                {
                    Severity tSeverity = ProfileData.GetSeverity(ProfileData.GetActivity(ruleId).Severity);
                    check.SelectSingleNode("result").Attributes["i18n"].Value = tSeverity.Name;
                    check.SelectSingleNode("result").Attributes["name"].Value = I18N.L10N(tSeverity.Name);
                    check.SelectSingleNode("result").Attributes["reportcolor"].Value = tSeverity.Color;
                    check.SelectSingleNode("result").Attributes["level"].Value = tSeverity.Level.ToString();
                }
            }
        }

        /// <summary>
        /// Adds one link per sub-report page not yet linked. It counts the links already under the
        /// subject and adds pages from that number up to the bag's _iSplitCount, inclusive. With no
        /// links, _iSplitCount 2 and file '...\files\Report-Errors.xml', it adds
        /// 'files/Report-Errors-0.html', '-1.html' and '-2.html'. After one more split, a later
        /// call adds only '-3.html'.
        /// </summary>
        private void AddLinkToSubReport(string ruleId, string subject, string subReportName)
        {
            IWorkflowActivity act = ProfileData.GetActivity(ruleId);
            if (IsInvisible(act)) return;

            XmlNode nSubject = LocateSubjectBlock(ruleId, subject);
            if (nSubject == null) AddSubject(ruleId, subject);
            nSubject = LocateSubjectBlock(ruleId, subject);

            if (nSubject != null)
            {
                SubReportBag bag = GetSubReportBag(ruleId);

                int iFi = 0;
                iFi = nSubject.SelectNodes("link").Count;

                for (int i = iFi; i <= bag._iSplitCount; i++)
                {
                    XmlElement xmlLink = Report.CreateElement("link");
                    string s = new FileInfo(bag._strReportFileName).Name;
                    // Drops the last four characters, which is the '.xml' in the example above.
                    s = s.Substring(0, s.Length - 4);

                    nSubject.AppendChild(xmlLink).InnerText = "files/" + s + string.Format("-{0}", i) + ".html";
                }
            }

        }

        /// <summary>
        /// Recomputes the counts of every top-level group, then adds their counters per level into
        /// the matching Severity objects. It copies these totals into the top-level counters of
        /// both documents and sets the colour and the passed, warnings or failed text.
        /// </summary>
        private void SetGroupResults()
        {
            Dictionary<string, Severity> dctSeverity;
            int iSeverity = 1;
            Severity severity;

            //find failings
            int maximumSeverity = 0;
            foreach (XmlNode nGroup in Report.SelectNodes("eValidatorReport/group"))
            {
                SetGroupResults(nGroup);
            }

            iSeverity = 1;
            dctSeverity = new Dictionary<string, Severity>();
            while ((severity = ProfileData.GetSeverity(iSeverity++)) != null) dctSeverity.Add(severity.Level.ToString(), severity);

            //set TOP-LEVEL
            maximumSeverity = 0;
            foreach (XmlNode nResult in Report.SelectNodes("eValidatorReport/group/results/severity"))
            {
                int count = Convert.ToInt32(nResult.Attributes["count"].Value);
                string level = nResult.Attributes["level"].Value;
                dctSeverity[level].Counter += count;
                // maximumSeverity ends as the highest level with a non-zero count across the
                // top-level groups, or 0 when nothing was found.
                if (count > 0 && Convert.ToInt32(level) > maximumSeverity) maximumSeverity = Convert.ToInt32(level);
            }
            XmlNodeList nLevelResults = Report.SelectNodes("eValidatorReport/results/severity");
            foreach (XmlNode nResult in nLevelResults)
            {
                nResult.Attributes["count"].Value = dctSeverity[nResult.Attributes["level"].Value].Counter.ToString();
            }
            nLevelResults = SummaryReport.SelectNodes("eValidatorReport/results/severity");
            foreach (XmlNode nResult in nLevelResults)
            {
                nResult.Attributes["count"].Value = dctSeverity[nResult.Attributes["level"].Value].Counter.ToString();
            }

            //determination of profile result
            string strResult = I18N.L10NEx("__I18N_RPT_RESULT_PASSED", "Passed");
            bool resultOK = false;
            if (maximumSeverity > 0)
            {
                // The colour only changes when something was found; otherwise the profile default
                // colour written in Initialize stays.
                Report.SelectSingleNode("eValidatorReport/results").Attributes["reportcolor_toplevel"].Value = ProfileData.GetSeverity(maximumSeverity).Color;
                SummaryReport.SelectSingleNode("eValidatorReport/results").Attributes["reportcolor_toplevel"].Value = ProfileData.GetSeverity(maximumSeverity).Color;
            }

            // With levels 1 to 3, a maximum of 3 (the last severity) gives Failed and 2 gives
            // Warnings. A maximum of 0 or 1 gives Passed with report_result_ok 'true', so level-1
            // findings alone still pass.
            if (maximumSeverity == ProfileData.Severities.Last().Level) strResult = I18N.L10NEx("__I18N_RPT_RESULT_FAILED", "Failed");
            else if (maximumSeverity > 1) strResult = I18N.L10NEx("__I18N_RPT_RESULT_WARNINGS", "Warnings");
            else resultOK = true;

            //Fill
            try
            {
                Report.SelectSingleNode("eValidatorReport/results").Attributes["report_result_text"].Value = strResult;
                Report.SelectSingleNode("eValidatorReport/results").Attributes["report_result_ok"].Value = resultOK ? "true" : "false";
            }
            catch
            {
            }


        }

        internal void UpdateSeverity(string activityGUID)
        {
            XmlNode check = LocateCheck(activityGUID);
            if (!string.IsNullOrEmpty(check.SelectSingleNode("result").Attributes["name"].Value))
            {
                Severity tSeverity = ProfileData.GetSeverity(ProfileData.GetActivity(activityGUID).Severity);
                check.SelectSingleNode("result").Attributes["i18n"].Value = tSeverity.Name;
                check.SelectSingleNode("result").Attributes["name"].Value = I18N.L10N(tSeverity.Name);
                check.SelectSingleNode("result").Attributes["reportcolor"].Value = tSeverity.Color;
                check.SelectSingleNode("result").Attributes["level"].Value = tSeverity.Level.ToString();
            }
        }

        /// <summary>
        /// An empty guid recomputes the whole report. A guid is looked up only among the top-level
        /// groups (children of the report's root element), so nested groups are not found by id here.
        /// </summary>
        public void SetGroupResults(string guid)
        {
            //find failngs
            if (string.IsNullOrEmpty(guid))
            {
                SetGroupResults();
            }
            else
            {
                // An id that matches no top-level group passes null on, and the node overload then
                // throws NullReferenceException.
                SetGroupResults(Report.DocumentElement.SelectSingleNode("group[id='" + guid + "']"));
            }

        }

        /// <summary>
        /// Computes one group's counters bottom-up. Each direct check adds its findings count to
        /// the counter of its result level. Subgroups are computed first by recursion and their
        /// counters are then added. The totals and the colour of the highest level found go to the
        /// group's results, so a level-3 count of 2 plus a subgroup's level-2 count of 1 gives 3:2,
        /// 2:1 and the level-3 colour.
        /// </summary>
        private void SetGroupResults(XmlNode group)
        {
            //init
            Dictionary<string, Severity> dctSeverity = new Dictionary<string, Severity>();
            int iSeverity = 1;
            Severity severity;
            while ((severity = ProfileData.GetSeverity(iSeverity++)) != null) dctSeverity.Add(severity.Level.ToString(), severity);

            foreach (XmlNode nCheck in group.SelectNodes("check"))
            {
                //include check result
                XmlNode nCheckResult = nCheck.SelectSingleNode("result");
                // Checks with no count element or an empty count are skipped, which covers every
                // check without any finding.
                if (nCheck != null && nCheck.SelectSingleNode("findings/count") != null && !string.IsNullOrEmpty(nCheck.SelectSingleNode("findings/count").InnerText))
                {
                    dctSeverity[nCheckResult.Attributes["level"].Value].Counter += Convert.ToInt32(nCheck.SelectSingleNode("findings/count").InnerText);
                }
            }

            XmlNodeList nGroups = group.SelectNodes("group");
            int maximumSeverity = 0;

            //find failngs
            if (nGroups.Count == 0)
            {
                // A leaf group writes its counters here; the loop further down writes the same
                // values again, as there are no subgroups to add.
                foreach (var val in dctSeverity)
                {
                    group.SelectSingleNode(string.Format("results/severity[@level='{0}']", val.Value.Level.ToString())).Attributes["count"].Value = val.Value.Counter.ToString();
                    if (val.Value.Level > maximumSeverity && val.Value.Counter > 0) maximumSeverity = val.Value.Level;
                }
                if (maximumSeverity > 0) group.SelectSingleNode("results").Attributes["reportcolor"].Value = ProfileData.GetSeverity(maximumSeverity).Color;
            }
            else
            {
                // Children are finished first, so their count attributes are final before they are
                // added below.
                foreach (XmlNode nGroup in group.SelectNodes("group"))
                {
                    SetGroupResults(nGroup);
                }
            }

            foreach (XmlNode nGroup in group.SelectNodes("group"))
            {
                foreach (var val in dctSeverity)
                {
                    val.Value.Counter += Convert.ToInt32(nGroup.SelectSingleNode(string.Format("results/severity[@level='{0}']", val.Value.Level.ToString())).Attributes["count"].Value);
                }
            }

            maximumSeverity = 0;
            foreach (var val in dctSeverity)
            {
                group.SelectSingleNode(string.Format("results/severity[@level='{0}']", val.Value.Level.ToString())).Attributes["count"].Value = val.Value.Counter.ToString();
                if (val.Value.Level > maximumSeverity && val.Value.Counter > 0) maximumSeverity = val.Value.Level;
            }

            if (maximumSeverity > 0) group.SelectSingleNode("results").Attributes["reportcolor"].Value = ProfileData.GetSeverity(maximumSeverity).Color;
        }

        /// <summary>
        /// Joins the names from the outermost ancestor down, producing for example 'Root / Sub /
        /// Leaf'.
        /// </summary>
        string GetFullGroupName(IWorkflowCompositeItem group)
        {
            IWorkflowItem temp = group;
            string groupName = temp.Name;
            temp = temp.Parent;
            while (temp != null)
            {
                groupName = temp.Name + " / " + groupName;
                temp = temp.Parent;
            }

            return groupName;
        }

        /// <summary>
        /// Maps a local path below the pool path to the pool URL. Without both pool settings, or
        /// when the path does not contain the pool path (case-insensitive), the input is returned
        /// unchanged. A mapped result is lower-cased except the URL and keeps one separator: pool
        /// path 'D:\pool\' with URL '&lt;url&gt;' turns 'D:\Pool\App\a.pdf' into
        /// '&lt;url&gt;/app/a.pdf'.
        /// </summary>
        internal string MakeURL(string s)
        {
            if (!_useAppPoolURL) return s;
            else if (s.IndexOf(_poolPath, StringComparison.InvariantCultureIgnoreCase) == -1) return s;
            else if (_poolPath.EndsWith("\\") && !_poolURL.EndsWith("/"))
                return s.ToLower().Replace(_poolPath.ToLower(), _poolURL + "/").Replace("\\", "/");
            else if (!_poolPath.EndsWith("\\") && _poolURL.EndsWith("/"))
                return s.ToLower().Replace(_poolPath.ToLower() + "\\", _poolURL).Replace("\\", "/");
            else return s.ToLower().Replace(_poolPath.ToLower(), _poolURL).Replace("\\", "/");
        }

        /// <summary>
        /// Reloads settings that may change during the run; the constructor and every Save call it.
        /// Empty stylesheet variables fall back to the built-in names, and
        /// r_report_use_old_stylesheet forces those names. A licence branding text overrides the
        /// profile's text.
        /// </summary>
        internal void SetGeneralParameters()
        {
            _mainStylesheet = Extension.GetVariable("p_report_stylesheet_main", "eValidator5MainReport.xslt");
            _summaryStylesheet = Extension.GetVariable("p_report_stylesheet_summary", "eValidator5SummaryReport.xslt");

            if (string.IsNullOrEmpty(_mainStylesheet)) _mainStylesheet = "eValidator5MainReport.xslt";
            if (string.IsNullOrEmpty(_summaryStylesheet)) _summaryStylesheet = "eValidator5SummaryReport.xslt";

            if (RuntimeData.Get<bool>("r_report_use_old_stylesheet", false))
            {
                _mainStylesheet = "eValidator5MainReport.xslt";
                _summaryStylesheet = "eValidator5SummaryReport.xslt";
            }

            BrandingText = Extension.GetVariable("p_report_branding_text", "");
            if (!string.IsNullOrEmpty(LicenseData.GetLicenseValue("lickey_brandingtext"))) BrandingText = LicenseData.GetLicenseValue("lickey_brandingtext");

            _poolURL = Extension.GetVariable<string>("r_app_pool_url", "");
            _poolPath = Extension.GetVariable<string>("r_app_pool_path", "");
            _useAppPoolURL = !string.IsNullOrEmpty(_poolURL) && !string.IsNullOrEmpty(_poolPath);

            _reportTitle = Extension.GetVariable<string>("p_report_title", "");
            _reportDescription = Extension.GetVariable<string>("p_report_description", "");

            _deleteXmlReports = !Extension.GetVariable("r_keep_raw_xml_reports", true);
        }

        /// <summary>
        /// Creates or updates a panel element, always returning true. An existing id only gets its
        /// title and expanded flag updated, even when fromXml is given. A new panel goes under its
        /// parent panel, or under the root when the parent id is empty or unknown. Among its
        /// siblings it is inserted before the first with a greater id, otherwise after the last.
        /// </summary>
        internal bool AddPanel(string panelId, string parentPanelId, string title, bool isExpanded, string fromXml = null)
        {
            XmlNode n = Report.DocumentElement.SelectSingleNode("//panel[@id='" + panelId + "']");
            if (n == null)
            {
                XmlNodeList xmlNodeList = null;

                XmlNode xmlParent = Report.DocumentElement;
                if (!string.IsNullOrEmpty(parentPanelId)) xmlParent = Report.SelectSingleNode("//panel[@id='" + parentPanelId + "']");

                // When p_max_panels_per_page is above 0 and the document already holds that many
                // panels, CreateNewPanelsReport saves the current page and starts a new one
                // holding only the parent's ancestor chain. The parent is then looked up again in
                // that new tree.
                int iMaxPanelsPerPage = ProfileData.Get<int>("p_max_panels_per_page", 0);
                if (iMaxPanelsPerPage > 0)
                {
                    int existingPanels = Report.DocumentElement.SelectNodes("//panel").Count;
                    if (existingPanels < iMaxPanelsPerPage)
                    {
                        // no reorg needed - all panels to first
                    }
                    else
                    {
                        CreateNewPanelsReport(xmlParent);
                        xmlParent = Report.SelectSingleNode("//panel[@id='" + parentPanelId + "']");
                    }
                }

                if (xmlParent == null) xmlParent = Report.DocumentElement;
                xmlNodeList = xmlParent.SelectNodes("panel");

                if (xmlNodeList == null || xmlNodeList.Count == 0)
                {
                    if (string.IsNullOrEmpty(fromXml))
                    {
                        // The first panel under a parent is inserted after the parent's first
                        // child, which is the title of a parent panel or the first element of the
                        // root, so it follows that element.
                        n = xmlParent.InsertAfter(Report.CreateElement("panel"), xmlParent.FirstChild);
                    }
                    else
                    {
                        XmlDocument xParent = new XmlDocument();
                        xParent.LoadXml(fromXml);
                        n = xmlParent.InsertAfter(Report.ImportNode(xParent.DocumentElement, true), xmlParent.FirstChild);
                    }
                }
                else
                {
                    XmlNode lower = null, upper = null;
                    foreach (XmlNode child in xmlNodeList)
                    {
                        // CompareTo is a culture-sensitive string comparison, so an id like '10'
                        // sorts before '9'. A new 'b' among 'a' and 'c' lands before 'c'.
                        if (panelId.CompareTo(child.Attributes["id"].Value) < 0)
                        {
                            upper = child;
                            break;
                        }
                        else if (panelId.CompareTo(child.Attributes["id"].Value) >= 0)
                        {
                            lower = child;
                        }
                    }
                    if (upper != null)
                    {
                        if (string.IsNullOrEmpty(fromXml))
                        {
                            n = xmlParent.InsertBefore(Report.CreateElement("panel"), upper);
                        }
                        else
                        {
                            XmlDocument xParent = new XmlDocument();
                            xParent.LoadXml(fromXml);
                            n = xmlParent.InsertBefore(Report.ImportNode(xParent.DocumentElement, true), upper);
                        }
                    }

                    else
                    {
                        if (lower != null)
                        {
                            if (string.IsNullOrEmpty(fromXml))
                            {
                                n = xmlParent.InsertAfter(Report.CreateElement("panel"), lower);
                            }
                            else
                            {
                                XmlDocument xParent = new XmlDocument();
                                xParent.LoadXml(fromXml);
                                n = xmlParent.InsertAfter(Report.ImportNode(xParent.DocumentElement, true), lower);
                            }
                        }
                    }
                }

                if (string.IsNullOrEmpty(fromXml))
                {
                    n.Attributes.Append(XmlHelper.Attr(Report, "id", panelId));
                    n.AppendChild(XmlHelper.Child(Report, "title", title));
                    n.Attributes.Append(XmlHelper.Attr(Report, "is_expanded", isExpanded.ToString().ToLower()));
                }
                else
                {
                    // An imported fragment keeps its own structure; its id and title are
                    // overridden only when the arguments are non-empty. It must already carry an
                    // is_expanded attribute, and a title element when a title is given.
                    if (!string.IsNullOrEmpty(panelId)) n.Attributes["id"].Value = panelId;
                    if (!string.IsNullOrEmpty(title)) n.SelectSingleNode("title").InnerText = title;
                    n.Attributes["is_expanded"].Value = isExpanded.ToString().ToLower();
                }

                return true;
            }
            else
            {
                n.SelectSingleNode("title").InnerText = title;
                n.Attributes["is_expanded"].Value = isExpanded.ToString().ToLower();

                return true;
            }
        }

        /// <summary>
        /// Creates or updates a section inside a panel, always returning true. An existing id only
        /// gets a non-empty title updated. A missing panel is first created collapsed under the
        /// root, with the section's title. The first section is appended to the panel, later ones
        /// are ordered by id like panels, and a new section without fromXml gets a table with one
        /// header row.
        /// </summary>
        internal bool AddSection(string panelId, string sectionId, string title, string fromXml, string[] headers)
        {
            XmlNode n = Report.SelectSingleNode("//section[@id='" + sectionId + "']");

            if (n != null)
            {
                if (!string.IsNullOrEmpty(title)) n.SelectSingleNode("title").InnerText = title;

                return true;
            }
            else
            {
                XmlNode xmlParent = Report.SelectSingleNode("//panel[@id='" + panelId + "']");
                if (xmlParent == null)
                {
                    AddPanel(panelId, null, title, false, null);
                    xmlParent = Report.SelectSingleNode("//panel[@id='" + panelId + "']");
                }
                XmlNodeList xmlNodeList = xmlParent.SelectNodes("section");

                if (xmlNodeList == null || xmlNodeList.Count == 0)
                {
                    if (string.IsNullOrEmpty(fromXml))
                    {
                        n = xmlParent.AppendChild(Report.CreateElement("section"));
                    }
                    else
                    {
                        XmlDocument xParent = new XmlDocument();
                        xParent.LoadXml(fromXml);
                        n = xmlParent.AppendChild(Report.ImportNode(xParent.DocumentElement, true));
                    }
                }
                else
                {
                    XmlNode lower = null, upper = null;
                    foreach (XmlNode child in xmlNodeList)
                    {
                        if (sectionId.CompareTo(child.Attributes["id"].Value) < 0)
                        {
                            upper = child;
                            break;
                        }
                        else if (sectionId.CompareTo(child.Attributes["id"].Value) >= 0)
                        {
                            lower = child;
                        }
                    }
                    if (upper != null)
                    {
                        if (string.IsNullOrEmpty(fromXml))
                        {
                            n = xmlParent.InsertBefore(Report.CreateElement("section"), upper);
                        }
                        else
                        {
                            XmlDocument xParent = new XmlDocument();
                            xParent.LoadXml(fromXml);
                            n = xmlParent.InsertBefore(Report.ImportNode(xParent.DocumentElement, true), upper);
                        }
                    }

                    else if (lower != null)
                    {
                        if (string.IsNullOrEmpty(fromXml))
                        {
                            n = xmlParent.InsertAfter(Report.CreateElement("section"), lower);
                        }
                        else
                        {
                            XmlDocument xParent = new XmlDocument();
                            xParent.LoadXml(fromXml);
                            n = xmlParent.InsertAfter(Report.ImportNode(xParent.DocumentElement, true), lower);
                        }
                    }
                }

                if (string.IsNullOrEmpty(fromXml))
                {
                    n.Attributes.Append(XmlHelper.Attr(Report, "id", sectionId));
                    n.AppendChild(XmlHelper.Child(Report, "title", title));
                    XmlNode xTable = n.AppendChild(XmlHelper.Child(Report, "table", ""));
                    XmlNode xTr = xTable.AppendChild(XmlHelper.Child(Report, "tr", ""));
                    foreach (var htitle in headers ?? new string[0])
                    {
                        string newTitle = htitle;
                        string styleAttribute = "";
                        // A header may start with a style block: '[style=width:20%]File' gives a
                        // th with style 'width:20%' and the localized text of 'File'. A block
                        // without ']' makes IndexOf return -1 and Substring throw. Null headers
                        // leave an empty header row.
                        if (newTitle.StartsWith("[style="))
                        {
                            styleAttribute = newTitle.Substring(7);
                            styleAttribute = styleAttribute.Substring(0, styleAttribute.IndexOf("]"));
                            newTitle = newTitle.Replace("[style=" + styleAttribute + "]", "");
                        }
                        XmlNode xTd = XmlHelper.Child(Report, "th", I18N.L10N(newTitle));
                        if (!string.IsNullOrEmpty(styleAttribute))
                        {
                            xTd.Attributes.Append(XmlHelper.Attr(Report, "style", styleAttribute));
                        }
                        xTr.AppendChild(xTd);
                    }
                }
                else
                {
                    // Imported fragments must carry an id attribute and a title element when those
                    // arguments are non-empty; no table or header row is added to them.
                    if (!string.IsNullOrEmpty(sectionId)) n.Attributes["id"].Value = sectionId;
                    if (!string.IsNullOrEmpty(title)) n.SelectSingleNode("title").InnerText = title;
                }

                return true;
            }
        }

        /// <summary>
        /// Appends one table row to the section, or returns false when the section does not exist.
        /// Items use the same '[style=...]' prefix as headers. Text whose trimmed form starts with
        /// '&lt;' is parsed as XML markup, so malformed markup throws out of this method, while
        /// other text is stored as plain text. The section must contain a table element.
        /// </summary>
        internal bool AddSectionItems(string sectionId, bool borderTop, string[] items)
        {
            XmlNode n = Report.SelectSingleNode("//section[@id='" + sectionId + "']");
            if (n == null)
            {
                return false;
            }

            XmlNode xTable = n.SelectSingleNode("table");
            XmlNode xTr = xTable.AppendChild(XmlHelper.Child(Report, "tr", ""));

            if (borderTop) xTr.Attributes.Append(XmlHelper.Attr(Report, "border_top", "true"));

            foreach (var item in items)
            {
                if (item.StartsWith("[style="))
                {
                    string styleAttribute = item.Substring(7);
                    styleAttribute = styleAttribute.Substring(0, styleAttribute.IndexOf("]"));
                    XmlNode xTd2 = xTr.AppendChild(XmlHelper.Child(Report, "td", ""));
                    xTd2.Attributes.Append(XmlHelper.Attr(Report, "style", styleAttribute));
                    string xt = item.Replace("[style=" + styleAttribute + "]", "");
                    if (xt.Trim().StartsWith("<"))
                    {
                        xTd2.InnerXml = xt;
                    }
                    else
                    {
                        xTd2.InnerText = xt;
                    }

                }
                else
                {
                    XmlNode xTd = xTr.AppendChild(XmlHelper.Child(Report, "td", ""));
                    // added support for xml report items
                    if (item.Trim().StartsWith("<"))
                    {
                        xTd.InnerXml = item;
                    }
                    else
                    {
                        xTd.InnerText = item;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Closes the current page and starts the next, saving the current document through Save.
        /// Only panels are removed afterwards, so context, groups and results appear on every page.
        /// The first split links page 2 as 'Report_1.html', saves 'Report.xml' and leaves a main
        /// link. The second split adds a next link, appends page 3 to the saved 'Report.xml' and
        /// renders it again, then saves 'Report_1.xml' and sets previous and main links.
        /// </summary>
        internal void CreateNewPanelsReport(XmlNode nParent)
        {
            if (_splitCount == 0)
            {
                // Before the first split, any main XML left by an earlier Save is deleted;
                // failures are ignored.
                try // to delete old main file
                {
                    if (System.IO.File.Exists(System.IO.Path.Combine(ReportFolder, ReportPrefix + ".xml"))) System.IO.File.Delete(System.IO.Path.Combine(ReportFolder, ReportPrefix + ".xml"));
                }
                catch { }
            }

            XmlNode pages = Report.DocumentElement.SelectSingleNode("pages");
            if (pages == null)
            {
                pages = XmlHelper.Child(Report, "pages", "");
                Report.DocumentElement.InsertBefore(pages, Report.DocumentElement.FirstChild);
            }

            // update current page with next and main
            if (_splitCount > 0)
            {
                pages.AppendChild(XmlHelper.Child(Report, "page", ReportPrefix + "_" + (_splitCount + 1).ToString() + ".html", XmlHelper.Attr(Report, "page", "next")));
                XmlDocument oldReport = new XmlDocument();
                oldReport.Load(System.IO.Path.Combine(ReportFolder, ReportPrefix + ".xml"));

                oldReport.DocumentElement.SelectSingleNode("pages").AppendChild(XmlHelper.Child(oldReport, "page", ReportPrefix + "_" + (_splitCount + 1).ToString() + ".html", XmlHelper.Attr(oldReport, "page", (_splitCount + 2).ToString())));
                oldReport.Save(System.IO.Path.Combine(ReportFolder, ReportPrefix + ".xml"));
                CreateHtmlReport(System.IO.Path.Combine(ReportFolder, ReportPrefix + ".xml"), System.IO.Path.Combine(System.IO.Path.Combine(ConfigDir, "Styles"), _mainStylesheet));
            }
            else
            {
                pages.AppendChild(XmlHelper.Child(Report, "page", ReportPrefix + "_" + (_splitCount + 1).ToString() + ".html", XmlHelper.Attr(Report, "page", (_splitCount + 2).ToString())));
            }


            // save current report
            Save();


            // initialize new report page

            _splitCount++;

            // The page links of the saved page are cleared. The new page gets a previous link only
            // from the second split on, because the page before the first split page is the main
            // report, which the main link already covers.
            pages.RemoveAll();

            if (_splitCount > 1) pages.AppendChild(XmlHelper.Child(Report, "page", ReportPrefix + "_" + (_splitCount - 1).ToString() + ".html", XmlHelper.Attr(Report, "page", "previous")));
            pages.AppendChild(XmlHelper.Child(Report, "page", ReportPrefix + ".html", XmlHelper.Attr(Report, "page", "main")));


            Dictionary<string, string> ancestors = new Dictionary<string, string>();
            Dictionary<string, bool> expanded = new Dictionary<string, bool>();

            XmlNode n = nParent;
            // Collects the id, title and expanded state of nParent and each enclosing panel up to
            // the first ancestor that is not a panel; nothing is collected when nParent is the
            // root.
            while (n != null && n != Report.DocumentElement)
            {
                ancestors.Add(n.Attributes["id"].Value, n.SelectSingleNode("title").InnerText);
                expanded.Add(n.Attributes["id"].Value, Misc.BoolFromString(n.Attributes["is_expanded"].Value));
                n = n.ParentNode;
                if (!n.LocalName.Equals("panel"))
                {
                    break;
                }
            }

            while (true)
            {
                // Removes panels one at a time from the top, which takes nested panels with them,
                // until no panel is left.
                XmlNode toDelete = Report.SelectSingleNode("//panel");
                if (toDelete == null) break;
                toDelete.ParentNode.RemoveChild(toDelete);
            }

            string previousId = null;
            // Reversed so the outermost panel is added first and each following one goes under the
            // panel added just before it.
            foreach (KeyValuePair<string, string> ancestor in ancestors.Reverse())
            {
                AddPanel(ancestor.Key, previousId, ancestor.Value, expanded[ancestor.Key]);
                previousId = ancestor.Key;
            }

        }

        #endregion

        /// <summary>
        /// Returns true when the item, or any ancestor reached through Parent, is not visible. A
        /// null item makes the Parent access throw, which is caught and answered with false, so
        /// null counts as visible.
        /// </summary>
        internal bool IsInvisible(IWorkflowItem item)
        {
            if (item != null && !item.IsVisible) return true;
            else
            {
                try
                {
                    bool result = false;
                    if (item.Parent != null)
                    {
                        result = IsInvisible(item.Parent) || (!item.IsVisible);
                    }
                    return result;
                }
                catch
                {
                    return false;
                }
            }
        }

        #region cut off

        /// <summary>
        /// Removes every occurrence of the configured cut-off text when it is longer than two
        /// characters. Unless long-path support is disabled, it then turns '\\?\UNC\server\share'
        /// into '\\server\share' and strips '\\?\' from '\\?\C:\x'. The UNC form is replaced first;
        /// removing '\\?\' first would leave 'UNC\server\share'.
        /// </summary>
        internal string CutOffPathInfo(string text)
        {
            if (!string.IsNullOrEmpty(CutOff.Value) && CutOff.Value.Length > 2)
            {
                text = text.Replace(CutOff.Value, "");
            }
            if (!DisableLongPathSupport)
            {
                return text.Replace(@"\\?\UNC\", @"\\", StringComparison.OrdinalIgnoreCase).Replace(@"\\?\", "");
            }
            else return text;
        }

        /// <summary>
        /// When true, Save builds the documents and publishes the names but writes no XML or HTML
        /// files; the flag is also handed to each new SubReportBag.
        /// </summary>
        internal bool SkipFileCreation { get; set; }

        /// <summary>
        /// Target zone for the local date context item; Initialize sets it before
        /// InitializeReportContext uses it.
        /// </summary>
        internal TimeZoneInfo UserTimeZone { get; set; }

        internal string Base64Logo { get; set; }
        #endregion
    }
}
