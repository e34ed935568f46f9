/*
 * Provides workflow-exported PDF checks: one that lists digital signatures and their signer
 * certificates through PDFium, two that search bookmarks (by link type or by action type), and one
 * that totals bookmarks across files against a threshold. The bookmark finders first look in the
 * shared `_listBookmarks` cache keyed by file path. On a miss they call LoadPDFDocument: a `PDFEx`
 * result hands the whole check to `_pdfiumExtension`, while a `PDIDocument` result is read with
 * GetBookmarks and the links are added to the cache. CheckBookmarkTotalThresholds reads that
 * cache, the pdfium extension's cache and both `_linkTotals` maps, so it only counts what earlier
 * calls stored. XML results are written through a second variable named after the result variable
 * plus "_".
 */
using Automator;
using Common.Logging;
using ZALVAVIA.Automator.Globals;
using ZALVAVIA.Automator.Messages;
using ZALVAVIA.Automator.Models;
using ZALVAVIA.Automator.pdfiumex;
using Zalvavia.YAPP;
using PDFiumCoreEx;
using PDFiumDocument;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.Serialization;
using YTextReader;
using Org.BouncyCastle.X509;
using Org.BouncyCastle.Security.Certificates;
using Org.BouncyCastle.Security;
using System.Security.Cryptography;
using Org.BouncyCastle.Pkcs;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Crypto;
using PDFiumCore;
using Patagames.Pdf.Net;

