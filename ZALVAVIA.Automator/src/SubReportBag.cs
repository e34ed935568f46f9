using Common.Logging;
using ZALVAVIA.Automator.Globals;
using ZALVAVIA.Automator.ReportStorage;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;

namespace ZALVAVIA.Automator
{
    class SubReportBag
    {
        internal ReportBuilder ReportBuilder;
        internal string _strReportFileName;
        internal string _strStylesheet;
        /// <summary>
        /// need to count how often a report has been split during appending the findings
        /// value is used in the HTML report names
        /// </summary>
        internal int _iSplitCount;
        /// <summary>
        /// set from database when sub report is created, after X entries the XML fragment is written to HTML and a new rerpot is started
        /// </summary>
        internal int _iSplitThreshold;

        internal string ReportName { get; set; }
        internal string ReportTitle { get; set; }
        internal string _brandingText;
        internal bool _bDeleteXmlReports;
        internal string _strApplication;
        internal string _strSequence;
        internal string _strProfile;
        internal Dictionary<string, string> _columnHeaders;
        internal string _poolURL;
        internal string _poolPath;
        internal bool _useAppPoolURL;
        internal bool _skipFileCreation;
        
        private static Lazy<ILog> LoggerLazy = new Lazy<ILog>(LogManager.GetLogger<SubReportBag>);
        private static ILog Logger => LoggerLazy.Value;

        internal XmlDocument Report { get; set; }

        // constructor
        internal SubReportBag(ReportBuilder reportBuilder, string reportFileName, string stylesheet, string reportName, string reportTitle, string profileName, bool skipFileCreation)
        {
            this.ReportBuilder = reportBuilder;

            this._poolURL = this.ReportBuilder.Extension.GetVariable<string>("r_app_pool_url", "");
            this._poolPath= this.ReportBuilder.Extension.GetVariable<string>("r_app_pool_path", "");
            // Links are rewritten only when both the pool URL and pool path are set.
            this._useAppPoolURL = (!string.IsNullOrEmpty(this._poolURL) && !string.IsNullOrEmpty(this._poolPath));

            this.Report = new XmlDocument();
            this.ReportName = reportName;
            
            this.ReportTitle = reportTitle;
            this._strReportFileName = reportFileName + ".xml";
            this._strStylesheet = stylesheet;
            this._iSplitCount = 0;
            this._iSplitThreshold = this.ReportBuilder.Extension.GetVariable<int>("p_report_split_threshold", 3000);
            this._brandingText = this.ReportBuilder.Extension.GetVariable<string>("p_report_branding_text", "");
            // A branding text from the license overrides the profile variable.
            if (!string.IsNullOrEmpty(this.ReportBuilder.LicenseData.GetLicenseValue("lickey_brandingtext")))
                this._brandingText = this.ReportBuilder.LicenseData.GetLicenseValue("lickey_brandingtext");
            this._bDeleteXmlReports = this.ReportBuilder.Extension.GetVariable<bool>("r_keep_raw_xml_reports", false);

            this._strApplication = this.ReportBuilder.Extension.GetVariable<string>("r_app_name", "");
            this._strSequence = this.ReportBuilder.Extension.GetVariable<string>("r_app_sequence", "");

            this._columnHeaders = new Dictionary<string, string>();
            //
            // HEADING DATA
            //
            WriteRptHeadingData(_strApplication, _strSequence, profileName);
            
            this._skipFileCreation = skipFileCreation;
        }

        public void SetColumns(string ruleGuid, params string[] i18nColumnHeaders) 
        {
            // Columns are fixed by the first call. Later calls, even with another rule GUID, leave
            // the headers unchanged.
            if (_columnHeaders.Count > 0) return;

            int i = 1;
            foreach (string s in i18nColumnHeaders)
            {
                // Generate tag: i18n_rule_{0}_report_column__{1} using the rule GUID and column number to 
                // identify column. The i18nColumnHeaders parameter should just contain the default header names
                var tag = string.Format("i18n_rule_{0}_report_column__{1}", ruleGuid, i.ToString());
                // An empty default header becomes a single space, so the column cell still has
                // text.
                _columnHeaders.Add(tag, I18N.L10NEx(tag,(string.IsNullOrEmpty(s) || s.Equals(string.Empty)) ? " " : s));
                i++;
            }
        }

