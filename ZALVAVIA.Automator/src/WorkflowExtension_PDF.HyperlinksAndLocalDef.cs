/*
 * Classifies the actions behind PDF links into LinkInfo records and then reports, cross-checks and
 * serializes those records. ProcessHyperlinkAction reads one action, flags it as internal,
 * external, media, script, inactive or broken, and resolves any target file against the folder of
 * the scanned PDF. It appends the record to a caller-owned list and then follows /Next chains
 * recursively under the same id. ReportBrokenLink and ReportBrokenBookmark turn broken or corrupt
 * records into findings. IsLinked searches the stored link and bookmark lists of a
 * table-of-contents file for a given file, and AddLinkToVar writes one record as XML. PDICache and
 * LocalDef hold a file/document pair and the marker texts and i18n keys used here.
 */
namespace ZALVAVIA.Automator
{
    using System;
    using ZALVAVIA.Automator.Globals;
    using System.Collections.Generic;
    using System.ComponentModel.Composition;
    using Zalvavia.YAPP;
    using System.IO;
    using System.Xml;
    using Common.Logging;
    using IFilterTextReader;
    using ImportModeEnum = Zalvavia.YAPP.PDIDocument.ImportModeEnum;
    using WatermarkPositionEnum = Zalvavia.YAPP.PDIDocument.WatermarkPositionEnum;

    public partial class WorkflowExtension_PDF
    {
        /// <summary>
        /// Logger shared by every instance; the Lazy wrapper defers creating it until Value is
        /// first read.
        /// </summary>
        private static readonly Lazy<ILog> LoggerLazy = new Lazy<ILog>(LogManager.GetLogger<WorkflowExtension_PDF>);

        /// <summary>
        /// Static, so every instance of the class shares one map from string keys to timestamps.
        /// </summary>
        private static Dictionary<string, DateTime> _duration = new Dictionary<string, DateTime>();

        /// <summary>
        /// Each member below is a separate bit, so several conditions can be ORed into one value;
        /// for example no_print | encrypted is 1 + 128 = 129.
        /// </summary>
        [Flags]
        private enum CheckMode
        {
            notset = 0,
            no_print = 1,
            no_modify_content = 2,
            no_copy_content = 4,
            no_commenting = 8,
            no_accessibility = 16,
            no_field_fill_and_sign = 32,
            no_assembly = 64,
            encrypted = 128,
            owner_password = 256,
            /// <summary>
            /// 1 &lt;&lt; 12 is 4096, which leaves the bits for 512, 1024 and 2048 unassigned.
            /// </summary>
            cannot_open = (1 << 12),
        }

