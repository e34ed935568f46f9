/*
 * Checks the xlink:href value of every leaf in an XML index file for disallowed characters and
 * reports each offending reference as a finding. The index file comes from a backbone key or a
 * file path and is loaded with optional DTD parsing. It is then walked once through an XPath query
 * over the leaf href attributes. With no regex, the href is split at '/' and the chosen segments
 * are scanned against three fixed character ranges. With a regex, the whole href must match it and
 * the check mode is not used. Each finding is prefixed with the index file's name.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using System.Xml;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;
using Zalvavia.Workflow.Backbones;
using Microsoft.Extensions.Logging;

namespace Zalvavia.Workflow.Extension.eCTD.XMLAnalysis
{
	public class LeafCheck_PathAndFileSyntaxAction : IWorkflowExtensionAction
	{
		private readonly IWorkflowEngine _engine;
		private readonly IBackboneManager _backboneManager;

		/// <summary>
		/// CheckMode only has an effect when RegexSyntax is empty.
		/// </summary>
		public IEnumerable<string> Parameters { get; } = new HashSet<string>()
		{
			ParameterNames.XmlFile,
			ParameterNames.RegexSyntax,
			ParameterNames.CheckMode,
			ParameterNames.ParseDtd
		};

        public LeafCheck_PathAndFileSyntaxAction(IWorkflowEngine engine, IBackboneManager backboneManager)
        {
            _engine = engine;
            _backboneManager = backboneManager;
        }
		public string Id => ActionIds.LeafCheck_PathAndFileSyntax.ToString();
		public string Category => "eCTD";
		public string Subject => "XML Analysis";
		public string Name => "Check leaf path syntax";
		public string LicenseKey => "eCTD";

		public void Execute(IWorkflowAction action, IActionParameters parameters)
		{
			string pXmlFile = parameters.GetParameterResolved(ParameterNames.XmlFile);
			string pRegexSyntax = parameters.GetParameterResolved(ParameterNames.RegexSyntax, true);
			bool pParseDTD = _engine.BoolFromString(parameters.GetParameterResolved(ParameterNames.ParseDtd));
			string pCheckMode = parameters.GetParameterResolved(ParameterNames.CheckMode);

			// Resolves the backbone key or path to the index file; an empty result ends the action
			// silently, without a finding.
			pXmlFile = _backboneManager.GetIndexFileFromBackboneKeyOrFile(action, pXmlFile, true);
			if (string.IsNullOrEmpty(pXmlFile)) return;

			XmlDocument xdoc = _engine.GetXmlDocument(pXmlFile, pParseDTD);
			XmlNamespaceManager nsmgr = _engine.GetXmlNameSpaceManager(pXmlFile, pParseDTD);

			// A null namespace manager is treated as a load failure: one finding naming the file
			// is raised and no leaf is checked.
			if (nsmgr == null)
			{
				_engine.Reporting.AddFinding(action, null, null, _engine.Localization.AddWrapper("i18n_rpt_cannot_load_file"), true, false,
					false, new[] { pXmlFile });

				return;
			}

			Regex rgx = null;
			if (!string.IsNullOrEmpty(pRegexSyntax))
			{
				// Built once before the loop and reused for every href.
				rgx = new Regex(pRegexSyntax, RegexOptions.Compiled);
			}
			string o_FileName=Path.GetFileName(pXmlFile);
			foreach (XmlNode hrefAttribute in xdoc.SelectNodes("//xxx:leaf/@xlink:href", nsmgr))
			{
				string[] splitted = hrefAttribute.InnerText.Split('/');

				if (string.IsNullOrEmpty(pRegexSyntax))
				{
					int startAt = 0;
					int stopAt = splitted.Length;

					// PATH checks every segment but the last, FILE only the last, and any other
					// mode all of them. For "m1/us/cover.pdf", PATH scans "m1" and "us", and FILE
					// scans "cover.pdf".
					if (pCheckMode.Equals(CheckModeValues.PATH)) stopAt -= 1;
					if (pCheckMode.Equals(CheckModeValues.FILE)) startAt = stopAt - 1;

					for (int i = startAt; i < stopAt; i++)
					{
						// Codes 0-44 cover control characters, space and ASCII punctuation up to
						// the comma. Together with 58-96 and 123-255, this leaves only '-', '.',
						// digits and lowercase a-z allowed in a segment. Each range stops at its
						// first hit, so one segment yields at most three findings, and every bad
						// segment reports the full href again.
						for (int j = 0; j <= 44; j++)
							if (splitted[i].Contains((char)j))
							{
								_engine.Reporting.AddFinding(action, null, null,$"{o_FileName} - "+ _engine.Localization.AddWrapper(LocalDef.I18N_TXT_RPT_XMLANALYSIS_REF_INVALID_CHARACTERS), false,
									false,
									false, new[] { hrefAttribute.InnerText });

								break;
							}

						for (int j = 58; j <= 96; j++)
							if (splitted[i].Contains((char)j))
							{
								_engine.Reporting.AddFinding(action, null, null, $"{o_FileName} - " +_engine.Localization.AddWrapper(LocalDef.I18N_TXT_RPT_XMLANALYSIS_REF_INVALID_CHARACTERS), false,
									false,
									false, new[] { hrefAttribute.InnerText });

								break;
							}

						for (int j = 123; j <= 255; j++)
							if (splitted[i].Contains((char)j))
							{
								_engine.Reporting.AddFinding(action, null, null, $"{o_FileName} - "+_engine.Localization.AddWrapper(LocalDef.I18N_TXT_RPT_XMLANALYSIS_REF_INVALID_CHARACTERS), false,
									false,
									false, new[] { hrefAttribute.InnerText});

								break;
							}
					}
				}
				else
				{
					// The regex is tested against the whole href, not its segments; matching hrefs
					// pass without a finding.
					if (!rgx.IsMatch(hrefAttribute.InnerText))
					{
						// An empty href that fails the pattern is skipped rather than reported.
						if (string.IsNullOrEmpty(hrefAttribute.InnerText)) continue;

						// When the href has leading or trailing whitespace, the reported value is
						// wrapped in square brackets so that the whitespace shows.
						if (hrefAttribute.InnerText.Equals(hrefAttribute.InnerText.Trim()))
						{
							_engine.Reporting.AddFinding(action, null, null, $"{o_FileName} - "+_engine.Localization.AddWrapper(LocalDef.I18N_TXT_RPT_XMLANALYSIS_REF_INVALID_CHARACTERS), false,
								false,
								false, new[] { hrefAttribute.InnerText });
						}
						else
						{
							_engine.Reporting.AddFinding(action, null, null, $"{o_FileName} - " +_engine.Localization.AddWrapper(LocalDef.I18N_TXT_RPT_XMLANALYSIS_REF_INVALID_CHARACTERS), false,
								false,
								false, new[] { "[" + hrefAttribute.InnerText + "]" });
						}
					}
				}
			}
		}
	}
}