        /// <summary>
        /// writes the required fragment to the XML document
        /// to have a correct converted HTML report, we need
        /// * declaration
        /// * xml style sheet command
        /// * start and end tag for the automator report
        /// fills some of the fixed automator information and
        /// some of the L10N elements
        /// </summary>
        internal void WriteRptHeadingData(string strApp, string strSeq, string strProfile)
        {
            //
            // DOCUMENT HEADER
            //
            Report.AppendChild(Report.CreateXmlDeclaration("1.0", Encoding.UTF8.HeaderName, "yes"));
            XmlDeclaration xmldecl;
            xmldecl = Report.CreateXmlDeclaration("1.0", Encoding.UTF8.HeaderName, "yes");

            XmlProcessingInstruction prInstruct = Report.CreateProcessingInstruction("xml-stylesheet", "type=\"text/xsl\" href=\"" + _strStylesheet + "\"");
            Report.AppendChild(prInstruct);

            XmlElement eRport = Report.CreateElement("auxrpt");
            XmlAttribute attNA = Report.CreateAttribute("type");
            attNA.Value = ReportName;
            eRport.SetAttributeNode(attNA);

            XmlAttribute attNA2 = Report.CreateAttribute("title");
            attNA2.Value = I18N.L10N(ReportTitle);
            eRport.SetAttributeNode(attNA2);

            Report.AppendChild(eRport);
            Report.DocumentElement.AppendChild(Report.CreateElement("context"));

            var defaultDateTimeFormat = this.ReportBuilder.Extension.GetDefaultDateTimeFormat();
            AddContext("__I18N_RPT_DATETIME_UTC", DateTime.Now.ToUniversalTime().ToString(defaultDateTimeFormat)); //we just want to store the UTC datetime as ISO string
            // The UTC time is kept separately, and this entry shows the same moment in the user's
            // time zone.
            AddContext("__I18N_RPT_DATETIME", TimeZoneInfo.ConvertTimeFromUtc(DateTime.UtcNow, ReportBuilder.UserTimeZone).ToString(defaultDateTimeFormat));

            //url display for jump back in Managementapp:
            var pool_url = "";
            var cutoffFromFindings = this.ReportBuilder.Extension.GetVariable<string>("r_cut_off_text_from_findings", "");
            var cutOffPoolUrl = this.ReportBuilder.Extension.GetVariable<bool>("r_cut_off_pool_url_from_links", true);
            //pool_url: add var for app pool url to split report, to enable mobile reports for jump back links
            if (cutOffPoolUrl)
            {
                //use pool_url cut-off type
                if(cutOffPoolUrl && !string.IsNullOrEmpty(this._poolURL)) 
                {
                    pool_url = this._poolURL;
                    // The trailing slash lets the prefix be joined directly to the relative part
                    // of a link.
                    if (!this._poolURL.EndsWith("/")) pool_url = pool_url + "/";
                } else
                {
                    //use finding
                    pool_url = cutoffFromFindings;
                }
            }
            
            // Values that are blank or shorter than two characters are shown as a placeholder
            // rather than as an unusable prefix.
            if (string.IsNullOrEmpty(pool_url.Trim()) || pool_url.Length < 2) pool_url = "---NOT CONFIGURED---";
            AddContext("__I18N_RPT_LINK_URL_CUT_OFF", pool_url);
            //pool_url: END
            if (ReportBuilder.Extension.GetVariable<bool>("r_omit_app_info_in_subreports", false))
            {
                //skip adding app info for profile mobile report
            } else
            {
                AddContext("__I18N_RPT_APPLICATION", strApp);
                AddContext("__I18N_RPT_APP_PATH", Globals.IO.RemoveLongPathPrefix(this.ReportBuilder.Extension.GetVariable<string>("r_app_path")));

                if (!String.IsNullOrEmpty(strSeq))
                {
                    AddContext("__I18N_RPT_SEQUENCE", strSeq);
                }
                else
                {
                    AddContext("__I18N_RPT_SEQUENCE", "n/a");
                }
            }
            
            AddContext("__I18N_RPT_PROFILE", strProfile);
            AddContext("__I18N_RPT_PROFILE_PATH", ReportBuilder.ProfileData.FullName);


            string profileStatus = I18N.L10N("__I18N_PROFILE_NOT_PROTECTED");
            if (ReportBuilder.ProfileData.IsProtected_Custom)
            {
                profileStatus = I18N.L10N("__I18N_PROFILE_PROTECTED_CUSTOMER");
            }
            else if (ReportBuilder.ProfileData.IsProtected_ZALVAVIA)
            {
                profileStatus = I18N.L10N("__I18N_PROFILE_PROTECTED");
            }

            // The version is appended after the protection status, as in "... - v" followed by the
            // version.
            if (!string.IsNullOrEmpty(ReportBuilder.ProfileData.ProfileVersion)) profileStatus = profileStatus + " - v" + ReportBuilder.ProfileData.ProfileVersion;
  
            AddContext("__I18N_RPT_PROFILESTATUS", profileStatus);
            AddContext("__I18N_RPT_COPYRIGHT", I18N.L10N("__i18n_copyright") + " (" + ReportBuilder.Extension.GetVariable<string>("r_systemversion") + ")");
            AddContext("__I18N_RPT_BRANDINGTEXT", _brandingText);
            AddContext("__I18N_RPT_LICENSETEXT", ReportBuilder.LicenseData.LicenseInfoText);
            AddContext("__I18N_RPT_RESULTS", "");
            if (ReportBuilder.Extension.GetVariable<bool>("p_report_show_user", true))
            {
                AddContext("__I18N_RPT_USERNAME", Environment.UserName);
            } 
            else
            {
                AddContext("__I18N_RPT_USERNAME", " ");
            }
            AddContext("__I18N_RPT_ADDITIONAL_INFORMATION", "");
            AddContext("__I18N_RPT_DETAILS", "");
            AddContext("__I18N_RPT_LOGO_BASE64", ReportBuilder.Base64Logo);
            this._strProfile = strProfile;
            this._strSequence = strSeq;
            this._strApplication = strApp;
        }

