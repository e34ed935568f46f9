/*
 * Looks up a leaf by its ID attribute in an XML index file and stores the full path of that leaf's
 * xlink:href in a workflow variable. The index file comes from a backbone key. An ID of the form
 * "path#id" first redirects the lookup to another index file relative to the first one. Load
 * failures and unknown IDs are reported as findings. When an output variable is named, these
 * failures leave a localized message in it instead of a path.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;
using Zalvavia.Workflow.Backbones;
using Microsoft.Extensions.Logging;

namespace Zalvavia.Workflow.Extension.eCTD.XMLAnalysis
{
	public class ResolveFileByIdAction : IWorkflowExtensionAction
	{
		private readonly IWorkflowEngine _engine;
		private readonly IBackboneManager _backboneManager;
		private readonly ILogger<ResolveFileByIdAction> _logger;

		public IEnumerable<string> Parameters { get;  } = new HashSet<string>()
		{
			ParameterNames.Id,
			ParameterNames.BackboneId,
			ParameterNames.LeafXpath,
			ParameterNames.ParseDtd,
			ParameterNames.SaveResultTo
		};

        public ResolveFileByIdAction(IWorkflowEngine engine, ILogger<ResolveFileByIdAction> logger, IBackboneManager backboneManager)
        {
            _engine = engine;
            _logger = logger;
            _backboneManager = backboneManager;
        }
		public string Id => ActionIds.ResolveFileById.ToString();
		public string Category => "eCTD";
		public string Subject => "XML Analysis";
		public string Name => "Resolve File by ID";
		public string LicenseKey => "eCTD";

		public void Execute(IWorkflowAction action, IActionParameters parameters)
		{
			string pId = parameters.GetParameterResolved(ParameterNames.Id, false, "");
			string pBackboneId = parameters.GetParameterResolved(ParameterNames.BackboneId, false, "");
			string pLeafXPath = parameters.GetParameterResolved(ParameterNames.LeafXpath, false, "//leaf");
			string pOutputVariable = parameters.GetParameterResolved(ParameterNames.SaveResultTo, false).Trim();
			bool pParseDTD = _engine.BoolFromString(parameters.GetParameterResolved(ParameterNames.ParseDtd));

			// An explicitly empty LeafXpath also falls back to //leaf. In XPath 1.0 the unprefixed
			// name matches only leaf elements in no namespace.
			if (string.IsNullOrEmpty(pLeafXPath)) pLeafXPath = "//leaf";

			// Without an ID the action only logs and returns: no finding is raised and the output
			// variable is not touched.
			if (string.IsNullOrEmpty(pId))
			{
				_logger.LogInformation("ID is null or empty");
				return;
			}

			var pIndexFile = _backboneManager.GetIndexFileFromBackboneKeyOrFile(action, pBackboneId, true);
			if (string.IsNullOrEmpty(pIndexFile)) return;

			// Both '#' and '/' are needed. "other/index.xml#ID42" gives id_root "other/index.xml"
			// and ID "ID42", while "index.xml#ID42" is kept whole as the ID.
			if (pId.Contains('#') && pId.Contains('/'))
			{
				int i_hashSign = pId.IndexOf('#');
				string id_root = pId.Substring(0, i_hashSign);
				pId = pId.Substring(i_hashSign + 1);

				// id_root is resolved against the first index file's folder and replaces it; the
				// error log shows only the part after '#'.
				pIndexFile = _backboneManager.BuildFullPath(new FileInfo(pIndexFile).DirectoryName, id_root, true);
				if (string.IsNullOrEmpty(pIndexFile))
				{
					_logger.LogError($"Could not resolve id: {pId}");
					return;
				}
			}

			XmlDocument xdoc = _engine.GetXmlDocument(pIndexFile, pParseDTD);
			XmlNamespaceManager nsmgr = _engine.GetXmlNameSpaceManager(pIndexFile, pParseDTD);

			if (nsmgr == null)
			{
				_engine.Reporting.AddFinding(action, null, null, _engine.Localization.AddWrapper("i18n_rpt_cannot_load_file"),
					true, false, false, new[] { pIndexFile });

				if (!string.IsNullOrEmpty(pOutputVariable)) _engine.SetVariable(pOutputVariable, _engine.Localization.Get("I18N_TXT_RPT_CANNOT_LOAD_FILE"));

				return;
			}

			// The ID is inserted into the XPath text as it stands, e.g.
			// "//leaf[@ID='ID42']/@xlink:href"; the first matching node wins.
			XmlNode node = xdoc.SelectSingleNode(pLeafXPath + "[@ID='" + pId + "']/@xlink:href", nsmgr);

			if (node == null)
			{
				_engine.Reporting.AddFinding(action, null, null, _engine.Localization.AddWrapper(LocalDef.I18N_TXT_RPT_XMLANALYSIS_REF_LEAF_NOT_FOUND),
					true, false, false, new[] { pId });
				
				// The finding uses the leaf-not-found text, while the variable receives the
				// file-not-found text.
				if (!string.IsNullOrEmpty(pOutputVariable)) _engine.SetVariable(pOutputVariable, _engine.Localization.Get("I18N_TXT_RPT_XMLANALYSIS_REF_FILE_NOT_FOUND"));
				
				return;
			}

			// The href is resolved against the folder of the index file actually searched, which
			// is the redirected one for "path#id" IDs.
			if (!string.IsNullOrEmpty(pOutputVariable))
				_engine.SetVariable(pOutputVariable, _backboneManager.BuildFullPath(Path.GetDirectoryName(pIndexFile), node.Value, false));
		}
	}
}
