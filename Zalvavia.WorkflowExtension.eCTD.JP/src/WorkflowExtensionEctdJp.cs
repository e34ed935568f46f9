using System;
using System.Collections.Generic;
using System.Xml;
using Zalvavia.Workflow.Backbones;
using Zalvavia.Workflow.Common;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.DependencyInjection;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1.Utilities;

namespace Zalvavia.Workflow.Extension.eCTD.JP
{
    /// <summary>
    /// Offers checks / actions for the JP backbone
    /// </summary>
    public sealed class WorkflowExtensionEctdJp : IWorkflowExtension, IDisposable
    {
        /// <summary>
        /// Xpath expression to get the top level content element in Xml files
        /// </summary>
        internal static string XPathContent { get; set; }
        /// <summary>
        /// Xpath expression to get leaves in Xml files
        /// </summary>
        internal static string XPathLeaf { get; set; }
        /// <summary>
        /// Xpath expression to get a href element
        /// </summary>
        internal static string XPathHref { get; set; }
        /// <summary>
        /// Xpath expression to get a checksum element
        /// </summary>
        internal static string XPathChecksum { get; set; }
        /// <summary>
        /// Xpath expression to get a checksum type element
        /// </summary>
        internal static string XPathChecksumType { get; set; }
        /// <summary>
        /// Xpath expression to get an operation element
        /// </summary>
        internal static string XPathOperation { get; set; }
        /// <summary>
        /// Xpath expression to get a modified-file element
        /// </summary>
        internal static string XPathModFile { get; set; }

        /// <summary>
        /// Loads the Xpath-Definitions from profile unto local class variables
        /// </summary>
        internal static bool GetXPathDefinitions(IWorkflowEngine engine, string backboneKey)
        {
            // Each definition is loaded in its own try, so one missing entry still lets the others
            // load; any failure makes the result false.
            bool bReturn = true;
            IReadOnlyDictionary<string, IBackboneDefinition> backboneDefinitions = engine.Profile.GetBackboneDefinitions();
            try
            {
                // An unknown backbone key throws KeyNotFoundException here and in every block
                // below, so the result is false and the properties keep their previous values.
                XPathContent = backboneDefinitions[backboneKey].ContentXPath;
            }
            catch
            {
                bReturn = false;
            }
            try
            {
                XPathChecksum = backboneDefinitions[backboneKey].ChecksumXPath;
            }
            catch
            {
                bReturn = false;
            }
            try
            {
                XPathChecksumType = backboneDefinitions[backboneKey].ChecksumTypeXPath;
            }
            catch
            {
                bReturn = false;
            }
            try
            {
                XPathOperation = backboneDefinitions[backboneKey].OperationXPath;
            }
            catch
            {
                bReturn = false;
            }
            try
            {
                XPathHref = backboneDefinitions[backboneKey].HREFXPath;
            }
            catch
            {
                bReturn = false;
            }
            try
            {
                XPathModFile = backboneDefinitions[backboneKey].ModifiedFileXPath;
            }
            catch
            {
                bReturn = false;
            }
            try
            {
                XPathLeaf = backboneDefinitions[backboneKey].LeafXPath;
            }
            catch
            {
                bReturn = false;
            }
            return bReturn;
        }