        /// <summary>
        /// We feel like duplicate findings are more likely to occur if we are using the new columned
        /// reports. So instead of spitting out another line of columns with 1 "finding" see if the 
        /// finding already exists at the rule level. If so, do not simply add it again
        /// </summary>
        private bool IsExistingFinding(string strSubject, string[] data)
        {
            // Columned reports are never checked for duplicates, because each call becomes one
            // row.
            if (_columnHeaders.Count > 0) return false;

            XmlNode subjectNode = null;
            foreach (XmlNode node in Report.SelectNodes("//subject/details"))
            {
                if (node.InnerText.Equals(I18N.L10N(strSubject)))
                    subjectNode = node.ParentNode;
            }

            if (subjectNode == null) return false;

            var pool_url = this.ReportBuilder.Extension.GetVariable<string>("p_app_pool_url", "");
            var pool_path = this.ReportBuilder.Extension.GetVariable<string>("p_app_pool_path", "");
            foreach(var d in data)
            {
                bool found = false;
                foreach(XmlNode node in subjectNode.SelectNodes("finding"))
                {
                    // Stored findings hold the MakeURL form of the value, so the comparison has to
                    // use the same conversion.
                    if (node.InnerText.Equals(MakeURL(d)))
                    {
                        found = true;
                        break;
                    }
                }

                if (!found)
                    return false;
            }

            // Only true when every value is already present. A single new value adds the whole set
            // again.
            return true;
        }

