/*
 * Checks whether one sequence's FDA regional file belongs to a given submission, handling two
 * regional layouts. For the newer layout the submission sequence number is compared directly. For
 * the older one, the application matching the current application number is found, copied into the
 * caller's xRegAct when its submission ID matches, and its sequence number compared.
 */
using System;
using System.IO;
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
        /// Verarbeitet den regional.file der Sequence auf eintrag
        /// </summary>
        /// <returns>returns true if current submissionid is found</returns>
        internal static bool ProcessRegActSequence(IWorkflowEngine engine, ILogger logger, string indexFile, bool parseDtd, string submissionId, XmlDocument xRegAct, string appNoCurrent)
        {
            try
            {
                XmlDocument xmlDocument = engine.GetXmlDocument(indexFile, parseDtd);
                XmlNamespaceManager nsmgr = engine.GetXmlNameSpaceManager(indexFile, parseDtd);

                if (nsmgr == null || xmlDocument == null)
                {
                    logger.LogError("Could not load file {0}", indexFile);
                    return false;
                }

                /* variable for 2.01+ dtd version (application attr is used) */
                bool isDtdV201Plus = false;
                // The newer layout applies when dtd-version contains "2.", e.g. "2.01", or when
                // the attribute is absent and the raw file text names us-regional-v2-01.dtd; that
                // second test reads the whole file again.
                XmlNode nApplicationNumberGrouped = xmlDocument.SelectSingleNode("//fda-regional:fda-regional/@dtd-version", nsmgr);
                /* fda-regional: dtd-version="2.0" */
                if (nApplicationNumberGrouped != null && nApplicationNumberGrouped.InnerText.Contains("2."))
                {
                    isDtdV201Plus = true;
                }
                // handle checker error in 2.01 that has no value for dtd-version. fda-regional is first node # 587902
                if (nApplicationNumberGrouped == null && File.ReadAllText(indexFile).Contains("us-regional-v2-01.dtd"))
                {
                    isDtdV201Plus = true;
                }

                if (isDtdV201Plus)
                {
                    // In the newer layout, a match adds only an empty startedIn201 marker under
                    // xRegAct's root, if it has one.
                    XmlNode seqNumReload = xmlDocument.SelectSingleNode("//admin/application-information/submission/sequence-number");
                    if (seqNumReload != null && seqNumReload.InnerText.Equals(submissionId))
                    {
                        xRegAct.DocumentElement?.AppendChild(Zalvavia.Workflow.Common.XmlHelper.Child(xRegAct, "startedIn201", ""));
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
                else
                {
                    // 2,00 dtd version with multiple neural applications in gruppierten sequenzen
                    // xml has application (nicht neural appl!) eingebettet, aber dann sequence-number wieder nur neural appl
                    XmlNode nRegAct = xmlDocument.SelectSingleNode("//application[contains('" + appNoCurrent + "',application-information/application-number)]");
                    // The contains() test picks the first application whose application-number is
                    // a substring of appNoCurrent; with no match the method returns false.
                    if (nRegAct != null)
                    {
                        // The deep copy replaces nRegAct, so the sequence-number test reads the
                        // same values either way.
                        if (nRegAct.SelectSingleNode("submission-information/submission-id").InnerText.Equals(submissionId))
                        {
                            nRegAct = xRegAct.ImportNode(nRegAct, true);
                            xRegAct.DocumentElement.AppendChild(nRegAct);
                        }
                        if (nRegAct.SelectSingleNode("submission-information/sequence-number").InnerText.Equals(submissionId))
                        {
                            return true;
                        }
                        else
                        {
                            return false;
                        }
                    }
                }
            }
            catch (Exception ex) { logger.LogError(ex, ex.Message); }
            // Load or XPath errors, including a missing submission-id or sequence-number element,
            // are logged and yield false.
            return false;
        }
    }
}
