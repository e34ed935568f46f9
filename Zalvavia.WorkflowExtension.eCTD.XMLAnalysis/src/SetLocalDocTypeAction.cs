/*
 * Replaces the DOCTYPE of an XML file, reloads the result with DTD parsing, and stores the parsed
 * document, namespace manager and XPath navigator as workflow variables keyed to the original file
 * path. The file is parsed without its DTD, rebuilt as an XDocument and given the new document
 * type. It is then saved to a temporary copy in the report folder, and optionally to a second
 * path. That copy is reloaded and then deleted. Errors go through the engine's error handler with
 * the configured success, error and reporting settings.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;
using System.Xml.Linq;
using System.Xml.XPath;
using Zalvavia.Workflow.Backbones;
using Zalvavia.Workflow.Common;

namespace Zalvavia.Workflow.Extension.eCTD.XMLAnalysis
{
	public class SetLocalDocTypeAction : IWorkflowExtensionAction
	{
		private readonly IWorkflowEngine _engine;
		private readonly IBackboneManager _backboneManager;

		public IEnumerable<string> Parameters { get; } = new HashSet<string>()
		{
			ParameterNames.XmlFile,
			ParameterNames.ReportError,
			ParameterNames.SaveErrorTo,
			ParameterNames.Name,
			ParameterNames.PublicId,
			ParameterNames.SystemId,
			ParameterNames.InternalSubset,
			ParameterNames.SaveSuccessTo,
			ParameterNames.SaveXmlFileTo
		};

        public SetLocalDocTypeAction(IWorkflowEngine engine, IBackboneManager backboneManager)
        {
            _engine = engine;
            _backboneManager = backboneManager;
        }
		public string Id => ActionIds.SetLocalDoctype.ToString();
		public string Category => "eCTD";
		public string Subject => "XML Analysis";
		public string Name => "Set local DOCTYPE";
		public string LicenseKey => "eCTD";

		public void Execute(IWorkflowAction action, IActionParameters parameters)
		{
			string pFile = parameters.GetParameterResolved(ParameterNames.XmlFile, false, "");
			string pName = parameters.GetParameterResolved(ParameterNames.Name, false, "fda-regional:fda-regional");
			string pPublicId = parameters.GetParameterResolved(ParameterNames.PublicId, false, "");
			string pSystemId = parameters.GetParameterResolved(ParameterNames.SystemId, false, "SYSTEM http://www.accessdata.fda.gov/static/eCTD/us-regional-v3-3.dtd");
			string pInternalSubset = parameters.GetParameterResolved(ParameterNames.InternalSubset, false, "");
			bool pReportError = _engine.BoolFromString(parameters.GetParameterResolved(ParameterNames.ReportError, false, "false"));
			string pSaveErrorTo = parameters.GetParameterResolved(ParameterNames.SaveErrorTo, false, "");
			string pSaveXMLFileTo = parameters.GetParameterResolved(ParameterNames.SaveXmlFileTo, false, "");
			string pSaveSuccessTo = parameters.GetParameterResolved(ParameterNames.SaveSuccessTo, false, "");


			pFile = _backboneManager.GetIndexFileFromBackboneKeyOrFile(action, pFile);
			// The success variable is set to true before any work; both failure paths pass its
			// name to HandleError.
			if (!string.IsNullOrEmpty(pSaveSuccessTo))
			{
				_engine.SetVariable(pSaveSuccessTo, true);
			}

			if (string.IsNullOrEmpty(pFile))
			{
				_engine.HandleError(action, pSaveSuccessTo, pSaveErrorTo, pReportError, string.Empty, "Could not resolve backbone file");
				return;
			}

			try
			{
				XmlDocument xdoc = _engine.GetXmlDocument(pFile, false);
				// The parsed document is converted to an XDocument via its serialized text, so the
				// document type can be swapped with LINQ to XML.
				XDocument xdoc2 = XDocument.Parse(xdoc.OuterXml);

				// Parameter values equal to the literal string "null" mean leave out. For Name the
				// DOCTYPE is not touched at all; for PublicId and SystemId that identifier is
				// omitted.
				if (!pName.Equals("null"))
				{
					XDocumentType xDocType = new XDocumentType(pName, pPublicId.Equals("null") ? null : pPublicId,
						pSystemId.Equals("null") ? null : pSystemId, pInternalSubset);
					// Any existing DOCTYPE is removed first, and AddFirst then places the new one
					// as the document's first node.
					xdoc2.DocumentType?.Remove();
					xdoc2.AddFirst(xDocType);
				}

				// The temporary copy uses the source file's name inside the folder held in
				// r_report_path.
				string pOutputFile = Path.Combine(_engine.GetVariable<string>("r_report_path"), Path.GetFileName(pFile));
				xdoc2.Save(pOutputFile);

				if (!string.IsNullOrEmpty(pSaveXMLFileTo))
				{
					// This extra copy is kept; only the report-folder copy is deleted below.
					xdoc2.Save(pSaveXMLFileTo);
				}

				//Reload XML and delete it
				bool disableXmlCacheBefore = _engine.GetVariable<bool>("p_disable_xml_cache", false);
				_engine.SetVariable("p_disable_xml_cache", true);
				xdoc = _engine.GetXmlDocument(pOutputFile, true);

				XPathNavigator nav = _engine.GetXPathNavigator(pOutputFile, true);

				// The namespace manager is built from the reloaded document's name table and
				// filled from that document.
				XmlNamespaceManager nsmgr = new XmlNamespaceManager(xdoc.NameTable);
				XmlHelper.SetNamespaces(nsmgr, xdoc);

				// This rebuilds the same path as pOutputFile.
				File.Delete(Path.Combine(_engine.GetVariable<string>("r_report_path"), Path.GetFileName(pFile)));
				_engine.SetVariable("p_disable_xml_cache", disableXmlCacheBefore);

				// The keys combine the object kind, "ParseDTD=True" and the original path, not the
				// path of the deleted copy.
				_engine.SetVariable($"[nsmgr][ParseDTD=True]{pFile}", nsmgr);
				_engine.SetVariable($"[xdoc][ParseDTD=True]{pFile}", xdoc);
				_engine.SetVariable($"[xpathnavigator][ParseDTD=True]{pFile}", nav);
			}
			catch (Exception e)
			{
				_engine.HandleError(action, pSaveSuccessTo, pSaveErrorTo, pReportError, string.Empty, "Error setting local DOCTYPE", e);
			}
		}
	}
}
