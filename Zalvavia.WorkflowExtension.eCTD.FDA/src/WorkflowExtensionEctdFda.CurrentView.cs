/*
 * Builds a current view of an eCTD application in a caller-owned XmlDocument by replaying one
 * sequence's index.xml leaves onto it, then enriching documents with study data from the study
 * tagging files (STFs) that sequence carries. ProcessSequence is the entry point: it applies each
 * selected leaf through UpdateCurrentView, which adds, removes or rewrites document elements
 * according to the leaf's operation attribute. It collects the leaves that IsStf recognises and
 * maps leaf IDs to hrefs, then hands each STF to ProcessStf. Documents are keyed by sequence and
 * ID, so a reference to an earlier sequence only finds its target if that sequence was replayed
 * first.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using Zalvavia.Workflow.Backbones;
using Zalvavia.Workflow.Common;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;
using Microsoft.Extensions.Logging;

namespace Zalvavia.Workflow.Extension.eCTD.FDA
{
    public sealed partial class WorkflowExtensionEctdFda
    {
        /// <summary>
        /// Verarbeitet eine Sequenz und aktualisiert den currentview
        /// </summary>
        internal static void ProcessSequence(IWorkflowAction action, IWorkflowEngine engine, IBackboneManager backboneManager, ILogger logger, string appPath, string seqNo, string xPath, XmlDocument xCurrentView, bool parseDtd, string fileTypes)
        {
            // The sequence's backbone is read from <appPath>/<seqNo>/index.xml, e.g.
            // app/0003/index.xml; a missing document or namespace manager is logged and ends
            // processing of this sequence.
            string appPathSequence = Path.Combine(appPath, seqNo, @"index.xml");
            XmlDocument xmlDocument = engine.GetXmlDocument(appPathSequence, parseDtd);
            XmlNamespaceManager nsmgr = engine.GetXmlNameSpaceManager(appPathSequence, parseDtd);
            if (xmlDocument == null || nsmgr == null)
            {
                logger.LogError("Error processing sequence " + appPath + Path.DirectorySeparatorChar + seqNo);
                return;
            }
            // Keys are STF paths returned by UpdateCurrentView; empty or null results are skipped
            // and a path seen twice keeps its first leaf, so each STF is processed once per
            // sequence.
            Dictionary<string, XmlNode> stfsInSequence = new Dictionary<string, XmlNode>();
            foreach (XmlNode nLeaf in (xmlDocument.SelectNodes(xPath, nsmgr)))
            {
                string stfInSequence = UpdateCurrentView(engine, action, backboneManager, xCurrentView, appPath, seqNo, nsmgr, nLeaf, fileTypes);
                if (!string.IsNullOrEmpty(stfInSequence) && !stfsInSequence.ContainsKey(stfInSequence))
                    stfsInSequence.Add(stfInSequence, nLeaf);
            }
            // Maps every leaf ID in the whole index to its xlink:href, so STF references can
            // resolve even to leaves outside the xPath selection. Leaves without an href are
            // skipped; a leaf lacking an ID or repeating one throws inside the try and is dropped,
            // so the first occurrence wins.
            Dictionary<string, string> id2Href = new Dictionary<string, string>();
            // put all leaf IDs into a dictionary
            foreach (XmlNode node in xmlDocument.SelectNodes("//leaf", nsmgr))
            {
                try
                {
                    if (node.Attributes["xlink:href"] == null)
                        continue;
                    id2Href.Add(node.Attributes["ID"].Value, node.Attributes["xlink:href"].Value);
                }
                catch { }
            }

            // STFs run only after every selected leaf has been applied, because ProcessStf looks
            // up this sequence's documents in the current view.
            foreach (KeyValuePair<string, XmlNode> stf in stfsInSequence)
            {
                // The progress text is best effort: a leaf without a title element throws here and
                // only skips the update, not the STF.
                try
                {
                    engine.SetProgressText(action, new Progress()
                    {
                        Message = "Calculating current view, sequence " + seqNo + " / " + stf.Value.SelectSingleNode("title").InnerText
                    });
                }
                catch { }
                ProcessStf(action, engine, backboneManager, logger, xCurrentView, appPath, seqNo, id2Href, xmlDocument, stf.Value, nsmgr, stf.Key, fileTypes);
            }
        }

        /// <summary>
        /// aktualisiert den currentview um die eintraege einer sequence
        /// </summary>
        /// <returns>den wert des stf bzw. aktuell bearbeiteten dokuments falls es ein STF ist</returns>
        private static string UpdateCurrentView(IWorkflowEngine engine, IWorkflowAction action, IBackboneManager backboneManager, XmlDocument xCurrentView, string appPath, string seqNo, XmlNamespaceManager nsmgr, XmlNode nLeaf, string fileTypes)
        {
            // The leaf's operation and its href, resolved against the sequence folder, decide the
            // outcome. The result is "" when the leaf is filtered out, null when a delete cannot
            // find its target sequence or the file is not an STF, and the full path when the file
            // is an STF.
            string operation = XmlHelper.GetXmlValue(nLeaf, "@operation", nsmgr, "");
            string leafFilePath = backboneManager.BuildFullPath(Path.Combine(appPath, seqNo), XmlHelper.GetXmlValue(nLeaf, "@xlink:href", nsmgr, ""));
            bool isContainedFileType = false;

            // fileTypes is a comma-separated list of suffixes, e.g. ".pdf,.xml"; a leaf passes if
            // its path ends with one of them ignoring case, and a delete passes whatever its path.
            // An empty list lets nothing through, not even deletes, since the loop body never
            // runs.
            foreach (string fileType in fileTypes.Split(',', StringSplitOptions.RemoveEmptyEntries))
            {
                if (leafFilePath.EndsWith(fileType, StringComparison.CurrentCultureIgnoreCase) || operation.Equals("delete"))
                {
                    isContainedFileType = true;
                    break;
                }
            }
            if (!isContainedFileType)
                return "";
            string title = XmlHelper.GetXmlValue(nLeaf, "title", nsmgr, "");
            // A new leaf appends a document carrying file_path, lower-cased file name, title, the
            // sequence that introduced it and the leaf ID; sequence plus ID is the key that later
            // sequences use to find it.
            if (operation.Equals("new"))
            {
                //document with empty elements and set documentfile, title, sequence and id values of file
                XmlNode documentNode = xCurrentView.DocumentElement.AppendChild(XmlHelper.Child(xCurrentView, "document", ""));
                documentNode.AppendChild(XmlHelper.Child(xCurrentView, "file_path", leafFilePath));
                documentNode.AppendChild(XmlHelper.Child(xCurrentView, "file", new FileInfo(leafFilePath).Name.ToLower()));
                documentNode.AppendChild(XmlHelper.Child(xCurrentView, "title", title));
                documentNode.AppendChild(XmlHelper.Child(xCurrentView, "sequence", seqNo));
                documentNode.AppendChild(XmlHelper.Child(xCurrentView, "id", XmlHelper.GetXmlValue(nLeaf, "@ID", "")));
            }

            else if (operation.Equals("delete"))
            {
                // get the sequence and id values:
                string refAttributeValue = XmlHelper.GetXmlValue(nLeaf, "@modified-file", nsmgr, "");
                // attribute xlink:href="m5/datasets/swd/tables/w054317/t_w054317_results_serum_trough_r14-0049_vs_cipro_30wks.xpt#r14-049"
                string referencedIndexName = backboneManager.ResolveIndexReference(refAttributeValue, backboneManager.GetIndexFileFromBackboneKeyOrFile(action, "ich_"));
                // The sequence number is derived from the resolved index path; if that throws or
                // yields nothing, the delete returns null and leaves the view untouched.
                string seqOfModifiedNumber = "";
                try
                {
                    seqOfModifiedNumber = Zalvavia.Workflow.Common.IO.GetSequenceFromFilePath(engine, referencedIndexName);
                }
                catch { } // NOP, there's no valid sequence passed
                if (string.IsNullOrEmpty(seqOfModifiedNumber))
                {
                    return null;
                }
                // The ID is the part after '#'; with no '#', IndexOf gives -1 and Substring(0)
                // keeps the whole reference. The matching document of that sequence is removed if
                // present, and a missing one is ignored.
                string idValue = refAttributeValue.Substring(refAttributeValue.IndexOf("#") + 1);
                // get the leaf node of the modified file in the currentview
                XmlNode docCurrentViewNode = xCurrentView.SelectSingleNode("//document[sequence='" + seqOfModifiedNumber + "'][id='" + idValue + "']");
                // remove the node
                if (docCurrentViewNode != null)
                {
                    docCurrentViewNode.ParentNode.RemoveChild(docCurrentViewNode);
                }
            }

            else if (operation.Equals("replace") || operation.Equals("append"))
            {
                // get the sequence and id values:
                string refAttributeValue = XmlHelper.GetXmlValue(nLeaf, "@modified-file", nsmgr, "");
                // attribute xlink:href="m5/datasets/swd/tables/w054317/t_w054317_results_serum_trough_r14-0049_vs_cipro_30wks.xpt#r14-049"
                string referencedIndexName = backboneManager.ResolveIndexReference(refAttributeValue, backboneManager.GetIndexFileFromBackboneKeyOrFile(action, "ich_"));
                // Reference resolution matches the delete branch, but a missing sequence does not
                // end the call: the lookup is skipped and the leaf is added as a flagged document.
                string seqOfModifiedNumber = "";
                try
                {
                    seqOfModifiedNumber = Zalvavia.Workflow.Common.IO.GetSequenceFromFilePath(engine, referencedIndexName);
                }
                catch { } // NOP, there's no valid sequence passed
                string idValue = refAttributeValue.Substring(refAttributeValue.IndexOf("#") + 1);
                // get the leaf node of the modified file in the currentview
                XmlNode docCurrentViewNode = null;
                if (!string.IsNullOrEmpty(seqOfModifiedNumber))
                {
                    docCurrentViewNode = xCurrentView.SelectSingleNode("//document[sequence='" + seqOfModifiedNumber + "'][id='" + idValue + "']");
                }
                // A found document is rewritten in place to the new file, title, sequence and ID,
                // so it keeps its position and any study children added earlier; later sequences
                // must then reference it by this sequence and the new ID.
                if (docCurrentViewNode != null)
                {
                    //document with empty elements and set documentfile, title, sequence and id values of file
                    docCurrentViewNode.SelectSingleNode("title").InnerText = title;
                    docCurrentViewNode.SelectSingleNode("file_path").InnerText = leafFilePath;
                    docCurrentViewNode.SelectSingleNode("file").InnerText = new FileInfo(leafFilePath).Name.ToLower();
                    docCurrentViewNode.SelectSingleNode("sequence").InnerText = seqNo;
                    docCurrentViewNode.SelectSingleNode("id").InnerText = XmlHelper.GetXmlValue(nLeaf, "@ID", "");
                }
                else
                {
                    // When the target is not in the view, the leaf is still added as a document,
                    // marked with an error element: ERR001 for append, ERR002 for replace.
                    XmlNode documentNode = xCurrentView.DocumentElement.AppendChild(XmlHelper.Child(xCurrentView, "document", ""));
                    documentNode.AppendChild(XmlHelper.Child(xCurrentView, "file_path", leafFilePath));
                    documentNode.AppendChild(XmlHelper.Child(xCurrentView, "file", new FileInfo(leafFilePath).Name.ToLower()));
                    documentNode.AppendChild(XmlHelper.Child(xCurrentView, "title", title));
                    documentNode.AppendChild(XmlHelper.Child(xCurrentView, "sequence", seqNo));
                    documentNode.AppendChild(XmlHelper.Child(xCurrentView, "id", XmlHelper.GetXmlValue(nLeaf, "@ID", "")));
                    documentNode.AppendChild(XmlHelper.Child(xCurrentView, "error", operation.Equals("append") ? "ERR001" : "ERR002"));
                }
            }
            // Every branch that did not return early reaches this check, including delete, so only
            // STF files are reported back to ProcessSequence.
            if (IsStf(leafFilePath))
                return leafFilePath;
            return null;
        }

        /// <summary>
        /// The file must exist. A non-XML path whose string begins with "stf", ignoring case,
        /// counts as an STF without being read, and any other non-XML file does not. An XML file is
        /// loaded and counts when its root element name contains "ectd:study". Any load or parse
        /// error yields false.
        /// </summary>
        private static bool IsStf(string contentFile)
        {
            if (!File.Exists(contentFile))
                return false;
            try
            {
                // current philosophy is that if something contains st* but is not .xml it is surely am STF
                if (!contentFile.EndsWith(".xml", StringComparison.InvariantCultureIgnoreCase) && contentFile.StartsWith("stf", StringComparison.InvariantCultureIgnoreCase))
                    return true;
                if (!contentFile.EndsWith(".xml", StringComparison.InvariantCultureIgnoreCase))
                    return false;
                XmlDocument xStf = new XmlDocument();
                xStf.Load(contentFile);
                return xStf.DocumentElement.Name.Contains("ectd:study");
            }
            catch { }
            return false;
        }

        /// <summary>
        /// aktualisiert den currentview gemäß des übergebenen stf-wertes
        /// </summary>
        private static void ProcessStf(IWorkflowAction action, IWorkflowEngine engine, IBackboneManager backboneManager, ILogger logger, XmlDocument xCurrentView, string appPath, string seqNo, Dictionary<string, string> id2Href, XmlDocument xIndex, XmlNode nLeafStf, XmlNamespaceManager nsmgr, string stf, string fileTypes)
        {
            // The STF is loaded with its own namespace manager; a file that cannot be loaded is
            // logged and skipped, leaving the current view unchanged.
            logger.LogInformation("Processing " + stf);
            // process stf
            XmlDocument xStf;
            XmlNamespaceManager stfnsmgr;
            try
            {
                xStf = new XmlDocument();
                xStf.Load(stf);
                stfnsmgr = new XmlNamespaceManager(xStf.NameTable);
                Zalvavia.Workflow.Common.XmlHelper.SetNamespaces(stfnsmgr, xStf);
            }
            catch (Exception x)
            {
                logger.LogError("Could not load " + stf, x);
                return;
            }
            // The section is the nearest ancestor of the STF leaf whose element name starts with
            // "m"; if there is none, the walk ends at null.
            XmlNode nSection = nLeafStf.ParentNode;
            while (nSection != null && !nSection.Name.StartsWith("m"))
            {
                nSection = nSection.ParentNode;
            }
            // The study identifier comes from study-identifier/study-id, falling back to
            // document-identifier/doc-id when that is empty.
            string strSectionStudyID = Zalvavia.Workflow.Common.XmlHelper.GetXmlValue(xStf.DocumentElement, "study-identifier/study-id", stfnsmgr);
            if (string.IsNullOrEmpty(strSectionStudyID))
            {
                strSectionStudyID = Zalvavia.Workflow.Common.XmlHelper.GetXmlValue(xStf.DocumentElement, "document-identifier/doc-id", stfnsmgr);
            }
            //check current view for document and if it exists set stf and study values
            XmlNode nDocCurrent = xCurrentView.SelectSingleNode("//document[id='" + Zalvavia.Workflow.Common.XmlHelper.GetXmlValue(nLeafStf, "@ID", "") + "'][sequence='" + seqNo + "']");
            if (nDocCurrent != null)
            {
                // --------------------------------------------
                XmlNode xStudyNode = nDocCurrent.SelectSingleNode("study-id");
                if (xStudyNode == null)
                {
                    nDocCurrent.AppendChild(Zalvavia.Workflow.Common.XmlHelper.Child(xCurrentView, "study-id", strSectionStudyID));
                }
                else
                {
                    xStudyNode.InnerText = strSectionStudyID;
                }
                if (nDocCurrent.SelectSingleNode("section") == null)
                {
                    nDocCurrent.AppendChild(Zalvavia.Workflow.Common.XmlHelper.Child(xCurrentView, "section", nSection.Name));
                }
                if (nDocCurrent.SelectSingleNode("stf") == null)
                {
                    nDocCurrent.AppendChild(Zalvavia.Workflow.Common.XmlHelper.Child(xCurrentView, "stf", stf));
                }
            }
            // --------------------------------------------


            if (engine.GetVariable<bool>("r_us_ectd_current_view_mode_stf_only", false))
                return;

            // Progress is reported only for STFs with more than 100 doc-content entries, and then
            // once every 31 entries: the counter is incremented before the > 30 test and reset to
            // 0. With 250 entries, updates appear at 31, 62, 93 and so on up to 248.
            int numCount = xStf.SelectNodes("//doc-content").Count;
            int currentViewListCount = 0;
            int numCountTotal = 0;

            foreach (XmlNode nDocContent in xStf.SelectNodes("//doc-content"))
            {
                if (numCount > 100)
                {
                    currentViewListCount++;
                    numCountTotal++;
                    if (currentViewListCount > 30)
                    {
                        engine.SetProgressText(action, new Progress()
                        {
                            Message = strSectionStudyID + " " + numCountTotal.ToString() + "/" + numCount.ToString(),
                            Current = numCountTotal,
                            Total = numCount
                        });

                        currentViewListCount = 0;
                    }
                }

                // Get attribute value
                string hrefValue = Zalvavia.Workflow.Common.XmlHelper.GetXmlValue(nDocContent, "@xlink:href", stfnsmgr);
                // Each doc-content's xlink:href is resolved through the leaf-ID map relative to
                // the STF; if that yields null, a property named leaf-id is tried instead, and a
                // reference still unresolved is logged and skipped.
                string contentFile = backboneManager.ResolveIndexReference(hrefValue, id2Href, stf);
                if (contentFile == null)
                {
                    // try this for ich-eu compatibility
                    hrefValue = Zalvavia.Workflow.Common.XmlHelper.GetXmlValue(nDocContent, "property[@name='leaf-id']", stfnsmgr);
                    contentFile = backboneManager.ResolveIndexReference(hrefValue, id2Href, stf);
                }
                if (string.IsNullOrEmpty(contentFile))
                {
                    logger.LogError("Could not resolve: " + hrefValue);
                    continue;
                }
                // Content files outside the fileTypes filter are ignored, and so are files from
                // which no sequence number can be derived.
                string[] fileTypesArray = fileTypes.Split(',', StringSplitOptions.RemoveEmptyEntries);
                if (fileTypesArray.Any(fileType => contentFile.EndsWith(fileType, StringComparison.CurrentCultureIgnoreCase)))
                {
                    string seq = "";
                    try
                    {
                        seq = Zalvavia.Workflow.Common.IO.GetSequenceFromFilePath(engine, contentFile);
                    }
                    catch { } // NOP, there's no valid sequence passed

                    if (!string.IsNullOrEmpty(seq))
                    {
                        // die Dateien wurden an der Stelle bereits gar nicht in den Zeitstrahl mit aufgenommen, weil sie nicht verlinkt waren.
                        string targetFileLeafID = hrefValue.Substring(hrefValue.IndexOf("#") + 1);
                        // The referenced document is looked up among documents of the current
                        // sequence only, using the ID after '#', or the whole href when it has
                        // none.
                        XmlNode dDoc = null;
                        dDoc = xCurrentView.SelectSingleNode("//document[id='" + targetFileLeafID + "'][sequence='" + seqNo + "']");

                        // If no such document exists, the leaf is looked up in this sequence's
                        // index and replayed through UpdateCurrentView so it enters the view. The
                        // view is searched again only when
                        // r_us_ectd_allow_crossrefs_from_uncovered_sections is true; otherwise
                        // this entry gets no study. A leaf missing from the index is logged and
                        // skipped.
                        if (dDoc == null)
                        {
                            // versuch einer synthesis:
                            XmlNode nLeafFollowUpFile = xIndex.SelectSingleNode("//leaf[@ID='" + targetFileLeafID + "']", nsmgr);
                            if (nLeafFollowUpFile != null)
                            {
                                UpdateCurrentView(engine, action, backboneManager, xCurrentView, appPath, seqNo, nsmgr, nLeafFollowUpFile, fileTypes);
                                // und nochmal check
                                if (engine.GetVariable<bool>("r_us_ectd_allow_crossrefs_from_uncovered_sections", false))
                                {
                                    // wir suchen wirklich noch mal, weil eine operation=delete gar nichts in den currentview eingetragen hat
                                    dDoc = xCurrentView.SelectSingleNode("//document[id='" + targetFileLeafID + "'][sequence='" + seqNo + "']");
                                }
                            }
                            else
                            {
                                // erneuter fehler, jetzt ist wirklich nichts zu machen :-(
                                logger.LogError("Could not find leaf referenced from STF: " + hrefValue);
                                continue;
                            }
                        }

                        if (dDoc != null)
                        {
                            // A document may hold several study children; one is reused when it
                            // has the same section and a study-id that is equal ignoring case, so
                            // reprocessing an STF updates rather than duplicates.
                            XmlNode nStudyCurrent = null;
                            // see if study already exists under this document
                            foreach (XmlNode nStudy in dDoc.SelectNodes("study[section='" + nSection.Name + "']"))
                            {
                                if (nStudy.SelectSingleNode("study-id").InnerText.Equals(strSectionStudyID, StringComparison.CurrentCultureIgnoreCase))
                                {
                                    nStudyCurrent = nStudy;
                                    break;
                                }
                            }
                            // A new study records study-id, section, the doc-content's file-tag
                            // name and the STF path.
                            if (nStudyCurrent == null)
                            {
                                nStudyCurrent = dDoc.AppendChild(XmlHelper.Child(xCurrentView, "study", ""));
                                nStudyCurrent.AppendChild(XmlHelper.Child(xCurrentView, "study-id", strSectionStudyID));
                                nStudyCurrent.AppendChild(XmlHelper.Child(xCurrentView, "section", nSection.Name));
                                nStudyCurrent.AppendChild(XmlHelper.Child(xCurrentView, "file-tag", XmlHelper.GetXmlValue(nDocContent, "file-tag/@name", stfnsmgr, "")));
                                nStudyCurrent.AppendChild(XmlHelper.Child(xCurrentView, "stf", stf));
                            }
                            else
                            {
                                // correct errors in Fehlerliste xsl-zugriff
                                try
                                {
                                    nStudyCurrent.SelectSingleNode("stf").InnerText = stf;
                                }
                                catch { } // NOP
                                try
                                {
                                    nStudyCurrent.SelectSingleNode("file-tag").InnerText = XmlHelper.GetXmlValue(nDocContent, "file-tag/@name", stfnsmgr, "");
                                }
                                catch { } // NOP
                                try
                                {
                                    nStudyCurrent.SelectSingleNode("study-id").InnerText = strSectionStudyID;
                                }
                                catch { } // NOP
                            }
                        }
                    }
                }
            }
        }
    }
}