        /// <summary>
        /// objActionEx is queried for decoded keys such as /Actionkind and /Destfile, while
        /// objActionRaw is only turned into text for substring checks. The result is appended to
        /// listHyperlinks rather than returned, and a /Next chain adds one more record per
        /// follow-up action.
        /// </summary>
        private void ProcessHyperlinkAction(string file, PDIDocument inputPDF, PDObject objActionEx, PDObject objActionRaw, int iPage, LinkType typesToLookFor, bool deepTreeScan, ref List<LinkInfo> listHyperlinks, int id, bool processMultiActions, string caseSensitive)
        {
            // Every lookup is made up front; later code tests each object with IsNull, IsString
            // and similar calls before reading it.
            PDObject objDestFile = inputPDF.Navigator.GetObject(@"/Destfile", objActionEx);
            PDObject objAction = inputPDF.Navigator.GetObject(@"/Actionkind", objActionEx);
            PDObject objURI = inputPDF.Navigator.GetObject(@"/URI", objActionEx);
            PDObject objDestination = inputPDF.Navigator.GetObject(@"/Destination", objActionEx);
            PDObject objDestName = inputPDF.Navigator.GetObject(@"/Destname", objActionEx);
            PDObject objDestPage = inputPDF.Navigator.GetObject(@"/Destpage", objActionEx);
            PDObject objDestFileRaw = inputPDF.Navigator.GetObject(@"/DestfileRaw", objActionEx);

            // Holds the resolved target path. It stays empty unless a /Destfile string is resolved
            // below, and it ends up in FullTargetPath.
            string dest = "";
            // Starts true and is cleared by the zoom, GoToR and Launch checks below; while it
            // stays true the record gets the noinheritzoom flag.
            bool internalLink = true;

            // In a PDF /XYZ destination [page /XYZ left top zoom], slot 4 is the zoom, and null or
            // 0 means the viewer keeps its current zoom, so such a destination clears the flag.
            if (objDestination.IsArray(5))
            {
                PDObject pDObject = objDestination.GetArray().Get(4);
                if (pDObject.IsNull() || (pDObject.IsNum() && pDObject.GetNum() <= 0.0f))
                    internalLink = false;
            }

            // A GoToR action that carries a named destination also clears the flag.
            if ((objDestName.IsName() || objDestName.IsString()) && objAction.GetName().Equals("GoToR"))
                internalLink = false;

            if (!objAction.IsNull() && objAction.GetName().Equals("Launch"))
                internalLink = false;

            // Pages come in zero-based and are stored one-based, so iPage 0 is recorded as page 1.
            LinkInfo li = new LinkInfo(iPage + 1, "", LinkType.notset, 0, "", "", false, "", "", "", "");

            // Most non-navigation branches below strip this flag again. It survives only for GoTo,
            // GoToR, Launch and for actions whose extended object IsNone, unless the path handling
            // fails.
            if (internalLink)
                li.LinkType |= LinkType.noinheritzoom;

            // A missing or unreadable /DestfileRaw is ignored. DestRaw is filled from TargetFile
            // or Target further down.
            try
            {
                li.DestRaw = objDestFileRaw.GetUnicodeString();
            }
            catch
            { }

            if (!objAction.IsNull())
            {
                try
                {
                    // The raw text is searched rather than parsed. Spaces are removed before the
                    // "/Next[]" test, so an empty follow-up array, written with or without spaces,
                    // does not count as multiaction.
                    string tryRaw = objActionRaw.ToString();
                    if (tryRaw.Contains("/Next"))
                    {
                        string noWhiteSpaces = tryRaw.Replace(" ", "");
                        if (!noWhiteSpaces.Contains("/Next[]"))
                            li.LinkType |= LinkType.multiaction;
                    }

                    // Only the exact text "/NewWindow true" with a single space sets newwindow.
                    if (tryRaw.Contains("/NewWindow true"))
                    {
                        li.LinkType |= LinkType.newwindow;
                    }
                }
                catch { }

                try
                {
                    // This name can be replaced later by the raw action text in the media,
                    // JavaScript and default branches.
                    li.Action = objAction.GetName();
                }
                catch
                { }

                // An action whose extended object IsNone is marked inactive and skips target
                // resolution, but it still passes through the GoTo, DestRaw and /Next handling
                // below.
                if (objActionEx.IsNone())
                {
                    li.LinkType |= LinkType.inactive;
                }
                else
                {
                    // A string /Destfile becomes both Target and TargetFile, and a null result is
                    // normalized to "" so later path calls get a string.
                    if (objDestFile.IsString())
                    {
                        li.Target = objDestFile.GetUnicodeString();
                        if (li.Target == null) li.Target = "";
                        li.TargetFile = li.Target;
                        try
                        {
                            // A rooted target is used as it is. A relative one is resolved against
                            // the folder of the scanned PDF, so target sub\b.pdf in C:\docs\a.pdf
                            // is combined with C:\docs.
                            if (Path.IsPathRooted(li.Target))
                            {
                                li.LinkType |= LinkType.rooted;
                                dest = li.Target;
                            }
                            else
                            {
                                // FileInfo and DirectoryName describe the path only and do not
                                // need the file to exist.
                                var fi = new FileInfo(file).DirectoryName;
                                dest = Extension.BuildFullPath(fi, li.Target, false);
                            }
                        }
                        catch
                        {
                            // If the path calls throw, for example on characters a path cannot
                            // hold, the record is stored as unknown without rooted or
                            // noinheritzoom. The method then returns before ID, FullTargetPath and
                            // DestName are set and before any /Next actions are followed.
                            if ((li.LinkType & LinkType.rooted) == LinkType.rooted) li.LinkType -= LinkType.rooted;
                            li.LinkType |= LinkType.unknown;
                            if ((li.LinkType & LinkType.noinheritzoom) == LinkType.noinheritzoom) li.LinkType -= LinkType.noinheritzoom;
                            listHyperlinks.Add(li);
                            return;
                        }
                    }

                    // https://www.pdflib.com/knowledge-base/pdf-standard/internal-and-external-links/
                    //Actions which may point to external files in case of a remote document:

                    //GoToR
                    //Launch
                    //SubmitForm
                    //ImportData
                    //https://www.adobe.com/content/dam/acom/en/devnet/acrobat/pdfs/pdf_reference_1-7.pdf

                    var actionType = objAction.GetName();
                    // Each case adds flags to whatever the earlier steps already set. Only GoTo,
                    // GoToR and Launch keep the noinheritzoom flag.
                    switch (actionType)
                    {
                        // Same-document jump. If /Destpage cannot be read as an int, DestPage
                        // keeps its constructed value.
                        case "GoTo":
                            li.LinkType |= LinkType.idoc;
                            try { li.DestPage = objDestPage.GetInt(); } catch { }
                            break;

                        // Both actions can point to another file, so dest is checked on disk and
                        // then placed in exactly one location class.
                        case "GoToR":
                        case "Launch":
                            try { li.DestPage = objDestPage.GetInt(); } catch { }
                            bool exists = Extension.FileExists(dest);
                            // A missing target counts as broken only if it does not look like a
                            // web or e-mail address.
                            if (!exists)
                            {
                                if (!IsWebLinkOrEMail(dest)) li.LinkType |= LinkType.broken;
                            }
                            else
                            {
                                // When a reference path is given, a file found on disk is still
                                // marked broken if the case-sensitive comparison against it fails.
                                if (!string.IsNullOrEmpty(caseSensitive))
                                {
                                    if (!Globals.IO.ComparePathCaseSensitive(dest, caseSensitive))
                                    {
                                        li.LinkType |= LinkType.broken;
                                    }
                                }
                                // An existing target can be both broken and corrupt, because the
                                // flags are ORed.
                                if (IsCorruptedPDF(dest, true)) li.LinkType |= LinkType.corrupt;
                            }

                            // The location checks run from narrowest to widest and stop at the
                            // first match: sequence folder (iseq), application folder (iapp),
                            // parent of the application folder (xapp), web or e-mail (extwww),
                            // then extother.
                            if (Extension.IsFileInContextFolder(dest, Extension.GetVariable<string>("r_sequence_path_backslash", "???")))
                            {
                                li.LinkType |= LinkType.iseq;
                            }
                            else
                            {
                                if (Extension.IsFileInContextFolder(dest, Extension.GetVariable<string>("r_app_path", "???")))
                                {
                                    li.LinkType |= LinkType.iapp;
                                }
                                else
                                {
                                    string p = Extension.GetVariable<string>("r_app_path", "???");
                                    try
                                    {
                                        // The trailing backslash is cut first because
                                        // Directory.GetParent on "C:\apps\x\" returns C:\apps\x
                                        // itself; after trimming it returns C:\apps.
                                        if (p.EndsWith("\\")) p = p.Substring(0, p.Length - 1);
                                        // If GetParent fails, for example at a drive root where it
                                        // gives null, p keeps the trimmed application path.
                                        p = Directory.GetParent(p).ToString();
                                    }
                                    catch
                                    { }
                                    if (Extension.IsFileInContextFolder(dest, p))
                                    {
                                        li.LinkType |= LinkType.xapp;
                                    }
                                    else
                                    {
                                        if (IsWebLinkOrEMail(dest))
                                        {
                                            li.LinkType |= LinkType.extwww;
                                        }
                                        else
                                        {
                                            if (dest != null)
                                            {
                                                li.LinkType |= LinkType.extother;
                                            }
                                        }
                                    }
                                }
                            }
                            break;

                        // URI and Movie targets come from /URI and always count as extwww, even
                        // when the text is a rooted local path, which only adds the rooted flag.
                        case "URI":
                        case "Movie":
                            li.Target = objURI.GetUnicodeString();
                            try
                            {
                                if (li.Target != null)
                                {
                                    try
                                    {
                                        // IsPathRooted can throw on characters that are not valid
                                        // in a path, so the failure is swallowed here and extwww
                                        // is still set.
                                        if (Path.IsPathRooted(li.Target))
                                            li.LinkType |= LinkType.rooted;
                                    }
                                    catch
                                    { }
                                }
                                li.LinkType |= LinkType.extwww;
                                if ((li.LinkType & LinkType.noinheritzoom) == LinkType.noinheritzoom)
                                    li.LinkType -= LinkType.noinheritzoom;
                            }
                            catch
                            {
                                li.LinkType |= LinkType.unknown;
                                if ((li.LinkType & LinkType.noinheritzoom) == LinkType.noinheritzoom)
                                    li.LinkType -= LinkType.noinheritzoom;
                            }
                            break;

                        // No target is resolved for these actions; the raw action text goes into
                        // both Action and JSCode so it shows up in reports and XML.
                        case "GoTo3DView":
                        case "Sound":
                            li.Action = objActionRaw.ToString();
                            li.JSCode = objActionRaw.ToString();
                            li.LinkType |= LinkType.media;
                            if ((li.LinkType & LinkType.noinheritzoom) == LinkType.noinheritzoom)
                                li.LinkType -= LinkType.noinheritzoom;
                            break;

                        // The script source is kept as the raw action text, and the link type
                        // stays unknown because its target cannot be known without running it.
                        case "JavaScript":
                            string js = objActionRaw.ToString();
                            li.Action = "JavaScript";
                            li.JSCode = js;
                            li.LinkType |= LinkType.unknown;
                            if ((li.LinkType & LinkType.noinheritzoom) == LinkType.noinheritzoom)
                                li.LinkType -= LinkType.noinheritzoom;
                            break;

                        // Any other action name is kept as raw text and marked unknown. The null
                        // checks protect ToString from a missing raw object.
                        default:
                            if (objActionRaw != null && objActionRaw.IsNull() == false)
                                li.Action = objActionRaw.ToString();
                            li.LinkType |= LinkType.unknown;
                            if ((li.LinkType & LinkType.noinheritzoom) == LinkType.noinheritzoom)
                                li.LinkType -= LinkType.noinheritzoom;
                            break;
                    }
                }
            }
            else
            {
                // With no action kind available, the raw text is matched by substring in a fixed
                // order. Text that contains both "JavaScript" and "Sound" is classed as
                // JavaScript, and only that branch sets JSCode.
                bool ok = false;
                try
                {
                    string js = objActionRaw.ToString();
                    if (js.Contains("JavaScript"))
                    {
                        li.Action = "JavaScript";
                        ok = true;
                        li.JSCode = js;
                        li.LinkType |= LinkType.unknown;
                        if ((li.LinkType & LinkType.noinheritzoom) == LinkType.noinheritzoom)
                            li.LinkType -= LinkType.noinheritzoom;
                    }
                    else if (js.Contains("Sound"))
                    {
                        ok = true;
                        li.Action = js;
                        li.LinkType |= LinkType.media;
                        if ((li.LinkType & LinkType.noinheritzoom) == LinkType.noinheritzoom)
                            li.LinkType -= LinkType.noinheritzoom;
                    }
                    else if (js.Contains("GoTo3DView"))
                    {
                        ok = true;
                        li.Action = js;
                        li.LinkType |= LinkType.media;
                        if ((li.LinkType & LinkType.noinheritzoom) == LinkType.noinheritzoom)
                            li.LinkType -= LinkType.noinheritzoom;
                    }
                    else if (!string.IsNullOrEmpty(js) && !js.Equals("null"))
                    {
                        ok = true;
                        li.Action = js;
                        li.LinkType |= LinkType.unknown;
                        if ((li.LinkType & LinkType.noinheritzoom) == LinkType.noinheritzoom)
                            li.LinkType -= LinkType.noinheritzoom;
                    }
                }
                catch
                {

                }
                // Reached when no substring matched or the raw text could not be read; such a link
                // is marked inactive.
                if (ok == false)
                {
                    li.LinkType |= LinkType.inactive;
                    if ((li.LinkType & LinkType.noinheritzoom) == LinkType.noinheritzoom)
                        li.LinkType -= LinkType.noinheritzoom;
                }
            }

            // For GoTo the target page is read again; an int page turns Target into the internal
            // marker, and anything else gives the broken marker plus the broken flag.
            if (!objAction.IsNull())
            {
                if (objAction.GetName().Equals(@"GoTo"))
                {
                    objDestFile = inputPDF.Navigator.GetObject(@"/Destpage", objActionEx);
                    if (objDestFile.IsInt())
                    {
                        li.Target = LocalDef.TXT_INTERNAL_HYPERLINK;
                    }
                    else
                    {
                        li.Target = LocalDef.TXT_BROKEN_HYPERLINK_INTERNAL_ERROR;
                        li.LinkType |= LinkType.broken;
                    }
                }
            }

            try
            {
                // DestRaw falls back first to TargetFile and then to Target, so a record normally
                // carries the most specific raw destination available.
                if (string.IsNullOrEmpty(li.DestRaw)) li.DestRaw = li.TargetFile;
            }
            catch
            { }
            try
            {
                if (string.IsNullOrEmpty(li.DestRaw)) li.DestRaw = li.Target;
            }
            catch
            { }

            // A record counts as internal when its action object or action name is null, or when
            // the name is GoTo; GoToR and Launch never do.
            if (objAction == null || objAction.GetName() == null || objAction.GetName().Equals("GoTo"))
                li.IsInternalLink = true;

            // Only name or string destinations are copied, through ToString.
            if (objDestName != null && (objDestName.IsName() || objDestName.IsString()))
                li.DestName = objDestName.ToString();
            li.FullTargetPath = dest;
            li.ID = id;
            // The record is appended before its follow-ups, so a chain appears in the list as the
            // first action followed by its /Next actions, all sharing one id.
            listHyperlinks.Add(li);

            PDObject objOtherActionsEx = inputPDF.Navigator.GetObject(@"/Next", objActionEx);
            // Follow-up actions are processed only when the caller asks for them; nested calls
            // pass true, so deeper /Next levels are followed as well.
            if (!objOtherActionsEx.IsNull() & processMultiActions)
            {
                // The raw side moves to its own /Next as well. Every element receives that same
                // raw /Next object rather than its matching element, so raw-text checks in the
                // nested calls see the whole /Next value.
                objActionRaw = inputPDF.Navigator.GetObject(@"/Next", objActionRaw);
                for (int n = 0; n < objOtherActionsEx.GetArray().Length; n++)
                {
                    ProcessHyperlinkAction(file, inputPDF, objOtherActionsEx.GetArray()[n], objActionRaw, iPage, typesToLookFor, deepTreeScan, ref listHyperlinks, id, true, caseSensitive);
                }
            }
        }