        /// <summary>
        /// checks if a rule finding can be appenden itself to a fragment 
        /// </summary>
        internal int AddFinding(string strSubject, params string[] data)
        {
            // Returns -1 when every value is already listed under the subject, and 0 once the
            // finding has been added.
            if (IsExistingFinding(strSubject, data)) return -1;

            int totalFindings = data.Length;
            if (_columnHeaders.Count > 0)
            {
                totalFindings = 1;
            }

            // The split check counts the findings already in this document plus the incoming ones,
            // and a columned finding counts as one. With threshold 3000, 2999 findings present and
            // two plain findings arriving, 3001 > 3000, so the current part is written and a fresh
            // document is started.
            if (Report.SelectNodes("//finding").Count + totalFindings > _iSplitThreshold)
            {
                CloseReport();
                _iSplitCount++;
                Report = new XmlDocument();
                // The new XmlDocument is empty, so the declaration, stylesheet instruction, root
                // and context must be written again before any subject can be appended.
                WriteRptHeadingData(this._strApplication, this._strSequence, this._strProfile);
            }

            XmlElement eSubnode;
            XmlNode foundEntry = null;

            foreach (XmlNode node in Report.SelectNodes("//subject/details"))
            {
                if (node.InnerText.Equals(I18N.L10N(strSubject)))
                    foundEntry = node.ParentNode;
            }

            if (foundEntry == null)
            {
                eSubnode = Report.CreateElement("subject");
                XmlElement eDetails = Report.CreateElement("details");
                eSubnode = (XmlElement)Report.DocumentElement.AppendChild(eSubnode);
                eDetails = (XmlElement)eSubnode.AppendChild(eDetails);
                eDetails.InnerText = I18N.L10N(strSubject);
                foundEntry = eSubnode;

                // The header row is written once, when the subject is created, so it stays the
                // first child of the subject.
                if (_columnHeaders.Count > 0)
                {
                    XmlElement eHeader = Report.CreateElement("header");
                    foreach (var header in _columnHeaders)
                    {
                        eHeader.AppendChild(XmlHelper.Child(Report,"column", header.Value)).Attributes.Append(XmlHelper.Attr(Report, "i18n", header.Key));
                    }

                    foundEntry.AppendChild(eHeader);
                }
            }
            
            if (_columnHeaders.Count > 0)
            {
                /**
                 * When using this new feature, we take all arguments under data[] and flatten 
                 * them into one new single node. Use the new column header parameter to 
                 * setup names on each node while appending.
                 * 
                 * We more or less assume that the amount of new column names matches the amount of 
                 * data elements. Though newer rules may have the ability to use the same rule
                 * rule guid to describe different findings between two rule blocks......
                 * (added more checks in the code below to deal with this)
                 */

                XmlNode findingsNode = foundEntry.AppendChild(Report.CreateElement("finding"));
                int counter = 0;
                // Values beyond the number of headers still get a column, tagged "-" instead of a
                // header key.
                for (int i = 0; i < data.Length; i++)
                {
                    XmlNode fNode = findingsNode.AppendChild(XmlHelper.Child(Report,"column", XmlHelper.MakeStringXmlCompliant(MakeURL(data[i]))));
                    if (_columnHeaders.Keys.Count > i)
                        fNode.Attributes.Append(XmlHelper.Attr(Report,"i18n", _columnHeaders.Keys.ElementAt(i)));
                    else
                        fNode.Attributes.Append(XmlHelper.Attr(Report,"i18n", "-"));

                    counter++;
                }

                // Rows with fewer values than headers are padded with empty columns. With 3
                // headers and 1 value, two fillers are added for the 2nd and 3rd header keys.
                while (counter++ < _columnHeaders.Count)
                {
                    var emptyFillerNode = findingsNode.AppendChild(XmlHelper.Child(Report,"column", ""));
                    // counter has already been incremented by the loop test, so counter-1 is the
                    // header index of this filler.
                    emptyFillerNode.Attributes.Append(XmlHelper.Attr(Report,"i18n", _columnHeaders.Keys.ElementAt(counter-1)));
                }
            }
            else {
                foreach (string s in data)
                {
                    //add findings as nodes
                    XmlElement eFinding = Report.CreateElement("finding");
                    eFinding.InnerText = XmlHelper.MakeStringXmlCompliant(MakeURL(s));
                    eFinding = (XmlElement)foundEntry.AppendChild(eFinding);
                }
            }
            
            return 0;
        }