        /// <summary>
        /// Get a Description of the leaf containing ID, href, operation, title
        /// </summary>
        internal static string GetLeafDescriptionJp(XmlNode leaf, XmlNamespaceManager xmlNsmgr)
        {
            // Only non-empty parts are added, each as name=[value] followed by a space; e.g. ID
            // "a1" and title "T" give "ID=[a1] Title=[T]".
            string sReturn = "";
            string id = XmlHelper.ValueFromNode<string>(leaf.SelectSingleNode("@ID", xmlNsmgr));
            string href = XmlHelper.ValueFromNode<string>(leaf.SelectSingleNode(XPathHref, xmlNsmgr));
            string operation = XmlHelper.ValueFromNode<string>(leaf.SelectSingleNode(XPathOperation, xmlNsmgr));
            // The title path is fixed to the "jp" prefix, so it needs a namespace manager that
            // defines "jp".
            string title = XmlHelper.ValueFromNode<string>(leaf.SelectSingleNode("jp:title", xmlNsmgr));

            if (!string.IsNullOrEmpty(id))
            {
                sReturn = sReturn + "ID=[" + id + "] ";
            }
            if (!string.IsNullOrEmpty(href))
            {
                sReturn = sReturn + "xlink:href=[" + href + "] ";
            }
            if (!string.IsNullOrEmpty(operation))
            {
                sReturn = sReturn + "operation=[" + operation + "] ";
            }
            if (!string.IsNullOrEmpty(title))
            {
                sReturn = sReturn + "Title=[" + title + "]";
            }

            return sReturn;
        }

        /// <summary>
        /// add a finding to the log. If past findings are suppressed, the finding is only added
        /// when the subject text contains the current sequence path ("r_sequence_path").
        /// </summary>
        internal static void AddFindingCumulativeJp(IWorkflowEngine engine, IWorkflowAction action, bool suppressPastFindings, string subjectDetailsText, bool overrideActivitySubject,
            params string[] findingItems)
        {
            if (!suppressPastFindings)
            {
                engine.Reporting.AddFinding(action, null, null,
                    subjectDetailsText,
                    overrideActivitySubject, false, false, findingItems);
            }
            else
            {
                // The "??" default applies when the variable is unset, so past findings are
                // dropped unless the subject text contains "??".
                string currentSequence = engine.GetVariable<string>("r_sequence_path", "??");
                // The match is a case-insensitive substring test on the subject text, not a path
                // comparison.
                if (subjectDetailsText.Contains(currentSequence, StringComparison.InvariantCultureIgnoreCase))
                {
                    engine.Reporting.AddFinding(action, null, null,
                        subjectDetailsText,
                        overrideActivitySubject, false, false, findingItems);
                }
            }
        }

        #region IWorkflowExtension

        internal static Dictionary<string, PropertiesLCM> DictLifeCycleDocumentList;

        private ServiceProvider _serviceProvider;

        /// <summary>
        /// Builds a private container holding the engine, lock provider, backbone manager and
        /// logging, and returns every action found in this assembly.
        /// </summary>
        public IEnumerable<IWorkflowExtensionAction> Initialize(IWorkflowEngine engine, ILockProvider lockProvider, ILoggerFactory loggerFactory)
        {
            var serviceCollection = new ServiceCollection();

            serviceCollection.AddSingleton(engine);
            serviceCollection.AddSingleton(lockProvider);
            serviceCollection.AddSingleton<IBackboneManager, BackboneManager>();

            serviceCollection.AddSingleton(loggerFactory);
            serviceCollection.AddLogging();

            serviceCollection.AddWorkflowActions(typeof(WorkflowExtensionEctdJp).Assembly);

            _serviceProvider = serviceCollection.BuildServiceProvider();

            // The returned actions are resolved from this provider, so they depend on it until
            // Dispose.
            return _serviceProvider.GetServices<IWorkflowExtensionAction>();
        }

        public void Cleanup()
        {
        }

        /// <summary>
        /// Returns the maximum possible number of concurrently running threads.
        /// </summary>
        /// <returns>Max. no. of concurrent Threads handling the files (or -1)</returns>
        public int GetMaxThreads()
        {
            // Returns -1, as documented for the thread limit.
            return -1;
        }

        /// <summary>
        /// Called once for each new thread.
        /// </summary>
        public void InitializeThread(object param)
        {
        }

        /// <summary>
        /// Called once when a thread has finished.
        /// </summary>
        public void FinalizeThread(object param)
        {
        }

        public void Dispose()
        {
            _serviceProvider?.Dispose();
        }

        #endregion
    }
}