        /// <summary>
        /// Emits a finding only for records flagged broken or corrupt, passing the bookmark name
        /// and target file into the message key; other records are ignored.
        /// </summary>
        private void ReportBrokenBookmark(IWorkflowActivity activity, int implementationIndex, LinkInfo li, string sourceFile)
        {
            if ((li.LinkType & LinkType.broken) == LinkType.broken || (li.LinkType & LinkType.corrupt) == LinkType.corrupt)
            {
                Extension.FindingPDF(activity, implementationIndex, sourceFile, sourceFile, false,
                    new string[] { I18N.AddWrapper(LocalDef.I18N_TXT_RPT_PDF_BOOKMARK_IS_NOT_WORKING, li.Name, li.TargetFile) });
            }
        }
        /// <summary>
        /// Same check as for bookmarks, but the message carries the one-based page padded to six
        /// digits, so page 7 appears as "000007", together with the target file.
        /// </summary>
        private void ReportBrokenLink(IWorkflowActivity activity, int implementationIndex, LinkInfo li, string sourceFile)
        {
            if ((li.LinkType & LinkType.broken) == LinkType.broken || (li.LinkType & LinkType.corrupt) == LinkType.corrupt)
            {
                Extension.FindingPDF(activity, implementationIndex, sourceFile, sourceFile, false,
                    new string[] { I18N.AddWrapper(LocalDef.I18N_TXT_RPT_PDF_HYPERLINK_IS_NOT_WORKING, li.Page.ToString("000000"), li.TargetFile) });
            }
        }