        /// <summary>
        /// before writing a subreport, the automator has to append
        /// all closing elements of the XML fragment 
        /// </summary>
        internal void CloseReport()
        {
            //skip file creation for mobile report profile
            if (this._skipFileCreation) return;

            //to avoid writing a completely empty report, check if it
            //has minimum one finding
            int iTest = Report.SelectNodes("//finding").Count;
            // A part with no finding is not written or converted. It is dropped when the document
            // is replaced.
            if (iTest == 0)
                return;

            //calculate the new filename
            //to allow more then 9 split reports with our naming scheme, we have
            //to append multi-digit numbers using the designated placeholder
            //check if the calculated name already exists and if so, append a new increased
            //number to the filename
            int iPos = _strReportFileName.LastIndexOf(".xml");
            // The split number goes before the extension. With "report.xml" and split count 2 this
            // gives "report-2.xml", so part numbers can run past 9.
            string strFilename = _strReportFileName.Substring(0, iPos) + string.Format("-{0}", _iSplitCount) + ".xml";
            // Existing parts are never overwritten. Each name already on disk advances
            // _iSplitCount, and later splits continue from the raised number.
            while (File.Exists(strFilename))
            {
                _iSplitCount++;
                strFilename = _strReportFileName.Substring(0, iPos) + string.Format("-{0}", _iSplitCount) + ".xml";
            }

            //write the report to disk
            Report.Save(strFilename);

            //convert the fragment to HTML using the stylesheet from the application
            //and convert it to in-line html using the exact specified path for the stylesheet
            try
            {
                // A failed HTML transform is only logged. The saved XML remains and the caller
                // continues.
                ReportBuilder.CreateHtmlReport(strFilename, Path.Combine(Path.Combine(ReportBuilder.ConfigDir, "Styles"), this._strStylesheet));
            }
            catch (Exception ex)
            {
                Logger.Error(_ => _("Error transforming sub report {0}", this._strReportFileName), ex);
            }
        }

        // start helper section
        /// <summary>
        /// appends an additional L10N child element to the document beneath the context parent node
        /// to allow translations in XSLT
        /// </summary>
        /// <param name="strElementNameI18N"> name  of the element - always with fixed prefix (I18N_RPT_) and Context name </param>
        /// <param name="strValue"> value or text - might be null e.g. for localizing strings or literal content</param>
        internal void AddContext(string strElementNameI18N, string strValue)
        {
            var name = I18N.L10NEx(strElementNameI18N, "");
            // A "_profile_specific" translation, if present, overrides the general name. Otherwise
            // the general translation or empty text is used.
            name = I18N.L10NEx(strElementNameI18N + "_profile_specific", name);
            // The context element must already exist, so this is only valid after the root and
            // context have been created.
            var c = Report.DocumentElement["context"].AppendChild(XmlHelper.Child(Report, "item", strValue));
            c.Attributes.Append(XmlHelper.Attr(Report, "i18n", strElementNameI18N));
            c.Attributes.Append(XmlHelper.Attr(Report, "name", name));
        }

        internal string MakeURL(string s)
        {
            if (!this._useAppPoolURL) return s;
            // Only values starting with the pool path, compared without regard to case, are
            // rewritten. Any other value is returned unchanged.
            if (!s.ToLower().StartsWith(this._poolPath.ToLower())) return s;

            // The three branches keep exactly one slash between URL and remainder. With path
            // "C:\pool\" and URL "web/root", "C:\Pool\A\b.pdf" becomes "web/root/a/b.pdf".
            if (this._poolPath.EndsWith("\\") && !this._poolURL.EndsWith("/"))
                return s.ToLower().Replace(_poolPath.ToLower(), _poolURL + "/").Replace("\\","/");
            if (!this._poolPath.EndsWith("\\") && this._poolURL.EndsWith("/"))
                return s.ToLower().Replace(_poolPath.ToLower() + "\\", _poolURL).Replace("\\", "/");
            
            // The whole value except the pool URL is lowercased, and every backslash becomes a
            // forward slash.
            return s.ToLower().Replace(_poolPath.ToLower(), _poolURL).Replace("\\", "/");

        }
    }
}