namespace ZALVAVIA.Automator
{
    public partial class WorkflowExtension_PDF
    {
        /// <summary>
        /// Reads every signature with PDFium, turns each signer certificate into a PdfSigner
        /// summary, and serializes the non-empty signatures as PdfSignatureInformation XML. Load
        /// failures and a negative signature count go to the outer catch. A failure while reading
        /// one signature is only logged as a warning.
        /// </summary>
        [Export("MethodExport")]
        [WorkflowExtensionExport(Id = "{9A6251AE-173A-4F33-B181-22C536B5EAF0}", Category = "PDF", Subject = "Protection", Check = "PDF signatures", Parameters = "pdf,ignore_file_list,show_ignored,save_result_to,save_success_to,save_errors_to,report_errors", LicKey = "PDF")]
        public void FindSignatures(IWorkflowActivity activity, Dictionary<string, ActionParam> modParams)
        {

            // ***************************************
            // Find PDF signatures (current focus is on accountant signatures with the QR Code)
            // ***************************************

            int activityID = Extension.GetActionParamsIndex(activity, modParams);
            // actionParams belongs to the implementation selected by activityID; modParams is
            // passed alongside it to every parameter lookup below.
            Dictionary<string, ActionParam> actionParams = activity.Implementations[activityID].ActionParameters;

            // ***************************************
            // init variables
            // ***************************************

            string fullPDF_filename = Extension.GetParamResolved(P_PDF, actionParams, modParams, false);

            // The ignore list is read with GetParam, so unlike the file path it is not run through
            // GetParamResolved.
            string ignoreFileList = Extension.GetParam(P_IGNORE_FILE_LIST, actionParams, modParams); ; // ignore file patterns (eg.: '*.doc;*.rar')
            bool showIgnoredFile = Misc.BoolFromString(Extension.GetParam("show_ignored", actionParams, modParams, "false")); // report file that was set to be ignored in file-pattern with ignoreFileList
            string saveResultTo = Extension.GetParamResolved("save_result_to", actionParams, modParams, false, "").Trim();
            string saveSuccessTo = Extension.GetParamResolved("save_success_to", actionParams, modParams, false, "").Trim();
            string saveErrorsTo = Extension.GetParamResolved("save_errors_to", actionParams, modParams, false, "").Trim();
			// Only used as the reportErrors argument of the HandleError calls below.
			bool reportErrors = Misc.BoolFromString(Extension.GetParamResolved("report_errors", actionParams, modParams, false, "false"));

            // ***************************************
            // check parameters
            // ***************************************

            if (!string.IsNullOrEmpty(saveResultTo))
                Extension.SetVariable(saveResultTo, "");

            // Both outputs are reset before any early return. An ignored, non-PDF or test run
            // therefore leaves an empty result and "false" rather than values from an earlier
            // call; success becomes "true" only after serialization.
            if (!string.IsNullOrEmpty(saveSuccessTo))
                Extension.SetVariable(saveSuccessTo, "false");

            // Runs before any file access, so ignored files are never opened.
            if (IgnoreThisDocument(activity, activityID, fullPDF_filename, ignoreFileList, showIgnoredFile))
                return;

            // The comparison ignores case, so "a.PDF" continues while "a.pdf.zip" returns silently
            // with the reset outputs.
            if (!fullPDF_filename.EndsWith(".pdf", StringComparison.CurrentCultureIgnoreCase)) //Extension working with zip-file, so we must test for pdf-files
                return;

            // ***************************************
            // is test
            // ***************************************

            if (activity.IsTest)
                return;


            // ***************************************
            // open pdf-file for checking
            // ***************************************

            if (!File.Exists(fullPDF_filename))
            {
                // A missing file is logged, then reported through HandleError with an empty
                // errors-variable argument; the error text is set on saveErrorsTo separately just
                // below.
                Logger.Error((handler) => handler("File not found:{0}", fullPDF_filename));
                Extension.HandleError(activity, activityID, saveSuccessTo, "", reportErrors, I18N.AddWrapperWithDefault("i18n_txt_rpt_pdf_corrupted_or_invalid", "Document(s) could not be opened"), fullPDF_filename);
                
                if (!string.IsNullOrEmpty(saveErrorsTo))
                    Extension.SetVariable(saveErrorsTo, "Could not open document");

                return;
            }

            try
            {
                // Opened with an empty password; the finally block at the end always closes this
                // handle, including when the count is negative or serialization throws.
                FpdfDocumentT pdfiumDoc = fpdfview.FPDF_LoadDocument(fullPDF_filename, string.Empty);
                try
                {
                    List<PdfSignature> pdfsignatures = new List<PdfSignature>();

                    // A negative count is treated as an unreadable document; the thrown exception
                    // is reported by the outer catch together with saveErrorsTo.
                    int signatureCount = fpdf_signature.FPDF_GetSignatureCount(pdfiumDoc);
                    if (signatureCount < 0)
                        throw new InvalidDataException("Could not open document");

                    // A second, read-only stream on the same file is opened because
                    // GetSignerCertificates reads the signature bytes from it; one stream is
                    // shared by all signatures and disposed after the loop.
                    using (FileStream fileStream = File.OpenRead(fullPDF_filename))
                    {
                        for (int i = 0; i < signatureCount; i++)
                        {
                            // Signature objects that come back null are skipped without a warning.
                            FpdfSignatureT signature = fpdf_signature.FPDF_GetSignatureObject(pdfiumDoc, i);
                            if (signature != null)
                            {
                                // The try is per signature, so one unreadable signature does not
                                // stop the others from being collected.
                                try
                                {
                                    PdfSignature pdfSignature = new PdfSignature();

                                    pdfSignature.SubFilter = signature.GetSubFilter();
                                    // A time string that TryGetPdfDate cannot parse leaves Time
                                    // null instead of failing the signature.
                                    pdfSignature.Time = signature.GetTime().TryGetPdfDate(out DateTimeOffset? time) ? time : null;
                                    pdfSignature.Reason = signature.GetReason();
                                    // Each BouncyCastle certificate is converted through
                                    // DotNetUtilities into an X509Certificate2 to read its fields.
                                    // NotBefore and NotAfter are turned into DateTimeOffset values
                                    // and stored in UTC.
                                    pdfSignature.Signers = signature.GetSignerCertificates(fileStream).Select(cert => new System.Security.Cryptography.X509Certificates.X509Certificate2(DotNetUtilities.ToX509Certificate(cert))).Select(cert => new PdfSigner()
                                    {
                                        Version = cert.Version,
                                        NotBefore = new DateTimeOffset(cert.NotBefore).ToUniversalTime(),
                                        NotAfter = new DateTimeOffset(cert.NotAfter).ToUniversalTime(),
                                        SubjectName = cert.SubjectName.Name,
                                        IssuerName = cert.IssuerName.Name,
                                        SignatureAlgorithm = cert.SignatureAlgorithm.FriendlyName,
                                        Thumbprint = cert.Thumbprint,
                                    }).ToArray();

                                    // A signature is kept if at least one field has content. For
                                    // example, one with only Reason "Approved" is kept, while one
                                    // with no sub-filter, no time, no reason and zero signers is
                                    // dropped.
                                    if (!string.IsNullOrEmpty(pdfSignature.SubFilter) || pdfSignature.Time != null || !string.IsNullOrEmpty(pdfSignature.Reason) || pdfSignature.Signers.Length != 0)
                                        pdfsignatures.Add(pdfSignature); //skip empty signatures
                                }
                                catch (Exception ex)
                                {
                                    Logger.Warn((handler) => handler("Error in PDF analysis (pdfium): {0}", fullPDF_filename), ex);
                                }
                            }
                        }
                    }

                    //serialize totals
                    XmlSerializer serializer = new XmlSerializer(typeof(PdfSignatureInformation));
                    using (StringWriter txtWriter = new StringWriter())
                    {
                        // Serialization also runs when no signature was kept, producing XML with
                        // an empty Signatures array, and success is still set to "true".
                        serializer.Serialize(txtWriter, new PdfSignatureInformation() { Signatures = pdfsignatures.ToArray() });

                        if (!string.IsNullOrEmpty(saveResultTo))
                        {
                            // The result variable holds the name of a second variable, which holds
                            // the XML. For example, saveResultTo "res" gives res = "res_" and res_
                            // = the serialized document.
                            Extension.SetVariable(saveResultTo, saveResultTo + "_");
                            Extension.SetVariable(saveResultTo + "_", txtWriter.ToString());
                        }

                        // Set only here, after the XML was produced, so any exception above leaves
                        // the flag at its initial "false".
                        if (!string.IsNullOrEmpty(saveSuccessTo))
                            Extension.SetVariable(saveSuccessTo, "true");
                    }
                }
                finally
                {
                    // Paired with FPDF_LoadDocument above; it runs even when the signature loop or
                    // serialization throws.
                    fpdfview.FPDF_CloseDocument(pdfiumDoc);
                }
            }
            catch (Exception ex)
            {
                // Catches load failures, the negative-count exception and serialization errors,
                // and passes the exception itself to HandleError.
                Extension.HandleError(activity, activityID, saveSuccessTo, saveErrorsTo, reportErrors, I18N.AddWrapper("i18n_txt_rpt_pdf_corrupted_or_invalid"), ex);
            }
        }

        /// <summary>
        /// try get details about the protection
        /// </summary>
        /// <param name="pdi"></param>
        /// <returns>the user permissions</returns>
        private UserAccessPermissions GetProtectionDetailsPDF(PDIDocument pdi, out bool isUserPasswordSet)
        {
            // The out parameter is assigned first so that every return path below leaves it
            // defined.
            isUserPasswordSet = false;

            // A missing document returns the same fixed permission value that the catch block
            // returns on any failure.
            if (pdi == null)
            {
                isUserPasswordSet = false;
                return (UserAccessPermissions)3900;
            }

            // If reading IsUserPasswordSet throws, the flag stays false. If only
            // UserAccessPermissions throws, the flag keeps the value already read. Any exception
            // is swallowed in favour of the fixed fallback value.
            try
            {
                //detect if document can be opened (without password)
                isUserPasswordSet = pdi.IsUserPasswordSet;                        
                return pdi.UserAccessPermissions;
            }
            catch
            {
                return (UserAccessPermissions)3900;
            }
        }

