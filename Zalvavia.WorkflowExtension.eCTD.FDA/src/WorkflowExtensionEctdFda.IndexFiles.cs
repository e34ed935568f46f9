/*
 * Locates the index file of the nearest earlier or later sequence of an application by probing
 * sequence numbers one at a time, and loads such a file as XML. Both searches use TryGetIndexFile,
 * which asks the backbone manager for the file of a four-digit number and otherwise looks the
 * number up in an optional repository document of grouped sequences. On success the found number
 * is written back through the ref parameter, so repeated calls can step through the sequences;
 * "-1" signals no match.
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
        /// Sucht die vorherige Folge/Sequenz
        /// </summary>
        /// <param name="currentSequence">aktuelle Folge</param>
        /// <param name="orgIndexFile">Dateiname der ersten Folge</param>
        /// <param name="appDirChild">Dateipfad applikationsordner</param>
        /// <param name="seqNoOrg">Sequenznummer für orgIndexFile</param>
        /// <returns>Returniert den Dateinamen der Folge/Sequenz</returns>
        internal static string GetPreviousIndexFile(IWorkflowEngine engine, IBackboneManager backboneManager, ref string currentSequence, string orgIndexFile, string appDirChild, string seqNoOrg, XmlDocument xRepositorySequences)
        {
            // The lower bound comes from r_app_sequence_initial (default "0000"). A non-numeric
            // current sequence returns "-1" at once, and an unparseable initial value leaves the
            // bound at 0.
            string initialSequence = engine.GetVariable("r_app_sequence_initial", "0000");

            if (!int.TryParse(currentSequence, out var actualSeq))
                return "-1";

            int.TryParse(initialSequence, out var initialSeq);
            // its possible that there is a branching view with 0001 specified while the main sequence is actually 0000
            if (initialSequence.Equals("0001") && File.Exists(backboneManager.GetSpecifiedIndexFile("0000", orgIndexFile, appDirChild, seqNoOrg)))
            {
                initialSeq = 0;
            }

            // wenn mehr applicationen vorhanden sind, gibt es
            // vermutlich eine gruppierung, daher gehen wir versuchsweise vor
            for (int i = actualSeq - 1; i >= initialSeq; --i)
            {
                // Probing runs downward from current-1 to the bound inclusive: current "0005" with
                // bound 2 tries 4, 3 and 2, returns the first hit and sets currentSequence to e.g.
                // "0003". When nothing is found, currentSequence is left unchanged.
                string applFile = TryGetIndexFile(engine, backboneManager, i, orgIndexFile, appDirChild, seqNoOrg, xRepositorySequences);
                if (!string.IsNullOrEmpty(applFile))
                {
                    currentSequence = i.ToString("0000");
                    return applFile;
                }
            }
            return "-1";
        }

        /// <summary>
        /// Versuch die nächste Folge/Sequenz zu ermitteln
        /// </summary>
        /// <param name="currentSequence">aktuelle Folge</param>
        /// <param name="orgIndexFile">Dateiname der ersten Folge</param>
        /// <param name="appDirChild">Dateipfad applikationsordner</param>
        /// <param name="seqNoOrg">Sequenznummer für orgIndexFile</param>
        /// <returns>Returniert den Dateinamen der Folge/Sequenz</returns>
        internal static string GetNextIndexFile(IWorkflowEngine engine, IBackboneManager backboneManager, ref string currentSequence, string orgIndexFile, string appDirChild, string seqNoOrg, XmlDocument xRepositorySequences)
        {
            if (!int.TryParse(currentSequence, out var actualSeq))
                return "-1";
            // Probing runs upward from current+1 through 9999, the largest four-digit number, e.g.
            // 7 is probed as "0007".
            for (int i = actualSeq + 1; i < 10000; i++)
            {
                string nextIndexFile = TryGetIndexFile(engine, backboneManager, i, orgIndexFile, appDirChild, seqNoOrg, xRepositorySequences);
                if (!string.IsNullOrEmpty(nextIndexFile))
                {
                    currentSequence = i.ToString("0000");
                    return nextIndexFile;
                }
            }
            return "-1";
        }

        private static string TryGetIndexFile(IWorkflowEngine engine, IBackboneManager backboneManager, int i, string orgIndexFile, string appDirChild, string seqNoOrg, XmlDocument xRepositorySequences)
        {
            string indexFile = backboneManager.GetSpecifiedIndexFile(i.ToString("0000"), orgIndexFile, appDirChild, seqNoOrg);

            // Only when the backbone manager finds nothing and a repository document is supplied
            // is a sequence element with exactly that text searched. Its grouped_folder attribute
            // yields <r_app_path_parent>/<grouped_folder>/m1/us/us-regional.xml, and a missing
            // attribute throws inside the try and leaves the result empty. The built path is
            // returned without an existence check.
            if (string.IsNullOrEmpty(indexFile) && xRepositorySequences != null)
            {
                // dann noch im Repository Repository nachschauen
                XmlNode nSeqRepo = xRepositorySequences.SelectSingleNode("//sequence[.='" + i.ToString("0000") + "']");
                if (nSeqRepo != null)
                {
                    try
                    {
                        string strGrouped = nSeqRepo.Attributes["grouped_folder"].Value;
                        if (!string.IsNullOrEmpty(strGrouped))
                        {
                            indexFile = Path.Combine(engine.GetVariable<string>("r_app_path_parent"), strGrouped, @"m1", @"us", @"us-regional.xml");
                        }
                    }
                    catch { }
                }
            }

            return indexFile;
        }

        /// <summary>
        /// versucht aus einem Dateinamen ein XMLDocument und ein Namespacemanager zu laden
        /// </summary>
        internal static (XmlDocument, XmlNamespaceManager) TryGetXmlDocumentAndNamespace(IWorkflowEngine engine, string previousIndexFile)
        {
            // The file is first loaded with DTD processing; if that throws, it is reloaded
            // ignoring the DTD, and if that also fails the document is null. Both attempts pass
            // the r_offline_validation flag and the DTD/UriMappings.xml file under the engine's
            // config path.
            XmlDocument xNext;
            XmlNamespaceManager nsMgrNext = null;

            try
            {
                xNext = XmlHelper.LoadXmlFile(previousIndexFile, DtdProcessing.Parse, engine.GetVariable<bool>("r_offline_validation", false), Path.Combine(engine.Config.ConfigPath, "DTD", "UriMappings.xml"));
                nsMgrNext = new XmlNamespaceManager(xNext.NameTable);
                Zalvavia.Workflow.Common.XmlHelper.SetNamespaces(nsMgrNext, xNext);
            }
            catch
            {
                try
                {
                    xNext = XmlHelper.LoadXmlFile(previousIndexFile, DtdProcessing.Ignore, engine.GetVariable<bool>("r_offline_validation", false), Path.Combine(engine.Config.ConfigPath, "DTD", "UriMappings.xml"));
                    nsMgrNext = new XmlNamespaceManager(xNext.NameTable);
                    Zalvavia.Workflow.Common.XmlHelper.SetNamespaces(nsMgrNext, xNext);
                }
                catch
                {
                    xNext = null;
                }
            }

            return (xNext, nsMgrNext);
        }
    }
}
