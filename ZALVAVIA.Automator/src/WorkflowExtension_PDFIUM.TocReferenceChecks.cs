/*
 * Checks that every file in a submission folder tree is reached from a table-of-contents PDF
 * through a hyperlink or bookmark, and reports each file that is not. The first check has two
 * modes. With no toc_file, it walks the whole sequence folder against gtoc.pdf, the fixed part
 * TOCs and the TOCs listed in r_m2_m3_tocsies. With a toc_file, it reads that TOC's links and
 * bookmarks, merging the 3e-gmo sub-TOC for p3-toc, and compares them with the files below its
 * folder. The second check finds TOCs by file pattern, appends each to r_m2_m3_tocsies and runs
 * the same comparison, so the first check's sequence-wide mode only counts those TOCs if the
 * second ran earlier. Link and bookmark lists are stored in _listHyperlinks and _listBookmarks and
 * reused on later calls.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Text.RegularExpressions;
using System.Xml.XPath;
using Common.Logging;
using Common.Logging.Configuration;
using IFilterLib;
using ZALVAVIA.Automator.Globals;
using ZALVAVIA.Yapp;
using Patagames.Pdf;
using Patagames.Pdf.Enums;
using Patagames.Pdf.Net;

namespace ZALVAVIA.Automator
{
	public partial class WorkflowExtension_PDFIUM
	{
    #region TABLE OF CONTENT CHECKS
    /// <summary>
    /// Registers the check with the workflow host under a fixed Id; process_multi_actions and
    /// case_sensitive are read below although they are not listed in Parameters.
    /// </summary>
    [Export("MethodExport"),
    WorkflowExtensionExport(
        Id = "{81CFF407-799C-4842-8134-39BD5D92BC76}",
        Category = Categories.PDFIUM,
        Subject = "Tables of Contents",
        Check = "Module TOC references (VNeeS_011)",
        Parameters = "toc_file," +
        P_IGNORE_FILE_LIST + "," +
        "forbid_links_to_add_info," +
        "save_success_to," +
        "save_error_to," +
        "hide_findings",
        LicKey = KnownLicenseSet.NAME_PDF
    )]
    public void pdfium_Check_VNeeS_011(IWorkflowActivity activity, Dictionary<string, ActionParam> modParams)
    {
      // The index picks which implementation's ActionParameters apply, and every parameter lookup
      // below passes both that dictionary and modParams.
      int actionParamsIndex = Extension.GetActionParamsIndex(activity, modParams);
      Dictionary<string, ActionParam> actionParameters = activity.Implementations[actionParamsIndex].ActionParameters;
      string tocFile = Extension.GetParamResolved("toc_file", actionParameters, modParams, false);
      string ignoreListString = Extension.GetParam(P_IGNORE_FILE_LIST, actionParameters, modParams, "");
      // The default "false" means that, when the parameter is absent, links into add-info are
      // allowed and produce no finding.
      bool forbidLinksToAddInfo = Misc.BoolFromString(Extension.GetParamResolved("forbid_links_to_add_info", actionParameters, modParams, false, "false"));
      bool processMultiActions = Misc.BoolFromString(Extension.GetParam("process_multi_actions", actionParameters, modParams, "false"));
      string caseSensitive = Extension.GetParamResolved("case_sensitive", actionParameters, modParams, false, "");
      string saveSuccessTo = Extension.GetParamResolved("save_success_to", actionParameters, modParams, false, "").Trim();
      string saveErrorTo = Extension.GetParamResolved("save_error_to", actionParameters, modParams, false, "").Trim();
      bool hideFindings = Misc.BoolFromString(Extension.GetParamResolved("hide_findings", actionParameters, modParams, false, "false"));

      // An empty toc_file selects the sequence-wide mode. Each file under
      // r_sequence_path_backslash must then be linked from gtoc.pdf, a part TOC or a TOC recorded
      // in r_m2_m3_tocsies.
      if (string.IsNullOrEmpty(tocFile))
      {
        DirectoryInfo di = new DirectoryInfo(Extension.GetVariable<string>("r_sequence_path_backslash"));
        foreach (string f in ZALVAVIA.Automator.Globals.IO.EnumerateFiles(di.FullName, "*.*", SearchOption.AllDirectories))
        {
          string dir = new FileInfo(f).DirectoryName;
          // gtoc.pdf itself is never required to be linked from anywhere.
          if (f.Equals(Path.Combine(di.FullName, "gtoc.pdf"), StringComparison.InvariantCultureIgnoreCase)) continue;
          // Files inside an add-info folder are never reported as unlinked. They only give a
          // finding when gtoc.pdf links to them and forbidding is on. The test is on the
          // lowercased path, so "C:\seq\p1\Add-Info\x.pdf" matches.
          if (f.ToLower().Contains("\\add-info\\"))
          {
            if (!hideFindings && IsLinked(Path.Combine(di.FullName, "gtoc.pdf"), f) && forbidLinksToAddInfo == true)
            {
              Extension.FindingPDF(activity, actionParamsIndex, Path.GetFileName(tocFile), "gtoc.pdf should not have a link or bookmark to files in add-info", true, new[] { f });
            }
            continue;
          }

          // With no ignore list, the add-info test is repeated here. With a list,
          // pdfium_IgnoreFile receives the lowercased path, which matters for its regex entries.
          if (string.IsNullOrEmpty(ignoreListString))
          {
            if (f.ToLower().Contains("\\add-info\\")) continue;
          }
          else
          {
            if (pdfium_IgnoreFile(f.ToLower(), ignoreListString)) continue;
          }
          // Each IsLinked call tests one TOC at a fixed path below the sequence root, and the
          // first TOC that links the file ends the checks for it.
          if (IsLinked(Path.Combine(di.FullName, "gtoc.pdf"), f)) continue;
          if (IsLinked(Path.Combine(di.FullName, @"p1\p1-toc.pdf"), f)) continue;
          if (IsLinked(Path.Combine(di.FullName, @"p2\p2-toc.pdf"), f)) continue;
          if (IsLinked(Path.Combine(di.FullName, @"p3\p3-toc.pdf"), f)) continue;
          if (IsLinked(Path.Combine(di.FullName, @"p3\3e-gmo\p3e-toc.pdf"), f)) continue;
          if (IsLinked(Path.Combine(di.FullName, @"p4\p4-toc.pdf"), f)) continue;
          if (IsLinked(Path.Combine(di.FullName, @"p5\p5-toc.pdf"), f)) continue;
          if (IsLinked(Path.Combine(di.FullName, @"p6\p6-toc.pdf"), f)) continue;
          bool ismissed = false;
          // r_m2_m3_tocsies is the '|'-separated list built by pdfium_Check_VNeeS_011_CTD. An
          // unset value splits into one empty entry, which the loop skips.
          string[] tocsies = _runtimeData.Get("r_m2_m3_tocsies", "").Split('|');
          foreach (string toc in tocsies)
          {
            if (string.IsNullOrEmpty(toc)) continue;
            if (IsLinked(toc, f))
            {
              // ismissed is set true here when a recorded TOC links the file, which suppresses the
              // finding below.
              ismissed = true;
              break;
            }
          }
          if (ismissed)
            continue;
          // The finding text is the localized missing-link prefix followed by the full path of the
          // file.
          if (!hideFindings) Extension.FindingPDF(activity, actionParamsIndex, tocFile, tocFile, false, ZALVAVIA.Automator.Globals.I18N.AddWrapper("i18n_txt_rpt_pdf_missing_link_to") + f);
        }
      }
      else
      {
        // In module mode the TOC's folder bounds the files to check. m2_m3_dir keeps this folder
        // even if tocFile is replaced below, and a missing folder ends the check with no finding.
        string m2_m3_dir = Path.GetDirectoryName(tocFile);
        string dir = Path.GetDirectoryName(tocFile);
        if (!Directory.Exists(m2_m3_dir))
          return;
        bool isMoldule = true;
        // When the named TOC does not exist, links are read from gtoc.pdf at r_app_path and dir
        // moves to its folder. isMoldule false then suppresses every missing-link finding, so only
        // add-info findings can result.
        if (!File.Exists(tocFile))
        {
          tocFile = Path.Combine(Extension.GetVariable<string>("r_app_path"), "gtoc.pdf");
          dir = Path.GetDirectoryName(tocFile);
          isMoldule = false;
        }
        // p3e-toc.pdf in the 3e-gmo subfolder of the TOC's folder; its entries are merged only
        // when the TOC path contains "p3-toc".
        string md35_3e_gmo = Path.Combine(Path.GetDirectoryName(tocFile), @"3e-gmo\p3e-toc.pdf");
        List<LinkInfo> plinkArrayList_3e_gmo = new List<LinkInfo>();
        //Searching links references 
        #region LINKS SEARCHING
        //toc
        List<LinkInfo> linkArrayList;
        // A stored list for this TOC is reused without reopening the PDF, and the stored 3e-gmo
        // entries are appended to it.
        if (this._listHyperlinks.ContainsKey(tocFile))
        {
          linkArrayList = this._listHyperlinks[tocFile];
          if (this._listHyperlinks.ContainsKey(md35_3e_gmo)
                            && tocFile.Contains("p3-toc"))
          {
            foreach (LinkInfo li in this._listHyperlinks[md35_3e_gmo])
            {
              try
              {
                linkArrayList.Add(li);
              }
              catch { }
            }
          }
        }
        else
        {
          linkArrayList = new List<LinkInfo>();
          PDFEx p = null;
          // A document already opened and passed in modParams under P_PDFEX is used as is;
          // otherwise the TOC is loaded from disk.
          if (modParams == null || modParams.ContainsKey(P_PDFEX) == false)
          {
            p = pdfium_TryLoadPDF(tocFile, modParams, true, false, null);
          }
          else
          {
            p = (PDFEx)modParams[P_PDFEX].Value;
          }
          // An unopened document ends the whole check through HandleError, which receives the save
          // targets and whether to show the message.
          if (p.PdfiumDoc == null)
          {
            Extension.HandleError(activity, actionParamsIndex, saveSuccessTo, saveErrorTo, !hideFindings, "Document could not be opened: " + p.File);
            return;
          }

          try
          {
            // max is passed by reference as pdfium_ProcessHyperlinks requires; its value is not
            // used afterwards here.
            int max = 0;
            this.pdfium_ProcessHyperlinks(tocFile, p, false, ref linkArrayList, ref max, processMultiActions, caseSensitive);

            // The sub-TOC is loaded separately and its links are appended to the main list, so
            // files under 3e-gmo count as linked from p3-toc.
            if (tocFile.Contains("p3-toc") && File.Exists(md35_3e_gmo))
            {
              PDFEx pmd35_3e_gmo = pdfium_TryLoadPDF(md35_3e_gmo, modParams, true, false, null);
              int pmax = 0;
              this.pdfium_ProcessHyperlinks(md35_3e_gmo, pmd35_3e_gmo, false, ref plinkArrayList_3e_gmo, ref pmax, processMultiActions, caseSensitive);
              foreach (LinkInfo li in plinkArrayList_3e_gmo)
              {
                try
                {
                  linkArrayList.Add(li);
                }
                catch { }
              }
            }
          }
          catch (Exception ex)
          {
            if (!hideFindings) Extension.FindingPDF(activity, actionParamsIndex, tocFile, ZALVAVIA.Automator.Globals.I18N.AddWrapper("i18n_txt_rpt_pdf_could_not_get_hyperlinks"), true, tocFile);
            Logger.Error((m) => m("Could not process hyperlinks from {0}", tocFile), ex);
          }
          try
          {
            // Errors on closing are swallowed so the caching and comparison still run.
            p.Close(modParams);
          }
          catch { }
          // The merged list is stored under tocFile and the 3e-gmo entries again under their own
          // path, so those entries are kept under both keys.
          if (linkArrayList != null)
          {
            foreach (LinkInfo li in linkArrayList)
              UpdateCachedHyperlinkList(tocFile, li);
          }
          if (plinkArrayList_3e_gmo != null)
          {
            foreach (LinkInfo li in plinkArrayList_3e_gmo)
              UpdateCachedHyperlinkList(md35_3e_gmo, li);
          }
        }

        List<LinkInfo> linkArrayList_3e_gmo = new List<LinkInfo>();
        //toc
        List<LinkInfo> bookMarkArrayList;
        // Bookmarks go through the same load, merge and store steps as the hyperlinks, with 0 and
        // an empty string as pdfium_ProcessBookmarks' starting arguments.
        if (this._listBookmarks.ContainsKey(tocFile))
        {
          bookMarkArrayList = this._listBookmarks[tocFile];
          if (this._listBookmarks.ContainsKey(md35_3e_gmo)
                            && tocFile.Contains("p3-toc"))
          {
            foreach (LinkInfo li in this._listBookmarks[md35_3e_gmo])
            {
              try
              {
                bookMarkArrayList.Add(li);
              }
              catch { }
            }
          }
        }
        else
        {
          bookMarkArrayList = new List<LinkInfo>();
          PDFEx pbkm = null;
          if (modParams == null || modParams.ContainsKey(P_PDFEX) == false)
          {
            pbkm = pdfium_TryLoadPDF(tocFile, modParams, true, false, null);
          }
          else
          {
            pbkm = (PDFEx)modParams[P_PDFEX].Value;
          }
          if (pbkm.PdfiumDoc == null)
          {
            Extension.HandleError(activity, actionParamsIndex, saveSuccessTo, saveErrorTo, !hideFindings, "Document could not be opened: " + pbkm.File);
            return;
          }

          try
          {
            int max = 0;
            this.pdfium_ProcessBookmarks(tocFile, pbkm, false, ref bookMarkArrayList, 0, ref max, processMultiActions, "", caseSensitive);

            if (tocFile.Contains("p3-toc") && File.Exists(md35_3e_gmo))
            {
              PDFEx pmd35_3e_gmo = pdfium_TryLoadPDF(md35_3e_gmo, modParams, true, false, null);
              int pmax = 0;
              // 3e-gmo bookmarks gather in linkArrayList_3e_gmo, kept apart from the 3e-gmo
              // hyperlinks in plinkArrayList_3e_gmo.
              this.pdfium_ProcessBookmarks(md35_3e_gmo, pmd35_3e_gmo, false, ref linkArrayList_3e_gmo, 0, ref pmax, processMultiActions, "", caseSensitive);
              foreach (LinkInfo li in linkArrayList_3e_gmo)
              {
                try
                {
                  bookMarkArrayList.Add(li);
                }
                catch { }
              }
            }
          }
          catch (Exception ex)
          {
            if (!hideFindings) Extension.FindingPDF(activity, actionParamsIndex, tocFile, ZALVAVIA.Automator.Globals.I18N.AddWrapper("i18n_txt_rpt_pdf_could_not_get_bookmarks"), true, tocFile);
            Logger.Error((m) => m("Could not process bookmarks from {0}", tocFile), ex);
          }
          try
          {
            pbkm.Close(modParams);
          }
          catch { }
          if (bookMarkArrayList != null)
          {
            foreach (LinkInfo li in bookMarkArrayList)
              UpdateCachedBookmarkList(tocFile, li);
          }
          if (linkArrayList_3e_gmo != null)
          {
            foreach (LinkInfo li in linkArrayList_3e_gmo)
              UpdateCachedBookmarkList(md35_3e_gmo, li);
          }
        }
        #endregion
        // Targets are tested for both "/add-info/" and "\add-info\" forms. Each offending link or
        // bookmark gives its own finding, so a target that is both linked and bookmarked is
        // reported twice.
        if (!hideFindings)
        {
          foreach (LinkInfo li in linkArrayList)
          {
            if ((li.TargetFile.ToLower().Contains(("/add-info/").ToLower()) || li.TargetFile.ToLower().Contains("\\add-info\\".ToLower())) && forbidLinksToAddInfo == true)
            {
              Extension.FindingPDF(activity, actionParamsIndex, tocFile, Path.GetFileName(tocFile) + " - should not have a link or bookmark to files in add-info", true, li.TargetFile);
            }
          }
          foreach (LinkInfo li in bookMarkArrayList)
          {
            if ((li.TargetFile.ToLower().Contains(("/add-info/").ToLower()) || li.TargetFile.ToLower().Contains("\\add-info\\".ToLower())) && forbidLinksToAddInfo == true)
            {
              Extension.FindingPDF(activity, actionParamsIndex, tocFile, Path.GetFileName(tocFile) + " - should not have a link or bookmark to files in add-info", true, li.TargetFile);
            }
          }
        }
        DirectoryInfo di = new DirectoryInfo(m2_m3_dir);
        int c = 0;
        List<string> fileList = new List<string>();
        // Every file below the TOC folder, subfolders and the TOC itself included, is a candidate
        // that some entry must point to.
        fileList.AddRange(ZALVAVIA.Automator.Globals.IO.EnumerateFiles(m2_m3_dir, "*.*", SearchOption.AllDirectories));
        foreach (string f in fileList)
        {
          try
          {
            // The progress label is the TOC path with the folder prefix removed, a colon and the
            // file name. c counts the files handled, and reporting failures are ignored.
            activity.ReportProgress(tocFile.Replace(m2_m3_dir, "") + ":" + Path.GetFileName(f), c++, fileList.Count);
          }
          catch { }
          bool ismissed = false;
          // Only entries whose LinkType has iseq set and neither idoc nor rooted, and which have a
          // target file, are compared. The loop does not stop at a match.
          foreach (LinkInfo li in linkArrayList)
          {
            if ((li.LinkType & LinkType.iseq) != LinkType.iseq)
            {
              continue;
            }
            if ((li.LinkType & LinkType.idoc) == LinkType.idoc)
            {
              continue;
            }
            if ((li.LinkType & LinkType.rooted) == LinkType.rooted)
            {
              continue;
            }

            if (string.IsNullOrEmpty(li.TargetFile))
            {
              continue;
            }

            // Each target is resolved against dir and against dir\3e-gmo, and both sides are
            // lowercased, so "C:\M\P3\A.PDF" equals "c:\m\p3\a.pdf".
            string lifullpath = Extension.BuildFullPath(dir, li.TargetFile, false).ToLower();
            string lifullpath3e_gmo = Extension.BuildFullPath(Path.Combine(dir, "3e-gmo"), li.TargetFile, false).ToLower();
            if (lifullpath.Equals(f.ToLower()) || lifullpath3e_gmo.Equals(f.ToLower()))
            {
              ismissed = true;
            }
          }
          if (!ismissed)
          {

            // Bookmarks are only consulted when no hyperlink matched. They are resolved against
            // m2_m3_dir, which differs from dir only after the gtoc.pdf fallback.
            foreach (LinkInfo li in bookMarkArrayList)
            {
              if ((li.LinkType & LinkType.iseq) != LinkType.iseq)
              {
                continue;
              }
              if ((li.LinkType & LinkType.idoc) == LinkType.idoc)
              {
                continue;
              }
              if ((li.LinkType & LinkType.rooted) == LinkType.rooted)
              {
                continue;
              }

              if (string.IsNullOrEmpty(li.TargetFile))
              {
                continue;
              }

              string lifullpath = Extension.BuildFullPath(m2_m3_dir, li.TargetFile, false).ToLower();
              string lifullpath3e_gmo = Extension.BuildFullPath(Path.Combine(dir, "3e-gmo"), li.TargetFile, false).ToLower();
              if (lifullpath.Equals(f.ToLower()) || lifullpath3e_gmo.Equals(f.ToLower()))
              {
                ismissed = true;
              }
            }
          }
          // An unlinked file is reported only in module mode, and never when it is one of the
          // fixed TOC files, so the TOCs need no links to themselves.
          if (!hideFindings
                        && !ismissed
                        && isMoldule
                        && !f.EndsWith(@"\gtoc.pdf", StringComparison.InvariantCultureIgnoreCase)
                        && !f.EndsWith(@"p1\p1-toc.pdf", StringComparison.InvariantCultureIgnoreCase)
                        && !f.EndsWith(@"p2\p2-toc.pdf", StringComparison.InvariantCultureIgnoreCase)
                        && !f.EndsWith(@"p3\p3-toc.pdf", StringComparison.InvariantCultureIgnoreCase)
                        && !f.EndsWith(@"p3\3e-gmo\p3e-toc.pdf", StringComparison.InvariantCultureIgnoreCase)
                        && !f.EndsWith(@"p4\p4-toc.pdf", StringComparison.InvariantCultureIgnoreCase)
                        && !f.EndsWith(@"p5\p5-toc.pdf", StringComparison.InvariantCultureIgnoreCase)
                        && !f.EndsWith(@"\m2-toc.pdf", StringComparison.InvariantCultureIgnoreCase)
                        && !f.EndsWith(@"\m3-toc.pdf", StringComparison.InvariantCultureIgnoreCase)
                        && !f.EndsWith(@"p6\p6-toc.pdf", StringComparison.InvariantCultureIgnoreCase)
                       )
          {
            Extension.FindingPDF(activity, actionParamsIndex, tocFile, tocFile, false, ZALVAVIA.Automator.Globals.I18N.AddWrapper("i18n_txt_rpt_pdf_missing_link_to") + f);
          }
        }
      }
    }

    /// <summary>
    /// Second check, registered with its own Id and the same configurable parameter names.
    /// </summary>
    [Export("MethodExport"),
    WorkflowExtensionExport(
        Id = "{A4E24B06-7AE0-4D87-94F6-89F11A7B5C3F}",
        Category = Categories.PDFIUM,
        Subject = "Tables of Contents",
        Check = "Module TOC references (VNeeS_011 2.4, CTD sections)",
        Parameters = "toc_file," +
        P_IGNORE_FILE_LIST + ",forbid_links_to_add_info," +
        "save_success_to," +
        "save_error_to," +
        "hide_findings",
        LicKey = KnownLicenseSet.NAME_PDF
    )]
    public void pdfium_Check_VNeeS_011_CTD(IWorkflowActivity activity, Dictionary<string, ActionParam> modParams)
    {
      int actionParamsIndex = Extension.GetActionParamsIndex(activity, modParams);
      Dictionary<string, ActionParam> actionParameters = activity.Implementations[actionParamsIndex].ActionParameters;
      // Here toc_file is a file-name pattern for Directory.GetFiles, searched through every
      // subfolder of r_app_path, so "m*-toc.pdf" can find several TOCs.
      string tocPattern = Extension.GetParamResolved("toc_file", actionParameters, modParams, false);
      string ignoreListString = Extension.GetParam(P_IGNORE_FILE_LIST, actionParameters, modParams, "");
      bool forbidLinksToAddInfo = Misc.BoolFromString(Extension.GetParamResolved("forbid_links_to_add_info", actionParameters, modParams, false, "false"));
      bool processMultiActions = Misc.BoolFromString(Extension.GetParam("process_multi_actions", actionParameters, modParams, "false"));
      string caseSensitive = Extension.GetParamResolved("case_sensitive", actionParameters, modParams, false, "");
      string saveSuccessTo = Extension.GetParamResolved("save_success_to", actionParameters, modParams, false, "").Trim();
      string saveErrorTo = Extension.GetParamResolved("save_error_to", actionParameters, modParams, false, "").Trim();
      bool hideFindings = Misc.BoolFromString(Extension.GetParamResolved("hide_findings", actionParameters, modParams, false, "false"));

      var m2_tocsies = Directory.GetFiles(_runtimeData.Get<string>("r_app_path"), tocPattern, SearchOption.AllDirectories);
      foreach (string m2_tocsy in m2_tocsies)
      {
        string tocFile = m2_tocsy;
        string m2_m3_dir = Path.GetDirectoryName(tocFile);
        string dir = Path.GetDirectoryName(tocFile);
        // Each TOC found is appended to r_m2_m3_tocsies before its folder is checked. "" becomes
        // "C:\a\m2\m2-toc.pdf", then "C:\a\m2\m2-toc.pdf|C:\a\m3\m3-toc.pdf"; running again
        // appends the same paths a second time.
        string tocsies = _runtimeData.Get("r_m2_m3_tocsies", "");
        if (!string.IsNullOrEmpty(tocsies)) tocsies += '|';
        tocsies += tocFile;
        _runtimeData.Set("r_m2_m3_tocsies", tocsies);
        // break rather than continue: one missing folder stops the checks for every remaining toc.
        // An unreadable toc only skips that toc.
        if (!Directory.Exists(m2_m3_dir))
          break;
        //Searching links references 
        #region LINKS SEARCHING
        //toc
        List<LinkInfo> linkArrayList;
        // Unlike the first check, no 3e-gmo entries are merged; a stored list is used as it is.
        if (this._listHyperlinks.ContainsKey(tocFile))
        {
          linkArrayList = this._listHyperlinks[tocFile];
        }
        else
        {
          linkArrayList = new List<LinkInfo>();
          PDFEx p = null;
          if (modParams == null || modParams.ContainsKey(P_PDFEX) == false)
          {
            p = pdfium_TryLoadPDF(tocFile, modParams, true, false, null);
          }
          else
          {
            p = (PDFEx)modParams[P_PDFEX].Value;
          }
          if (p.PdfiumDoc == null)
          {
            Extension.HandleError(activity, actionParamsIndex, saveSuccessTo, saveErrorTo, !hideFindings, "Document could not be opened: " + p.File);
            // By this point the TOC is already recorded in r_m2_m3_tocsies, so the sequence-wide
            // mode will still consult it.
            continue;

          }
          try
          {
            int max = 0;
            this.pdfium_ProcessHyperlinks(tocFile, p, false, ref linkArrayList, ref max, processMultiActions, caseSensitive);
          }
          catch (Exception ex)
          {
            if (!hideFindings) Extension.FindingPDF(activity, actionParamsIndex, tocFile, ZALVAVIA.Automator.Globals.I18N.AddWrapper("i18n_txt_rpt_pdf_could_not_get_hyperlinks"), true, tocFile);
            Logger.Error((m) => m("Could not process hyperlinks from {0}", tocFile), ex);
          }
          try
          {
            p.Close(modParams);
          }
          catch { }
          if (linkArrayList != null)
          {
            foreach (LinkInfo li in linkArrayList)
              UpdateCachedHyperlinkList(tocFile, li);
          }
        }

        //toc
        List<LinkInfo> bookMarkArrayList;
        if (this._listBookmarks.ContainsKey(tocFile))
        {
          bookMarkArrayList = this._listBookmarks[tocFile];
        }
        else
        {
          bookMarkArrayList = new List<LinkInfo>();
          PDFEx pbkm = null;
          if (modParams == null || modParams.ContainsKey(P_PDFEX) == false)
          {
            pbkm = pdfium_TryLoadPDF(tocFile, modParams, true, false, null);
          }
          else
          {
            pbkm = (PDFEx)modParams[P_PDFEX].Value;
          }
          if (pbkm.PdfiumDoc == null)
          {
            Extension.HandleError(activity, actionParamsIndex, saveSuccessTo, saveErrorTo, !hideFindings, "Document could not be opened: " + pbkm.File);
            continue;
          }

          try
          {
            int max = 0;
            this.pdfium_ProcessBookmarks(tocFile, pbkm, false, ref bookMarkArrayList, 0, ref max, processMultiActions, "", caseSensitive);
          }
          catch (Exception ex)
          {
            if (!hideFindings) Extension.FindingPDF(activity, actionParamsIndex, tocFile, ZALVAVIA.Automator.Globals.I18N.AddWrapper("i18n_txt_rpt_pdf_could_not_get_bookmarks"), true, tocFile);
            Logger.Error((m) => m("Could not process bookmarks from {0}", tocFile), ex);
          }
          try
          {
            pbkm.Close(modParams);
          }
          catch { }
          if (bookMarkArrayList != null)
          {
            foreach (LinkInfo li in bookMarkArrayList)
              UpdateCachedBookmarkList(tocFile, li);
          }
        }
        #endregion
        if (!hideFindings)
        {
          // Add-info findings follow the same rules as in the first check, per link and per
          // bookmark.
          foreach (LinkInfo li in linkArrayList)
          {
            if ((li.TargetFile.ToLower().Contains(("/add-info/").ToLower()) || li.TargetFile.ToLower().Contains("\\add-info\\".ToLower())) && forbidLinksToAddInfo == true)
            {
              Extension.FindingPDF(activity, actionParamsIndex, tocFile, Path.GetFileName(tocFile) + " - should not have a link or bookmark to files in add-info", true, li.TargetFile);
            }
          }
          foreach (LinkInfo li in bookMarkArrayList)
          {
            if ((li.TargetFile.ToLower().Contains(("/add-info/").ToLower()) || li.TargetFile.ToLower().Contains("\\add-info\\".ToLower())) && forbidLinksToAddInfo == true)
            {
              Extension.FindingPDF(activity, actionParamsIndex, tocFile, Path.GetFileName(tocFile) + " - should not have a link or bookmark to files in add-info", true, li.TargetFile);
            }
          }
        }
        DirectoryInfo di = new DirectoryInfo(m2_m3_dir);
        int c = 0;
        List<string> fileList = new List<string>();
        fileList.AddRange(ZALVAVIA.Automator.Globals.IO.EnumerateFiles(m2_m3_dir, "*.*", SearchOption.AllDirectories));
        foreach (string f in fileList)
        {
          try
          {
            activity.ReportProgress(tocFile.Replace(m2_m3_dir, "") + ":" + Path.GetFileName(f), c++, fileList.Count);
          }
          catch { }
          bool ismissed = false;
          foreach (LinkInfo li in linkArrayList)
          {
            if ((li.LinkType & LinkType.iseq) != LinkType.iseq)
            {
              continue;
            }
            if ((li.LinkType & LinkType.idoc) == LinkType.idoc)
            {
              continue;
            }
            if ((li.LinkType & LinkType.rooted) == LinkType.rooted)
            {
              continue;
            }

            if (string.IsNullOrEmpty(li.TargetFile))
            {
              continue;
            }

            // Targets are resolved only against the TOC's own folder, with no 3e-gmo alternative.
            string lifullpath = Extension.BuildFullPath(dir, li.TargetFile, false).ToLower();
            if (lifullpath.Equals(f.ToLower()))
            {
              ismissed = true;
            }
          }
          if (!ismissed)
          {
            foreach (LinkInfo li in bookMarkArrayList)
            {
              if ((li.LinkType & LinkType.iseq) != LinkType.iseq)
              {
                continue;
              }
              if ((li.LinkType & LinkType.idoc) == LinkType.idoc)
              {
                continue;
              }
              if ((li.LinkType & LinkType.rooted) == LinkType.rooted)
              {
                continue;
              }

              if (string.IsNullOrEmpty(li.TargetFile))
              {
                continue;
              }

              string lifullpath = Extension.BuildFullPath(m2_m3_dir, li.TargetFile, false).ToLower();
              if (lifullpath.Equals(f.ToLower()))
              {
                ismissed = true;
              }
            }
          }
          // Only m2-toc.pdf and m3-toc.pdf are exempt here, and no module flag is needed because
          // every tocFile came from an existing file.
          if (!hideFindings
                        && !ismissed
                        && !f.EndsWith(@"\m2-toc.pdf", StringComparison.InvariantCultureIgnoreCase)
                        && !f.EndsWith(@"\m3-toc.pdf", StringComparison.InvariantCultureIgnoreCase)
                       )
          {
            Extension.FindingPDF(activity, actionParamsIndex, tocFile, tocFile, false, ZALVAVIA.Automator.Globals.I18N.AddWrapper("i18n_txt_rpt_pdf_missing_link_to") + f);
          }
        }
      }
    }
    #endregion

    /// <summary>
    /// Returns true as soon as one entry of the comma-separated list matches the path; an empty
    /// list gives false.
    /// </summary>
    private bool pdfium_IgnoreFile(string file, string ignoreList)
    {
      bool ignore = false;
      if (!string.IsNullOrEmpty(ignoreList))
      {
        try
        {
          // Entries are not trimmed, so in "a.pdf, b.pdf" the second entry keeps its leading
          // space. A regex containing a comma, such as "{1,3}", is split into separate entries.
          foreach (string pat in ignoreList.Split(','))
          {
            // "RegEx:" and "[regex]" mark a regular expression, applied after variable resolution
            // with the marker removed. The pattern is matched against the path as given, which the
            // first check passes lowercased.
            if (pat.StartsWith("RegEx:"))
            {
              Regex check = new Regex(_profileData.ResolveVariables(pat, true).Replace("RegEx:", ""));
              if (check.IsMatch(file))
              {
                ignore = true;
                break;
              }
            }
            else if (pat.StartsWith("[regex]"))
            {
              Regex check = new Regex(_profileData.ResolveVariables(pat, true).Replace("[regex]", ""));
              if (check.IsMatch(file))
              {
                ignore = true;
                break;
              }

            }
            else
            {
              // Plain entries are case-insensitive substrings. An empty entry, such as one left by
              // a trailing comma, matches every path.
              if (file.ToLower().Contains(pat.ToLower())) { ignore = true; break; }
            }
          }
        }
        catch { }
      }
      // Any exception, such as an invalid pattern, is swallowed before any match is recorded, so
      // the result is then false.
      return ignore;
    }
  }
}