        /// <summary>
        /// Always returns a PDFEx, never null, and encodes the outcome in its fields: PdfiumDoc is
        /// set on success, IsUserPasswordSet on a password error, and IsSecurityException plus a
        /// corrupted-list entry on an unsupported security scheme. Any other error only adds the
        /// file to the corrupted list and logs it.
        /// </summary>
        private PDFEx pdfium_TryLoadPDF(string fullPDF_filename, Dictionary<string, ActionParam> modParams)
        {
            PDFEx ret = new PDFEx();
            try
            {
                //the first time, just check if document can be opened (without password)
                ret.IsUserPasswordSet = false;
                // File is assigned before Load, so it is already set when a later exception lands
                // in the generic catch.
                ret.File = fullPDF_filename;
                // The PDFEx's own Forms object is passed to the Patagames loader together with the
                // path; no password is supplied, so encrypted files reach the
                // InvalidPasswordException catch.
                ret.PdfiumDoc = PdfDocument.Load(fullPDF_filename, ret.Forms);
                Logger.Info((handler) => handler("Opened PDFIUM (protection, YAPP): {0}", fullPDF_filename));
            }
            catch (Patagames.Pdf.Net.Exceptions.InvalidPasswordException)
            {
                ret.File = fullPDF_filename;
                ret.IsUserPasswordSet = true;
            }
            catch (Patagames.Pdf.Net.Exceptions.UnsupportedSecuritySchemeException)
            {
                ret.File = fullPDF_filename;
                ret.IsUserPasswordSet = false;
                ret.IsSecurityException = true;
                AddToListOfCorruptedPDFs(fullPDF_filename);
            }
            catch (Exception ex)
            {
                AddToListOfCorruptedPDFs(fullPDF_filename);
                Logger.Error((handler) => handler("Error in PDF analysis (pdfium): {0}", fullPDF_filename), ex);
            }

            return ret;
        }


