/*
 * Measures the xlink:href of every leaf in an XML index file against three length limits and
 * reports each excess as a finding. The limits cover the whole path, each folder name and the file
 * name. Each href is resolved against the index file's folder, and a leading prefix taken from
 * StartCountingAfter is cut off so that only the rest is counted. Limits come from parameters, and
 * -1 turns a check off. Any exception while handling one href is swallowed and the loop goes on
 * with the next one.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;
using Zalvavia.Workflow.Backbones;
using Zalvavia.Workflow.Common;
using Microsoft.Extensions.Logging;

namespace Zalvavia.Workflow.Extension.eCTD.XMLAnalysis
{
	public class LeafCheck_PathLengthAction : IWorkflowExtensionAction
	{
		private readonly IWorkflowEngine _engine;
		private readonly IBackboneManager _backboneManager;

		public IEnumerable<string> Parameters { get; } = new HashSet<string>()
		{
			ParameterNames.XmlFile,
			ParameterNames.MaxValuePath,
			ParameterNames.MaxValueFolder,
			ParameterNames.MaxValueFile,
			ParameterNames.StartCountingAfter,
			ParameterNames.ParseDtd
		};

        public LeafCheck_PathLengthAction(IWorkflowEngine engine, IBackboneManager backboneManager)
        {
            _engine = engine;
            _backboneManager = backboneManager;
        }
		public string Id => ActionIds.LeafCheck_PathLength.ToString();
		public string Category => "eCTD";
		public string Subject => "XML Analysis";
		public string Name => "Check xlink:href length in leaves";
		public string LicenseKey => "eCTD";

		public void Execute(IWorkflowAction action, IActionParameters parameters)
		{
			string pXmlFile = parameters.GetParameterResolved(ParameterNames.XmlFile);
			string pStartCountingAfter = parameters.GetParameterResolved(ParameterNames.StartCountingAfter);
			bool pParseDTD = _engine.BoolFromString(parameters.GetParameterResolved(ParameterNames.ParseDtd));
			// A missing parameter resolves to "-1", which parses and disables the check. The
			// fallbacks 230, 64 and 64 apply only when the value is not an integer, e.g. "abc"
			// gives 230.
			int pMaxValuePath = int.TryParse(parameters.GetParameterResolved(ParameterNames.MaxValuePath, false, "-1"), out var pMaxValuePath_p) ? pMaxValuePath_p : 230;
			int pMaxValueFolder = int.TryParse(parameters.GetParameterResolved(ParameterNames.MaxValueFolder, false, "-1"), out var pMaxValueFolder_p) ? pMaxValueFolder_p : 64;
			int pMaxValueFile = int.TryParse(parameters.GetParameterResolved(ParameterNames.MaxValueFile, false, "-1"), out var pMaxValueFile_p) ? pMaxValueFile_p : 64;

			pXmlFile = _backboneManager.GetIndexFileFromBackboneKeyOrFile(action, pXmlFile, true);
			if (string.IsNullOrEmpty(pXmlFile)) return;

			XmlDocument xdoc = _engine.GetXmlDocument(pXmlFile, pParseDTD);
			XmlNamespaceManager nsmgr = _engine.GetXmlNameSpaceManager(pXmlFile, pParseDTD);

			if (nsmgr == null)
			{
				_engine.Reporting.AddFinding(action, null, null, _engine.Localization.AddWrapper("i18n_rpt_cannot_load_file"), true, false,
					false, new[] { pXmlFile });

				return;
			}


			foreach (XmlNode hrefAttribute in xdoc.SelectNodes("//xxx:leaf/@xlink:href", nsmgr))
			{
				// An href that throws here therefore produces no finding at all.
				try
				{
					// Blank or whitespace-only hrefs are not measured.
					if (string.IsNullOrEmpty(hrefAttribute.InnerText.Trim())) continue;

					string checkPath = IO.BuildFullPath1(Path.GetDirectoryName(pXmlFile), hrefAttribute.InnerText);
					// The prefix is adjusted only when the raw, unresolved parameter is exactly
					// {{r_app_path_parent}} followed by the directory separator. On Windows, a
					// resolved value of a lone backslash combined with a UNC path takes the server
					// part as the prefix.
					if (parameters.GetParameter(ParameterNames.StartCountingAfter, null).Equals($@"{{{{r_app_path_parent}}}}{Path.DirectorySeparatorChar}"))
					{
						if (OperatingSystem.IsWindows())
						{
							if (pStartCountingAfter.Equals("\\"))
							{
								if (checkPath.StartsWith("\\\\"))
								{
									// For "\\srv\share\m1\a.pdf", the first backslash from index 3
									// is at 5, so the prefix becomes "\\srv\" (six characters).
									// The new value stays in pStartCountingAfter, so later hrefs
									// use it as well.
									pStartCountingAfter = checkPath.Substring(0, checkPath.IndexOf('\\', 3) + 1);
								}
							}
							else if (pStartCountingAfter.EndsWith("\\\\"))
							{
								// A prefix ending in two backslashes loses the last one before its
								// length is used.
								pStartCountingAfter = pStartCountingAfter[..^1];
							}
						}
						else
						{
							// On other systems a prefix of exactly "//" is shortened to "/".
							if (pStartCountingAfter.Equals("//"))
							{
								pStartCountingAfter = pStartCountingAfter.Substring(0, pStartCountingAfter.Length - 1);
							}
						}
					}

					// The prefix is cut by length only; its characters are not compared with the
					// start of checkPath. If checkPath is not longer than the prefix, the whole
					// path is counted.
					if (checkPath.Length > pStartCountingAfter.Length)
					{
						checkPath = checkPath.Substring(pStartCountingAfter.Length);
					}

					// The total is measured after the prefix cut, and the reported value is that
					// shortened path.
					if (checkPath.Length > pMaxValuePath && pMaxValuePath > -1)
					{
						_engine.Reporting.AddFinding(action, null, null, _engine.Localization.AddWrapper(LocalDef.I18N_TXT_RPT_XMLANALYSIS_REF_MAX_PATH_LENGTH), false,
							false,
							false, new[] { checkPath });
					}

					string[] splitted = checkPath.Split(Path.DirectorySeparatorChar);

					foreach (var spl in splitted)
					{
						// A segment equal to the file name is left to the file-name check below,
						// so the last segment is not counted as a folder.
						if (spl.Length > pMaxValueFolder && pMaxValueFolder > -1 && !Path.GetFileName(checkPath).Equals(spl))
						{
							_engine.Reporting.AddFinding(action, null, null, _engine.Localization.AddWrapper(LocalDef.I18N_TXT_RPT_XMLANALYSIS_REF_MAX_FOLDER_LENGTH), false,
								false,
								false, new[] { checkPath + " [" + spl + "]" });
						}
					}

					if (Path.GetFileName(checkPath).Length > pMaxValueFile && pMaxValueFile > -1)
					{
						_engine.Reporting.AddFinding(action, null, null, _engine.Localization.AddWrapper(LocalDef.I18N_TXT_RPT_XMLANALYSIS_REF_MAX_FILENAME_LENGTH), false,
							false,
							false, new[] { checkPath });
					}
				}
				catch
				{
				}
			}


		}
	}
}