        /// <summary>
        /// Returns true when any stored link or bookmark of tocFile, resolved against tocFile's
        /// folder, matches the end of file, ignoring case. The two own lists are searched first,
        /// then the two held by _pdfiumExtension. If tocFile has no entry in any of them, the
        /// result is false.
        /// </summary>
        private bool IsLinked(string tocFile, string file)
        {
            var fi = new FileInfo(tocFile).DirectoryName;
            if (_listHyperlinks.ContainsKey(tocFile))
            {
                foreach (var li in _listHyperlinks[tocFile])
                {
                    // Because the test is EndsWith on lower-cased text, target ch1.pdf in
                    // C:\toc\main.pdf matches both C:\toc\ch1.pdf and C:\TOC\CH1.PDF.
                    if (file.ToLower().EndsWith(Extension.BuildFullPath(fi, li.TargetFile, false).ToLower())) return true;
                }
            }
            if (_listBookmarks.ContainsKey(tocFile))
            {
                foreach (var li in _listBookmarks[tocFile])
                {
                    if (file.ToLower().EndsWith(Extension.BuildFullPath(fi, li.TargetFile, false).ToLower())) return true;
                }
            }
            if (_pdfiumExtension._listHyperlinks.ContainsKey(tocFile))
            {
                foreach (var li in _pdfiumExtension._listHyperlinks[tocFile])
                {
                    if (file.ToLower().EndsWith(Extension.BuildFullPath(fi, li.TargetFile, false).ToLower())) return true;
                }
            }
            if (_pdfiumExtension._listBookmarks.ContainsKey(tocFile))
            {
                foreach (var li in _pdfiumExtension._listBookmarks[tocFile])
                {
                    if (file.ToLower().EndsWith(Extension.BuildFullPath(fi, li.TargetFile, false).ToLower())) return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Needs x to already have a root element. Each call appends one child element named
        /// bookmark or link, and null strings become empty text so every child is always written.
        /// </summary>
        private void AddLinkToVar(XmlDocument x, LinkInfo li, bool isBookmark = false)
        {
            // The fields are written in a fixed order, so the sequence of child elements is the
            // same for every record.
            XmlNode n = x.DocumentElement.AppendChild(XmlHelper.Child(x, isBookmark ? "bookmark" : "link", ""));
            n.AppendChild(XmlHelper.Child(x, "action", string.IsNullOrEmpty(li.Action) ? "" : li.Action));
            n.AppendChild(XmlHelper.Child(x, "destname", string.IsNullOrEmpty(li.DestName) ? "" : li.DestName));
            // Numeric, boolean and flag values are written through ToString rather than with the
            // empty-string fallback used for text fields.
            n.AppendChild(XmlHelper.Child(x, "destpage", li.DestPage.ToString()));
            n.AppendChild(XmlHelper.Child(x, "destraw", string.IsNullOrEmpty(li.DestRaw) ? "" : li.DestRaw));
            n.AppendChild(XmlHelper.Child(x, "fulldestpath", string.IsNullOrEmpty(li.FullTargetPath) ? "" : li.FullTargetPath));
            n.AppendChild(XmlHelper.Child(x, "isinternal", li.IsInternalLink.ToString()));
            n.AppendChild(XmlHelper.Child(x, "jscode", string.IsNullOrEmpty(li.JSCode) ? "" : li.JSCode));
            n.AppendChild(XmlHelper.Child(x, "linktype", li.LinkType.ToString()));
            n.AppendChild(XmlHelper.Child(x, "name", string.IsNullOrEmpty(li.Name) ? "" : li.Name));
            n.AppendChild(XmlHelper.Child(x, "page", li.Page.ToString()));
            n.AppendChild(XmlHelper.Child(x, "target", string.IsNullOrEmpty(li.Target) ? "" : li.Target));
            n.AppendChild(XmlHelper.Child(x, "targetfile", string.IsNullOrEmpty(li.TargetFile) ? "" : li.TargetFile));
        }
    }

    /// <summary>
    /// Pairs a file path with a PDIDocument so the two can be kept together; both fields are public
    /// and set only by the constructor.
    /// </summary>
    internal class PDICache
    {
        public string file;
        public PDIDocument pdi;
        public PDICache(string f, PDIDocument p)
        {
            file = f;
            pdi = p;
        }
    }

    #region I18N
    /// <summary>
    /// Holds the literal marker texts written into Target, a few plain texts, and the keys handed
    /// to I18N.AddWrapper for report messages.
    /// </summary>
    public class LocalDef
    {
        /// <summary>
        /// Written into LinkInfo.Target when a GoTo action has no integer destination page.
        /// </summary>
        public const string TXT_BROKEN_HYPERLINK_INTERNAL_ERROR = "(broken)";
        /// <summary>
        /// Written into LinkInfo.Target when a GoTo action has an integer destination page.
        /// </summary>
        public const string TXT_INTERNAL_HYPERLINK = "(internal)";

        /// <summary>
        /// The bookmark markers use the same text as the hyperlink ones, so the two cannot be told
        /// apart by Target alone.
        /// </summary>
        public const string TXT_BROKEN_BOOKMARK_INTERNAL_ERROR = "(broken)";
        public const string TXT_INTERNAL_BOOKMARK = "(internal)";
        /// <summary>
        /// Each i18n constant is a lookup key in lower case and is not the text shown to the user.
        /// </summary>
        public const string I18N_TXT_RPT_PDF_DOC_IS_ENCRYPTED_NO_ANNOTS_AVAIL = "i18n_txt_rpt_pdf_doc_is_encrypted_no_annots_avail";
        public const string I18N_TXT_RPT_PDF_DOC_IS_ENCRYPTED_NO_BOOKMARKS_AVAIL = "i18n_txt_rpt_pdf_doc_is_encrypted_no_bookmarks_avail";
        public const string I18N_TXT_RPT_PDF_DOC_IS_ENCRYPTED_NO_HYPERLINKS_AVAIL = "i18n_txt_rpt_pdf_doc_is_encrypted_no_hyperlinks_avail";
        public const string I18N_TXT_RPT_PDF_TOTAL = "i18n_txt_rpt_pdf_total";
        public const string I18N_TXT_RPT_PDF_COULD_NOT_GET_HYPERLINKS = "i18n_txt_rpt_pdf_could_not_get_hyperlinks";
        public const string I18N_TXT_RPT_PDF_COULD_NOT_GET_BOOKMARKS = "i18n_txt_rpt_pdf_could_not_get_bookmarks";
        public const string I18N_TXT_RPT_PDF_UNEXPECTED_LINK_IN_NEES_MAIN_TOC = "i18n_txt_rpt_pdf_unexpected_link_in_nees_main_toc";
        public const string I18N_TXT_RPT_PDF_UNEXPECTED_BOOKMARK_IN_NEES_MAIN_TOC = "i18n_txt_rpt_pdf_unexpected_link_in_nees_main_toc";
        public const string I18N_TXT_RPT_PDF_UNEXPECTED_LINK_IN_VNEES_MAIN_TOC = "i18n_txt_rpt_pdf_unexpected_link_in_vnees_main_toc";
        public const string I18N_TXT_RPT_PDF_UNEXPECTED_BOOKMARK_IN_VNEES_MAIN_TOC = "i18n_txt_rpt_pdf_unexpected_bookmark_in_vnees_main_toc";
        public const string I18N_TXT_RPT_PDF_MISSING_LINK_IN_NEES_MAIN_TOC = "i18n_txt_rpt_pdf_missing_link_in_nees_main_toc";
        public const string I18N_TXT_RPT_PDF_MISSING_LINK_IN_VNEES_MAIN_TOC = "i18n_txt_rpt_pdf_missing_link_in_vnees_main_toc";
        public const string I18N_TXT_RPT_PDF_MISSING_LINK_TO = "i18n_txt_rpt_pdf_missing_link_to";
        public const string I18N_TXT_RPT_PDF_INCORRECT_LINK_TO = "i18n_txt_rpt_pdf_incorrect_link_to";
        /// <summary>
        /// Used by ReportBrokenLink with the padded page number and the target file as arguments.
        /// </summary>
        public const string I18N_TXT_RPT_PDF_HYPERLINK_IS_NOT_WORKING = "i18n_txt_rpt_pdf_hyperlink_is_not_working";
        /// <summary>
        /// Used by ReportBrokenBookmark with the bookmark name and the target file as arguments.
        /// </summary>
        public const string I18N_TXT_RPT_PDF_BOOKMARK_IS_NOT_WORKING = "i18n_txt_rpt_pdf_bookmark_is_not_working";
        public const string I18N_TXT_RPT_PDF_INVALID_LAYOUT_OR_MAGNIFICATION = "i18n_txt_rpt_pdf_invalid_layout_or_magnification";
        public const string I18N_TXT_RPT_PDF_BOOKMARKS_PANEL_NOT_VISIBLE = "i18n_txt_rpt_pdf_bookmarks_panel_not_visible";
        public const string I18N_TXT_RPT_PDF_BOOKMARKS_PANEL_VISIBLE_BUT_SHOULD_NOT = "i18n_txt_rpt_pdf_bookmarks_panel_visible_but_should_not";
        public const string I18N_TXT_RPT_PDF_DOCUMENT_REQUIRES_PASSWORD = "i18n_txt_rpt_pdf_document_requires_password";
        public const string I18N_TXT_RPT_PDF_DOCUMENT_DENIES_COMMENTING = "i18n_txt_rpt_pdf_document_denies_commenting";
        public const string I18N_TXT_RPT_PDF_DOCUMENT_DENIES_COPYCONTENT = "i18n_txt_rpt_pdf_document_denies_copycontent";
        public const string I18N_TXT_RPT_PDF_DOCUMENT_DENIES_ASSEMBLE_DOCUMENT = "i18n_txt_rpt_pdf_document_denies_assemble_document";
        public const string I18N_TXT_RPT_PDF_DOCUMENT_DENIES_PRINTING = "i18n_txt_rpt_pdf_document_denies_printing";
        public const string I18N_TXT_RPT_PDF_DOCUMENT_DENIES_MODIFYCONTENT = "i18n_txt_rpt_pdf_document_denies_modifycontent";
        public const string I18N_TXT_RPT_PDF_DOCUMENT_DENIES_FILLANDSIGN = "i18n_txt_rpt_pdf_document_denies_fillandsign";
        public const string I18N_TXT_RPT_PDF_DOCUMENT_DENIES_ACCESSIBILITY = "i18n_txt_rpt_pdf_document_denies_accessibility";
        public const string I18N_TXT_RPT_PDF_DOCUMENT_IS_ENCRYPTED = "i18n_txt_rpt_pdf_document_is_encrypted";
        public const string I18N_TXT_RPT_PDF_DOCUMENT_HAS_OWNERPW = "i18n_txt_rpt_pdf_document_has_ownerpw";
        public const string I18N_TXT_RPT_PDF_PROTECTION_FOUND = "i18n_txt_rpt_pdf_protection_found";
        public const string I18N_TXT_RPT_PDF_PORTFOLIO_FOUND = "i18n_txt_rpt_pdf_portfolio_found";
        public const string I18N_TXT_RPT_PDF_INVALID_ATTACHMENTS_FOUND = "i18n_txt_rpt_pdf_invalid_attachments_found";
        public const string I18N_TXT_RPT_PDF_NO_TEXT_ANNOTATION = "i18n_txt_rpt_pdf_no_text_annotation";
        public const string I18N_TXT_RPT_PDF_CORRUPTED_OR_INVALID = "i18n_txt_rpt_pdf_corrupted_or_invalid";
        public const string I18N_TXT_RPT_PDF_CORRUPTED_OR_INVALID_PAGE = "i18n_txt_rpt_pdf_corrupted_or_invalid_page";
        public const string I18N_TXT_RPT_PDF_IS_PDFA = "i18n_txt_rpt_pdf_is_pdfa";
        public const string I18N_TXT_RPT_PDF_IGNORE_LIST_APPLIES_TO_ALL = "i18n_txt_rpt_pdf_ignore_list_applies_to_all";
        public const string I18N_TXT_RPT_PDF_IGNORE_LIST = "i18n_txt_rpt_pdf_ignore_list";
        public const string I18N_TXT_RPT_PDF_IGNORE_CORRUPTED_LIST = "i18n_txt_rpt_pdf_ignore_corrupted_list";
        public const string I18N_TXT_RPT_PDF_IGNORED_FILES = "i18n_txt_rpt_pdf_ignored_files";
        public const string I18N_TXT_RPT_PDF_IGNORED_FILES_FILTER = "i18n_txt_rpt_pdf_ignored_files_filter";
        public const string I18N_TXT_RPT_PDF_IGNORED_FILES_CORRUPTED = "i18n_txt_rpt_pdf_ignored_files_corrupted";
        public const string I18N_TXT_RPT_PDF_HYPERLINK_FORMAT_PROBLEM = "i18n_txt_rpt_pdf_hyperlink_format_problem";
        public const string I18N_TXT_RPT_PDF_BOOKMARK_FORMAT_PROBLEM = "i18n_txt_rpt_pdf_bookmark_format_problem";
        public const string I18N_TXT_RPT_PDF_WITHOUT_TEXT = "i18n_txt_rpt_pdf_without_text";
        public const string I18N_TXT_RPT_PDF_NEES_MISSING_LINK = "i18n_txt_rpt_pdf_nees_missing_link";
        public const string I18N_TXT_RPT_PDF_LINK_THRESHOLD = "i18n_txt_rpt_pdf_link_threshold";
        public const string I18N_TXT_RPT_PDF_LINKS_TOTAL = "i18n_txt_rpt_pdf_links_total";
        public const string I18N_TXT_RPT_PDF_WITH_LINKS = "i18n_txt_rpt_pdf_with_links";
        public const string I18N_TXT_RPT_PDF_BOOKMARK_THRESHOLD = "i18n_txt_rpt_pdf_bookmark_threshold";
        public const string I18N_TXT_RPT_PDF_BOOKMARKS_TOTAL = "i18n_txt_rpt_pdf_bookmarks_total";
        public const string I18N_TXT_RPT_PDF_WITH_BOOKMARKS = "i18n_txt_rpt_pdf_with_bookmarks";
        public const string I18N_TXT_RPT_ISSUES_FOUND = "i18n_txt_rpt_issues_found";
        public const string I18N_TXT_RPT_BASELINE_NOTE = "i18n_txt_rpt_baseline_note";


        public const string I18N_TXT_RPT_PDF_ERROR_READING_FORM_FIELD = "i18n_txt_rpt_pdf_error_reading_form_field";
        public const string I18N_TXT_RPT_PDF_FORM_NOT_READABLE = "i18n_txt_rpt_pdf_form_not_readable";
        public const string I18N_TXT_RPT_PDF_FORM_HAS_NO_FIELDS = "i18n_txt_rpt_pdf_form_has_no_fields";
        public const string I18N_TXT_RPT_PDF_NOT_A_FORM = "i18n_txt_rpt_pdf_not_a_form";
        public const string I18N_TXT_RPT_PDF_FORM_FIELD_NOT_FOUND = "i18n_txt_rpt_pdf_form_field_not_found";
        public const string I18N_TXT_RPT_PDF_MAX_SMALLLER_THAN_MIN = "i18n_txt_rpt_pdf_max_smalller_than_min";
        public const string I18N_TXT_RPT_PDF_IGNORED_OR_NO_PDF = "i18n_txt_rpt_pdf_ignored_or_no_pdf";

        public const string I18N_TXT_RPT_PDF_NO_TEXT_EXTRACTED = "i18n_txt_rpt_pdf_no_text_extracted";

        public const string I18N_TXT_RPT_PDF_CAN_NOT_WRITE_TO_FILE = "i18n_txt_rpt_pdf_can_not_write_to_file";
        public const string I18N_TXT_RPT_PDF_LESS_CHARS_FOUND = "i18n_txt_rpt_pdf_less_chars_found";

        /// <summary>
        /// Unlike the i18n keys, this is literal English text.
        /// </summary>
        public const string TXT_COULD_NOT_OPEN_DOCUMENT = @"Could not open document";
        /// <summary>
        /// Has the r_ prefix shared by the variable names read through Extension.GetVariable in
        /// this file, such as r_app_path.
        /// </summary>
        public const string R_PDF_USE_PDFIUM_FALLBACK = "r_pdf_use_pdfium_fallback";
        public const string FILE_NOT_FOUND = "file not found";

        /// <summary>
        /// The margin, font and color keys below follow the same lower-case i18n key pattern as the
        /// PDF report keys above.
        /// </summary>
        public const string I18N_TXT_MARGIN_LEFT = "i18n_txt_margin_left";
        public const string I18N_TXT_MARGIN_RIGHT = "i18n_txt_margin_right";
        public const string I18N_TXT_MARGIN_TOP = "i18n_txt_margin_ltop";
        public const string I18N_TXT_MARGIN_BOTTOM = "i18n_txt_margin_bottom";
        public const string I18N_TXT_MARGIN_ERROR = "i18n_txt_margin_error";
        public const string I18N_TXT_FONT_SIZE_ERROR = "i18n_txt_font_size_error";
        public const string I18N_TXT_FONT_COLOR_TEXT_ERROR = "i18n_txt_font_color_text_error";
        public const string I18N_TXT_FONT_COLOR_HYPERLINK_ERROR = "i18n_txt_font_color_hyperlink_error";
        public const string I18N_TXT_FONT_SIZE_PARAMETER_ERROR = "i18n_txt_font_size_parameter_error";
        public const string I18N_TXT_MARGIN_PARAMETER_ERROR = "i18n_txt_margin_parameter_error";
        public const string I18N_TXT_COLOR_PARAMETER_ERROR = "i18n_txt_color_parameter_error";
    }
    #endregion
}