        /// <summary>
        /// Finds bookmarks whose link types match a filter built from type_list, optionally after
        /// marking links with broken destinations, and reports each matching bookmark once per ID.
        /// In "excessiveusage" mode it only reports the file and overall totals against a
        /// threshold. Both modes write the bookmark count and, if asked, an XML list of findings.
        /// </summary>
        [Export("MethodExport")]
        [WorkflowExtensionExport(Id = "{E1F07B6A-F183-4EAD-AEBA-ED22832BB42B}", Category = "PDF", Subject = "Bookmarks", Check = "Find Bookmarks", Parameters = "pdf,ignore_file_list,type_list,threshold,weblink_pattern,deep_tree_scan,show_ignored,invalid_link_syntax,save_count_to,include_encrypted,destination_pattern,hide_findings,save_result_to,save_matching_count_to", LicKey = "PDF")]
        public void FindBookmarks(IWorkflowActivity activity, Dictionary<string, ActionParam> modParams)
        {
            // ***************************************
            // search pdf-files for specified bookmark link types
            // includes inbound/outbound check and checks for direct links
            // fires a finding when bookmark matches
            // ***************************************

            int activityID = Extension.GetActionParamsIndex(activity, modParams);
            Dictionary<string, ActionParam> actionParams = activity.Implementations[activityID].ActionParameters;


            // ***************************************
            // init variables
            // ***************************************

            string fullPDF_filename = Extension.GetParamResolved(P_PDF, actionParams, modParams, false);

            string ignoreFileList = Extension.GetParam(P_IGNORE_FILE_LIST, actionParams, modParams); ; // ignore file patterns (eg.: '*.doc;*.rar')
            // Comma-separated LinkType names: a plain name means any-of, "+" means the type must
            // be present, and "-" means it must be absent. "*" matches every link and
            // "excessiveusage" switches to totals mode.
            string linkType_string_list = Extension.GetParamResolved(P_TYPE_LIST, actionParams, modParams, false);
            bool showIgnoredFile = Misc.BoolFromString(Extension.GetParam("show_ignored", actionParams, modParams, "false")); // report file that was set to be ignored in file-pattern with ignoreFileList
            // Passed through to GetBookmarks.
            bool includeEncrypted = Misc.BoolFromString(Extension.GetParam("include_encrypted", actionParams, modParams, "false")); // when file is encrypted, should we continue after the user has entered the password?			

			// Passed through to GetBookmarks.
			bool process_multi_actions = Misc.BoolFromString(Extension.GetParamResolved("process_multi_actions", actionParams, modParams, false, "false"));

            // The default "30000" applies both when the parameter is missing and when it resolves
            // to an empty string; it is only parsed in excessive-usage mode.
            string threshold = Extension.GetParamResolved(P_THRESHOLD, actionParams, modParams, false, "30000");
            if (string.IsNullOrEmpty(threshold))
                threshold = "30000";

            string saveCountTo = Extension.GetParamResolved("save_count_to", actionParams, modParams, false, "");
			string saveMatchingCountTo = Extension.GetParamResolved("save_matching_count_to", actionParams, modParams, false, "");

            // Passed to GetBookmarks and to TestLinkDestination.
            bool deepTreeScan = Misc.BoolFromString(Extension.GetParamResolved("deep_tree_scan", actionParams, modParams, false, "false")); // deep search in bookmark tree, else only 1 level deep (eg.: page navigation would not survive a deep scan on blue prism's site)

            string pattern_invalidLinkSyntax = Extension.GetParamResolved("invalid_link_syntax", actionParams, modParams, true, "");

            string pattern_weblink = "";
            pattern_weblink = Extension.GetParamResolved("weblink_pattern", actionParams, modParams, true, pattern_weblink);
            // Falls back to the run variable r_weblink_pattern, whose default expression accepts
            // http, https and file URLs as well as e-mail addresses.
            if (string.IsNullOrEmpty(pattern_weblink))
                pattern_weblink = Extension.GetVariable<string>("r_weblink_pattern", @"^(?i)https://|^(?i)http://|[a-zA-Z0-9._%+-]+@[a-zA-Z0-9.-]+\.(?:[a-zA-Z]{2}|(?i)com|org|net|edu|gov|mil|biz|info|mobi|name|aero|asia|jobs|museum)$|^(?i)file://"); //variable is updated at the end

            string destinationPattern = Extension.GetParamResolved("destination_pattern", actionParams, modParams, true, "");

            bool hideFindings = Misc.BoolFromString(Extension.GetParamResolved("hide_findings", actionParams, modParams, false, "false"));

            string saveResultTo = Extension.GetParamResolved("save_result_to", actionParams, modParams, false, "").Trim();

            string particularCase = Extension.GetParamResolved("case_sensitive", actionParams, modParams, false, "");

            if (!string.IsNullOrEmpty(saveResultTo))
                Extension.SetVariable(saveResultTo, "");

            // Stored under ThisLock before the ignore and extension checks, so even calls that
            // return early update the pattern that later destination checks read.
            lock (ThisLock)
            {
                Extension.SetVariable("r_weblink_pattern", pattern_weblink); //used in destproblem check
            }


            if (IgnoreThisDocument(activity, activityID, fullPDF_filename, ignoreFileList, showIgnoredFile))
                return;

            if (!fullPDF_filename.EndsWith(".pdf", StringComparison.CurrentCultureIgnoreCase)) //Extension working with zip-file, so we must test for pdf-files
                return;

            // ***************************************
            // check parameters
            // ***************************************

            LinkType[] linkTypesIn = new LinkType[] { LinkType.notset };
            // linkTypesIn[0] collects every plain and "+" type, the include mask only "+" types,
            // and the exclude mask only "-" types.
            LinkType linkTypeIncludeQuery = LinkType.notset;
            LinkType linkTypeExcludeQuery = LinkType.notset;

            // Exact, case-sensitive comparison; any other spelling is parsed as a list of type
            // names below.
            bool excessiveUsage = linkType_string_list.Equals("excessiveusage");

            // Example: "A,+B,-C" gives any-of A|B, include B and exclude C. An unknown name makes
            // Enum.Parse throw, which this method does not catch. Because parsing runs before the
            // IsTest check, test runs also fail on it.
            if (!excessiveUsage && !string.IsNullOrEmpty(linkType_string_list) && !linkType_string_list.Equals("*"))
            {
                string[] linkTypes = linkType_string_list.Split(',');
                foreach (string st in linkTypes)
                {
                    if (!st.StartsWith("-"))
                    {
                        if (st.StartsWith("+"))
                            linkTypesIn[0] |= (LinkType)Enum.Parse(typeof(LinkType), st.Substring(1)); //remove "+"
                        else
                            linkTypesIn[0] |= (LinkType)Enum.Parse(typeof(LinkType), st);
                    }

                    if (st.StartsWith("+"))
                        linkTypeIncludeQuery |= (LinkType)Enum.Parse(typeof(LinkType), st.Substring(1)); //remove "+"

                    if (st.StartsWith("-"))
                        linkTypeExcludeQuery |= (LinkType)Enum.Parse(typeof(LinkType), st.Substring(1)); //remove "-"
                }
            }

            // ***************************************
            // is test
            // ***************************************

            if (activity.IsTest)
                return;

			// ***************************************
			// open pdf-file for checking
			// ***************************************

			List<LinkInfo> linkInfo;
			Zalvavia.YAPP.PDIDocument pdi = null;
			bool closeWithPDI = false;

			// On a cache hit pdi stays null and no document is opened, unless the destproblem
			// check below needs one.
			if (_listBookmarks.ContainsKey(fullPDF_filename))
			{
				//bookmark-info was loaded in (part 1 of protection detection)
				linkInfo = _listBookmarks[fullPDF_filename];
			}
			else
			{
				linkInfo = new List<LinkInfo>();

                // The result is null on failure, the string "file not found", a PDFEx or a
                // PDIDocument. closeWithPDI is set by reference and tells whether this method must
                // close the document itself.
                object pdfResult = LoadPDFDocument(fullPDF_filename, modParams, ref closeWithPDI, true);
                if (pdfResult == null)
                {
                    // Errors are reported unless findings are hidden; no error variable is
                    // written.
                    Extension.HandleError(activity, activityID, "", "", !hideFindings, I18N.AddWrapperWithDefault("i18n_txt_rpt_pdf_corrupted_or_invalid", "Document(s) could not be opened"), fullPDF_filename);
                    return;
                }

                if (pdfResult is string && (pdfResult as string).Equals("file not found"))
                {
                    // A missing file ends the check silently; counts and result variables keep
                    // their reset or previous values.
                    return;
                }
                else if (pdfResult is PDFEx)
                {
                    // The pdfium extension reruns the whole check from the same activity and
                    // modParams. This method returns at once, so none of its counts or results are
                    // written.
                    _pdfiumExtension.pdfium_FindBookmarks(activity, modParams);
                    return;
                }
                else
                {
                    // GetBookmarks below receives the union of the any-of and "+" types, the
                    // excessive-usage flag and the scan depth.
                    pdi = pdfResult as PDIDocument;                   
                }

                // ***************************************
                // extract bookmarks from pdf-file
                // ***************************************
                GetBookmarks(fullPDF_filename, pdi, linkTypesIn[0] | linkTypeIncludeQuery, excessiveUsage, deepTreeScan, ref linkInfo, process_multi_actions, includeEncrypted, particularCase);

				// Every extracted link is cached under the file path, so later bookmark checks on
				// this file and CheckBookmarkTotalThresholds see it without reopening the file.
				AddFileToCachedBookmarkList(fullPDF_filename);
				foreach (LinkInfo info in linkInfo)
				{
				    UpdateCachedBookmarkList(fullPDF_filename, info);
				}
			}			

            // ***************************************
            // check link destinations for broken links ("bad page usage" in links)
            // ***************************************
            if (linkType_string_list.Contains("destproblem"))
            {
                // Triggered by a substring test, so any type_list containing "destproblem",
                // including "-destproblem", runs this check.
                Logger.Info((handler) => handler("destproblem check begin: {0}", fullPDF_filename));
                //closeWithPDI is true, when document is in workflow-list of opened pdfs
                if (pdi == null)
                {
                    // When the links came from the cache, a PDIDocument passed in modParams is
                    // used and left open. Otherwise the file is opened with TryLoadPDF and marked
                    // for closing. If that load fails, the method returns without writing counts
                    // or results.
                    closeWithPDI = false;
                    if (modParams == null || !modParams.ContainsKey(P_PDIDOCUMENT))
                    {
                        pdi = TryLoadPDF(fullPDF_filename);
                        if (pdi == null)
                            return;

                        closeWithPDI = true;
                    }
                    else
                    {
                        pdi = (PDIDocument)modParams[P_PDIDOCUMENT].Value;
                    }
                }

                // A separate list is sorted so the cached order stays unchanged. The LinkInfo
                // objects are shared, so the destproblem bit set below is also stored in the
                // cache.
                List<LinkInfo> linkInfoCheck = new List<LinkInfo>();
                foreach (LinkInfo li in linkInfo)
                    linkInfoCheck.Add(li);

                // Sorting is on unless the run variable r_bool_sort_links_before_destination_check
                // is set to false.
                if (Extension.GetVariable<bool>("r_bool_sort_links_before_destination_check", true)) //see Blue Prism output in messages
                {
                    linkInfoCheck.Sort(Sort_LinkInfo);
                }

                foreach (LinkInfo li in linkInfoCheck)
                {

                    // A failed destination adds the destproblem bit to the link's type, so the
                    // type filters below can select or exclude it.
                    if (!TestLinkDestination(fullPDF_filename, li, pdi, deepTreeScan))
                    {
                        li.LinkType |= LinkType.destproblem;
                    }

                }

                // Called once all links of this file have been tested.
                RemovePDICacheForThread(); //done destroying cached references

                Logger.Info((handler) => handler("destproblem check end: {0}", fullPDF_filename));
            }


            // ***************************************
            // report findings
            // ***************************************
            XmlDocument allFindings = new XmlDocument();
            // AddLinkToVar appends findings under this root element, and the result variable
            // receives its OuterXml at the end.
            allFindings.AppendChild(ZALVAVIA.Automator.Globals.XmlHelper.Child(allFindings, "root", ""));
            // Only a document this method is responsible for is closed; exceptions from Close are
            // ignored.
            if (pdi != null && closeWithPDI)
            {
                try
                {
                    pdi.Close();
                }
                catch { }
            }



			//for progress indicator only
			int allBookmarksCount1 = 0;
			// Only adjacent repeats of an ID are merged. For example, IDs 1,1,2,1 count as 3, so
			// the list order determines this total.
			int lastID1 = -1;
			foreach (LinkInfo li in linkInfo)
			{
				if (li.ID != lastID1) //list has id in there more than once, because of WebTarget key,URI
					allBookmarksCount1++;

				lastID1 = li.ID;
			}


			// Only incremented in find mode; in excessive-usage mode save_matching_count_to
			// receives 0.
			int matchingBookmarksCount = 0;			

			// ***************************************
			// totals in find mode
			// ***************************************
			// we do not need to show the bookmarks when excessiveUsage == true (just officialy defined syntax errors in v3.0.2., but later "Searched with: '...'")
			if (!excessiveUsage)
            {
				// Progress is reported every 100 list entries. The numerator counts entries
				// including repeated IDs, while the denominator is the distinct count computed
				// above.
				int update_every = 100;

				int counter = 0;
				int allBookmarksCount = 0;

				// processedIndex guards type-filter findings and processedIndex2 guards syntax
				// findings, so each ID is reported at most once for each kind.
				List<int> processedIndex = new List<int>();
				List<int> processedIndex2 = new List<int>();

				foreach (LinkInfo li in linkInfo)
                {
					counter++;
					allBookmarksCount++;

					if (counter == update_every)
					{
						counter = 0;
						//IMPORTANT: Currently you cannot properly update progress in blue prism
						activity.ReportProgress(Path.GetFileName(fullPDF_filename) + " (" + allBookmarksCount.ToString() + "/" + allBookmarksCount1.ToString() + ")", -1, -1); // IMPORTANT !!! -1 will mean that BP automatically calculates the proper progress i.f.o. (i+1)/count index
					}


					// Example with any-of A|B, include B and exclude C: a link of type B|C fails
					// the exclude test, and a link of type A fails the include test. Only a link
					// holding B and not C matches.
					bool isMatch = !string.IsNullOrEmpty(linkType_string_list);
					if (linkTypesIn[0] != LinkType.notset)
						isMatch = isMatch && (linkTypesIn[0] & li.LinkType) != 0;

                    if (linkTypeIncludeQuery != LinkType.notset)
                        isMatch = isMatch && (linkTypeIncludeQuery & li.LinkType) == linkTypeIncludeQuery;

					if (linkTypeExcludeQuery != LinkType.notset)
                        isMatch = isMatch && (linkTypeExcludeQuery & li.LinkType) == 0;

					// A non-empty invalid_link_syntax pattern disables this match path, so such
					// runs report only syntax findings, unless type_list is "*".
					isMatch = isMatch && string.IsNullOrEmpty(pattern_invalidLinkSyntax); //make sure pattern_invalidLinkSyntax is empty when doing link_type='*'

					// The destination expression only filters links with a non-empty
					// FullTargetPath; links without a target keep their current match result.
					if (!string.IsNullOrEmpty(destinationPattern))
					{
						if (!string.IsNullOrEmpty(li.FullTargetPath))
						{
							isMatch = isMatch && Regex.IsMatch(li.FullTargetPath, destinationPattern);
						}
					}


					// "*" reports every link regardless of the type masks, the destination pattern
					// and the syntax pattern.
					if (isMatch || linkType_string_list.Equals("*"))
                    {

						// Each ID is counted and reported only once, even when GetBookmarks
						// produced several entries for it.
						if (!processedIndex.Contains(li.ID))
						{
							if (!hideFindings)
								Extension.FindingPDF(activity, activityID, fullPDF_filename, null, false, new string[] { fullPDF_filename, li.Name, li.Target });

							if (!string.IsNullOrEmpty(saveResultTo))
								AddLinkToVar(allFindings, li, true);

                            matchingBookmarksCount++;
							processedIndex.Add(li.ID);
						}
                    }


					if (!string.IsNullOrEmpty(pattern_invalidLinkSyntax))
                    {
                        // The check uses DestRaw rather than Target, and an empty DestRaw skips
                        // the syntax check for that entry.
                        if (!string.IsNullOrEmpty(li.DestRaw)) //li.Target cannot be used with (invalid) syntax #/S#/JS#AAA#AA#A#1
                        {
                            //li.DestRaw can contain array of 0's
                            string strCheck = li.DestRaw;
                            // Cut at the first NUL character, so "abc\0\0" is tested as "abc".
                            if (strCheck.Contains('\0'))
                                strCheck = strCheck.Substring(0, strCheck.IndexOf('\0'));

                            isMatch = Regex.IsMatch(strCheck, pattern_invalidLinkSyntax);							
                            
							if (isMatch)
							{
								// This set is separate from processedIndex, so a link can give
								// both a match finding and a syntax finding and be added to the
								// XML twice.
								if (!processedIndex2.Contains(li.ID))
								{
									if (!hideFindings)
										Extension.FindingPDF(activity, activityID, fullPDF_filename, I18N.AddWrapper("i18n_txt_rpt_pdf_bookmark_format_problem"), false, new string[] { fullPDF_filename, li.Name, strCheck });

									if (!string.IsNullOrEmpty(saveResultTo))
										AddLinkToVar(allFindings, li, true);

									processedIndex2.Add(li.ID);
								}
							}
                        }
                    }
                }                
            }
            else
            {
                // A non-numeric threshold keeps the default of 30000.
                int threshold_I = 30000;
                if (Misc.IsNumeric(threshold))
                    threshold_I = Convert.ToInt32(threshold);

				// Hiding findings also skips the runtime total update below.
				if (!hideFindings)
				{
					// The file finding requires the distinct count to exceed the threshold and a
					// non-empty _linkTotals entry for this file. The reported figure is that
					// entry's first value, not the distinct count.
					if (allBookmarksCount1 > threshold_I && _linkTotals.ContainsKey(fullPDF_filename) && _linkTotals[fullPDF_filename].Length > 0)
					{
						// A threshold of 0 or less selects the plain "with bookmarks" message
						// instead of the threshold message.
						string message = threshold_I > 0 ? I18N.AddWrapper("i18n_txt_rpt_pdf_bookmark_threshold", new string[] { threshold_I.ToString() }) : I18N.AddWrapper("i18n_txt_rpt_pdf_with_bookmarks");
                        Extension.FindingPDF(activity, activityID, fullPDF_filename, message, false, fullPDF_filename, _linkTotals[fullPDF_filename][0].ToString());
                    }

					// The "#" entries of this extension's and the pdfium extension's _linkTotals
					// are added together to form the overall total for the runtime report.
					long allBookmarksCount = 0;
					if (_linkTotals.ContainsKey("#") && _linkTotals["#"].Length > 0)
                        allBookmarksCount = _linkTotals["#"][0];

					if (_pdfiumExtension._linkTotals != null && _pdfiumExtension._linkTotals.ContainsKey("#") && _pdfiumExtension._linkTotals["#"].Length > 0)
						allBookmarksCount += _pdfiumExtension._linkTotals["#"][0];

					//sum in runtime data
					_runtimeData.Reporting.UpdateInfo(activity.GUID, I18N.AddWrapper("i18n_txt_rpt_pdf_bookmarks_total"), new[] { allBookmarksCount.ToString() });
				}

            }

			// Written in both modes as the distinct-ID count computed before the mode split.
			if (!string.IsNullOrEmpty(saveCountTo))
				Extension.SetVariable(saveCountTo, allBookmarksCount1.ToString());

			if (!string.IsNullOrEmpty(saveMatchingCountTo))
                Extension.SetVariable(saveMatchingCountTo, matchingBookmarksCount.ToString());

			// Same two-variable layout as in FindSignatures: the result variable receives the name
			// of a "_"-suffixed variable that holds the XML.
			if (!string.IsNullOrEmpty(saveResultTo))
			{
				Extension.SetVariable(saveResultTo, saveResultTo + "_");
				Extension.SetVariable(saveResultTo + "_", allFindings.OuterXml);
			}

		}




		/// <summary>
		/// Reports bookmarks whose action matches the action_types regular expression, or every
		/// bookmark with an action when "*" is given. If search_javascript_for is set, the
		/// bookmark's JavaScript must also contain that text. Links come from the shared cache or
		/// are extracted once and cached.
		/// </summary>
		[Export("MethodExport")]
        [WorkflowExtensionExport(Id = "{92DBAFD4-E47E-4924-89B0-E44D74111918}", Category = "PDF", Subject = "Bookmarks", Check = "Bookmarks, by Action type", Parameters = "pdf,ignore_file_list,show_ignored,action_types,include_encrypted,search_javascript_for,hide_findings,save_result_to", LicKey = "PDF")]
        public void GetBookmarksByAction(IWorkflowActivity activity, Dictionary<string, ActionParam> modParams)
        {

            // ***************************************
            // check bookmarks according to an action-type pattern
            // ***************************************

            int activityID = Extension.GetActionParamsIndex(activity, modParams);
            Dictionary<string, ActionParam> actionParams = activity.Implementations[activityID].ActionParameters;

            // ***************************************
            // init variables
            // ***************************************

            string fullPDF_filename = Extension.GetParamResolved(P_PDF, actionParams, modParams, false);

            string ignoreFileList = Extension.GetParam(P_IGNORE_FILE_LIST, actionParams, modParams); ; // ignore file patterns (eg.: '*.doc;*.rar')
            // Matched case-insensitively as a regular expression against each link's Action; "*"
            // is compared literally first.
            string actionTypes = Extension.GetParamResolved("action_types", actionParams, modParams, false);
            // Plain case-sensitive substring search in each link's JavaScript; an empty value
            // disables this filter.
            string searchJavascript = Extension.GetParamResolved("search_javascript_for", actionParams, modParams, false, "");

            bool showIgnoredFile = Misc.BoolFromString(Extension.GetParam("show_ignored", actionParams, modParams, "false")); // report file that was set to be ignored in file-pattern with ignoreFileList
            bool includeEncrypted = Misc.BoolFromString(Extension.GetParam("include_encrypted", actionParams, modParams, "false")); // when file is encrypted, should we continue after the user has entered the password?

            bool hideFindings = Misc.BoolFromString(Extension.GetParamResolved("hide_findings", actionParams, modParams, false, "false"));
            string saveResultTo = Extension.GetParamResolved("save_result_to", actionParams, modParams, false, "").Trim();

			bool process_multi_actions = Misc.BoolFromString(Extension.GetParamResolved("process_multi_actions", actionParams, modParams, false, "false"));

            string particularCase =  Extension.GetParamResolved("case_sensitive", actionParams, modParams, false, "");

            if (!string.IsNullOrEmpty(saveResultTo))
                Extension.SetVariable(saveResultTo, "");

            if (IgnoreThisDocument(activity, activityID, fullPDF_filename, ignoreFileList, showIgnoredFile))
                return;

            if (!fullPDF_filename.EndsWith(".pdf", StringComparison.CurrentCultureIgnoreCase)) //Extension working with zip-file, so we must test for pdf-files
                return;

            // A cache hit leaves pdi null and closeWithPDI false, so neither close attempt below
            // does anything.
            List<LinkInfo> linkInfo;
            bool closeWithPDI = false;
            Zalvavia.YAPP.PDIDocument pdi = null;
            if (_listBookmarks.ContainsKey(fullPDF_filename))
            {
                //bookmark-info was loaded in (part 1 of protection detection)
                linkInfo = _listBookmarks[fullPDF_filename];
            }
            else
            {
                linkInfo = new List<LinkInfo>();

                // The same four-way result as in FindBookmarks: null, "file not found", PDFEx or
                // PDIDocument.
                object pdfResult = LoadPDFDocument(fullPDF_filename, modParams, ref closeWithPDI, true);
                if (pdfResult == null)
                {
                    Extension.HandleError(activity, activityID, "", "", !hideFindings, I18N.AddWrapperWithDefault("i18n_txt_rpt_pdf_corrupted_or_invalid", "Document(s) could not be opened"), fullPDF_filename);
                    return;
                }

                if (pdfResult is string && (pdfResult as string).Equals("file not found"))
                {
                    return;
                }
                else if (pdfResult is PDFEx)
                {
                    // The pdfium extension reruns this check; nothing after this line runs.
                    _pdfiumExtension.pdfium_GetBookmarksByAction(activity, modParams);
                    return;
                }
                else
                {
                    // GetBookmarks below is called with LinkType.unknown, no excessive-usage mode
                    // and no deep scan.
                    pdi = pdfResult as Zalvavia.YAPP.PDIDocument;
                }

                // ***************************************
                // extract bookmarks from pdf-file
                // ***************************************

                GetBookmarks(fullPDF_filename, pdi, LinkType.unknown, false, false, ref linkInfo, process_multi_actions, includeEncrypted, particularCase);

                //close (if this is not the first extension doing this)
                try
                {
                    // The document is closed as soon as extraction is done, because the matching
                    // below only needs the extracted LinkInfo list; Close exceptions are
                    // swallowed.
                    if (closeWithPDI)
                        pdi.Close();
                }
                catch { }

                // Every extracted link is cached so that later checks on this file reuse it.
                AddFileToCachedBookmarkList(fullPDF_filename);
                foreach (LinkInfo info in linkInfo)
                {
                    UpdateCachedBookmarkList(fullPDF_filename, info);
                }
            }


            // ***************************************
            // report findings
            // ***************************************
            XmlDocument allFindings = new XmlDocument();
            allFindings.AppendChild(ZALVAVIA.Automator.Globals.XmlHelper.Child(allFindings, "root", ""));
            // Unlike FindBookmarks, entries are not deduplicated by ID, so repeated entries for
            // one bookmark can each produce a finding.
            foreach (LinkInfo li in linkInfo)
            {
                // Links without an Action never match, even with "*".
                bool isMatch = false;
                if (!string.IsNullOrEmpty(li.Action))
                {
                    // An invalid expression makes Regex.IsMatch throw. The exception is logged and
                    // the link is treated as not matching, which repeats for every link.
                    try
                    {
                        if (actionTypes.Equals("*"))
                        {
                            isMatch = true;
                        }
                        else if (Regex.IsMatch(li.Action, actionTypes, RegexOptions.IgnoreCase))
                        {
                            isMatch = true;
                        }
                    }
                    catch (Exception ex)
                    {
                        Logger.Error(ex.Message, ex);
                    }
                }

                if (isMatch)
                {

                    // Example: with search_javascript_for "print", a link whose action matched is
                    // reported only if its JSCode contains "print" with that exact case.
                    if (string.IsNullOrEmpty(searchJavascript) || (!string.IsNullOrEmpty(li.JSCode) && li.JSCode.Contains(searchJavascript)))
                    {
						if (!hideFindings)
							Extension.Finding(activity, activityID, "Bookmarks with specified action type(s)", false, fullPDF_filename, li.Name, li.Action);

                        if (!string.IsNullOrEmpty(saveResultTo))
                            AddLinkToVar(allFindings, li, true);
                    }
                }
            }

            // Same two-variable layout as the other checks.
            if (!string.IsNullOrEmpty(saveResultTo))
            {
                Extension.SetVariable(saveResultTo, saveResultTo + "_");
                Extension.SetVariable(saveResultTo + "_", allFindings.OuterXml);
            }

            //close (if this is not the first extension doing this)
            try
            {
                // Exceptions from Close are ignored.
                if (closeWithPDI)
                    pdi.Close();
            }
            catch { } 

		}


		/// <summary>
		/// Totals bookmarks over all files processed so far, either as the overall "#" totals or as
		/// distinct links of one type. The cached totals of the pdfium extension are added in both
		/// cases. If the total exceeds the threshold, it is reported and stored.
		/// </summary>
		[Export("MethodExport")]
        [WorkflowExtensionExport(Id = "{5701F5F3-62D1-4B95-BB2A-2D6DE7B6BB12}", Category = "PDF", Subject = "Bookmarks", Check = "Bookmark totals", Parameters = "link_type,threshold,save_result_to,hide_findings", LicKey = "PDF")]
        public void CheckBookmarkTotalThresholds(IWorkflowActivity activity, Dictionary<string, ActionParam> modParams)
        {

            int activityID = Extension.GetActionParamsIndex(activity, modParams);
            Dictionary<string, ActionParam> actionParams = activity.Implementations[activityID].ActionParameters;

            // ***************************************
            // init variables
            // ***************************************

            string filterLinkType = Extension.GetParamResolved(P_LINK_TYPE, actionParams, modParams, false);
            // An empty or non-numeric threshold leaves threshold_E at -1 below.
            string threshold = Extension.GetParamResolved(P_THRESHOLD, actionParams, modParams, false);

            bool hideFindings = Misc.BoolFromString(Extension.GetParamResolved("hide_findings", actionParams, modParams, false, "false"));

            string saveTotalTo = Extension.GetParamResolved("save_result_to", actionParams, modParams, false, "");
            if (!string.IsNullOrEmpty(saveTotalTo))
                Extension.SetVariable(saveTotalTo, "0");

            // With -1 any total of 0 or more exceeds the threshold. For example, a total of 0
            // still gives a finding and is stored.
            int threshold_E = -1;

            if (Misc.IsNumeric(threshold))
                threshold_E = int.Parse(threshold);

            // ***************************************
            // totals in find mode
            // ***************************************

            LinkType linkType = LinkType.notset;
            // TryParse is case-sensitive. On failure it sets linkType to the enum's zero value, so
            // an unparsable name leads to the totals branch only if that value is notset.
            Enum.TryParse(filterLinkType, out linkType);

            //baseline warning
            if (_runtimeData.Get<bool>("r_baseline_optimization_enabled", false) && _runtimeData.Get<XmlDocument>("r_baseline_optimization_previous_cache", null) != null)
            {
                if (!hideFindings)
					Extension.Info(activity, activityID, null, "Attention!", true, I18N.AddWrapper("i18n_txt_rpt_baseline_note"));
            }

            long count = 0;
            if (linkType.Equals(LinkType.notset))
            {
                // Uses the first value of the "#" entry from both extensions; an empty array
                // throws and is only logged.
                try
                {
                    long total = 0;
                    if (_linkTotals != null && _linkTotals.ContainsKey("#"))
                        total = _linkTotals["#"][0];

                    if (_pdfiumExtension != null && _pdfiumExtension._linkTotals != null && _pdfiumExtension._linkTotals.ContainsKey("#"))
                        total += _pdfiumExtension._linkTotals["#"][0];

                    // When the total does not exceed the threshold, the result variable keeps the
                    // "0" set above.
                    if (total > threshold_E)
                    {
                        //fire action when total exceeds threshold (maybe eg.: not save to DB when report only wants to show malicious files)
                        if (!hideFindings)
							Extension.Finding(activity, activityID, I18N.AddWrapper("i18n_txt_rpt_pdf_total") , false, total.ToString());

						if (!string.IsNullOrEmpty(saveTotalTo))
                            Extension.SetVariable(saveTotalTo, total.ToString());
					}
                }
                catch (Exception ex)
                {
                    Logger.Error("Error getting bookmark totals", ex);
                }
            }
            else
            {
                count = 0;
                // IDs are deduplicated per file only. For example, ID 3 in two files with a
                // matching type counts 2, while ID 3 listed twice in one file counts 1.
                foreach (KeyValuePair<string, List<LinkInfo>> kvp in _listBookmarks)
                {
                    List<int> processedIndex = new List<int>();
                    foreach (LinkInfo info in kvp.Value)
                    {
                        if ((info.LinkType & linkType) != 0)
                        {
                            if (!processedIndex.Contains(info.ID))
                            {
                                count++;
                                processedIndex.Add(info.ID);
                            }
                        }
                    }

                }

                // The pdfium extension's cache is added the same way when it exists.
                if (_pdfiumExtension._listBookmarks != null)
                {
                    foreach (KeyValuePair<string, List<LinkInfo>> kvp in _pdfiumExtension._listBookmarks)
                    {
                        List<int> processedIndex = new List<int>();
                        foreach (LinkInfo info in kvp.Value)
                        {
                            if ((info.LinkType & linkType) != 0)
                            {
                                if (!processedIndex.Contains(info.ID))
                                {
                                    count++;
                                    processedIndex.Add(info.ID);
                                }
                            }
                        }

                    }
                }

                // The comparison is strict, so a count equal to the threshold gives no finding and
                // leaves the result at "0".
                if (count > threshold_E)
                {
                    if (!hideFindings)
						Extension.Finding(activity, activityID, I18N.AddWrapper("i18n_txt_rpt_pdf_total"), false, count.ToString());

					if (!string.IsNullOrEmpty(saveTotalTo))
                        Extension.SetVariable(saveTotalTo, count.ToString());

				}
            }
        }
    }
}
