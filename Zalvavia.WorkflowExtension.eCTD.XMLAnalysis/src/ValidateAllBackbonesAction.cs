/*
 * Validates the backbone XML files that an earlier step stored in the engine variable
 * "r_backbones_found", checking each one against an XSD or a DTD. Execute reads its parameters and
 * resets the optional result variables. If no list was stored, it records one finding and stops.
 * Each selected backbone is schema-validated when its profile definition has a schema namespace,
 * and DTD-validated otherwise. Problems become findings unless hidden, and are also joined into
 * the error variable. The success variable is set from whether any error text was gathered.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using Zalvavia.Workflow.Backbones;
using Zalvavia.Workflow.Common;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;
using Microsoft.Extensions.Logging;
using static Zalvavia.Workflow.Common.WorkflowEngineExtensions;

namespace Zalvavia.Workflow.Extension.eCTD.XMLAnalysis
{
	public class ValidateAllBackbonesAction : IWorkflowExtensionAction
	{
		private readonly IWorkflowEngine _engine;
		private readonly ILogger<ValidateAllBackbonesAction> _logger;

		/// <summary>
		/// Names of the parameters this action accepts. The set collapses duplicates.
		/// </summary>
		public IEnumerable<string> Parameters { get; } = new HashSet<string>() {

			ParameterNames.Backbones,
			ParameterNames.UseDeliveredDtdOrSchema,
			ParameterNames.IncludeHistory,
			ParameterNames.HideErrorsFromReport,
			ParameterNames.SaveSuccessTo,
			ParameterNames.SaveErrorsTo
		};

        public ValidateAllBackbonesAction(IWorkflowEngine engine, ILogger<ValidateAllBackbonesAction> logger)
        {
            _engine = engine;
            _logger = logger;
        }

        public string Id
        {
            get { return ActionIds.ValidateAllBackbones.ToString(); }
        }
        public string Category
        {
            get { return MetaDataConstants.Category; }
        }

        public string Subject
        {
            get { return MetaDataConstants.SubjectXmlAnalysis; }
        }
        public string Name
        {
            get { return "Backbones Validation"; }
        }
        public string LicenseKey
		{
			get { return "eCTD"; }
		}

		public void Execute(IWorkflowAction action, IActionParameters parameters)
		{

			string backbone_id = parameters.GetParameterResolved(ParameterNames.Backbones);
			bool use_delivered_dtd_or_schema = _engine.BoolFromString(parameters.GetParameterResolved(ParameterNames.UseDeliveredDtdOrSchema));
			bool include_history = _engine.BoolFromString(parameters.GetParameterResolved(ParameterNames.IncludeHistory));
			// HideErrorsFromReport is optional and defaults to "false", so findings are written
			// unless the workflow asks to hide them.
			bool reportErrors = !_engine.BoolFromString(parameters.GetParameterResolved(ParameterNames.HideErrorsFromReport, false, "false"));
			// Both result-variable names are optional. An empty name means that variable is never
			// written.
			string saveSuccessTo = parameters.GetParameterResolved(ParameterNames.SaveSuccessTo, false, "");
			string saveErrorsTo = parameters.GetParameterResolved(ParameterNames.SaveErrorsTo, false, "");

			// Resetting first means an early return leaves success as false rather than an earlier
			// value.
			if (!string.IsNullOrEmpty(saveSuccessTo))
			{
				_engine.SetVariable(saveSuccessTo, bool.FalseString);
			}

			if (!string.IsNullOrEmpty(saveErrorsTo))
			{
				_engine.SetVariable(saveErrorsTo, "");
			}

			var configBackboneDefinitions = _engine.Profile.GetBackboneDefinitions();
			// A null list means no backbones were stored. That case is reported and ends the
			// action before any validation.
			List<IdentifiedBackbone> backbonesFound = _engine.GetVariable<List<IdentifiedBackbone>>("r_backbones_found", null);
			int i = 0;
			if (backbonesFound == null)
			{
				if (reportErrors)
				{
					_engine.Reporting.AddFinding(action, null, null, _engine.Localization.AddWrapper(@"i18n_rule_error_processing"), true, false, false, _engine.Localization.AddWrapper("i18n_rpt_no_backbones_found"));
				}
				if (!string.IsNullOrEmpty(saveErrorsTo))
				{
					_engine.SetVariable(saveErrorsTo, _engine.Localization.Get("i18n_rpt_no_backbones_found"));
				}
				return;
			}
			List<string> validationErrors = new List<string>();
			string saveErrorsTo_result = string.Empty;

			foreach (var backboneFound in backbonesFound)
			{
				// The counter advances for every listed backbone, including those skipped by the
				// filters below, so progress reaches the list count.
				_engine.SetProgressText(action, new Progress { Message = Path.GetFileName(backboneFound.FileName), Current = i++, Total = backbonesFound.Count });

				// An empty backbone id selects every backbone in the list.
				if (backboneFound.Id.Equals(backbone_id) || backbone_id.Length == 0)
				{

					// Entries with a non-empty Sequence are validated only when history is
					// included.
					if (include_history || string.IsNullOrEmpty(backboneFound.Sequence))
					{
						// The profile definition for this backbone id decides the mode: a schema
						// namespace means XSD validation, otherwise DTD.
						bool haveNamespace = !string.IsNullOrEmpty(configBackboneDefinitions[backboneFound.Id].SchemaNamespace);
						// The list is reused for every backbone, so it is cleared to hold only
						// this file's errors.
						validationErrors.Clear();

						if (haveNamespace)
						{
							/// XML Schema Validation (XSD)

							// Use provided DTD/XSD ...
							string dtdOrSchemaFile = Path.Combine(Path.Combine(_engine.Config.ConfigPath, "DTD"), configBackboneDefinitions[backboneFound.Id].DTDorSchemaFile);
							string schemanamespace = configBackboneDefinitions[backboneFound.Id].SchemaNamespace;

							try
							{
								// With delivered schemas, the namespace and schema file come from
								// the document's own xsi:schemaLocation instead of the profile.
								if (use_delivered_dtd_or_schema)
								{
									// Use DTD/XSD from xml file
									XmlDocument xmlDoc = XmlHelper.LoadXmlFile(backboneFound.FileName, System.Xml.DtdProcessing.Parse, _engine.GetVariable<bool>("r_offline_validation", false), Path.Combine(_engine.Config.ConfigPath, "DTD", "UriMappings.xml"));
									XmlHelper.SetNamespaces(new System.Xml.XmlNamespaceManager(xmlDoc.NameTable), xmlDoc, null);
									// schemaLocation holds a namespace and a location separated by
									// a space. From "urn:a  sub/x.xsd" the namespace is "urn:a"
									// and the file is "sub/x.xsd", resolved against the backbone's
									// folder. Without a space, Substring(0, -1) throws, and the
									// catch below records it.
									string schemaLocation = xmlDoc.DocumentElement.GetAttribute("xsi:schemaLocation");
									dtdOrSchemaFile = IO.BuildFullPath1(new FileInfo(backboneFound.FileName).DirectoryName, schemaLocation.Trim().Substring(schemaLocation.Trim().IndexOf(' ') + 1).Trim());
									schemanamespace = schemaLocation.Trim().Substring(0, schemaLocation.Trim().IndexOf(' ')).Trim();
								}

								// Callback handed to the validator. It formats each line, column
								// and message with the localized template into validationErrors.
								void AddValidationError(string line, string column, string message)
								{
									validationErrors.Add(string.Format(_engine.Localization.Get("i18n_txt_rpt_xmlanalysis_validation_error"), line, column, message));
								}
								// Validation problems arrive through the callback. Exceptions from
								// loading or validating fall to the catch, which records one
								// message for the file.
								XmlHelper.ValidateXmlFile_Schema(_logger, _engine.GetVariable<bool>("r_offline_validation", false), _engine.Config.ConfigPath, backboneFound.FileName, AddValidationError, dtdOrSchemaFile, schemanamespace);
							}
							catch (Exception ex)
							{
								if (reportErrors)
								{
									_engine.Reporting.AddFinding(action, null, null, backboneFound.FileName, false, false, false, ex.Message);
								}
								// Entries are "path:message" joined by "|", for example
								// "seq/index.xml:msg1|seq/index.xml:msg2".
								saveErrorsTo_result += (string.IsNullOrEmpty(saveErrorsTo_result) ? "" : "|") + WorkflowEngineExtensions.RemoveAppPathFromPath(_engine, backboneFound.FileName, false) + ":" + ex.Message;
							}
						}
						else
						{
							/// DTD Validation
							try
							{
								void AddValidationError(string line, string column, string message)
								{
									validationErrors.Add(string.Format(_engine.Localization.Get("i18n_txt_rpt_xmlanalysis_validation_error"), line, column, message));
								}
								// With delivered definitions an empty DTD path is passed.
								// Otherwise the profile's file is combined with the config path.
								XmlHelper.ValidateXmlFile_DTD(_logger, backboneFound.FileName, AddValidationError, use_delivered_dtd_or_schema ? "" : Path.Combine(_engine.Config.ConfigPath, configBackboneDefinitions[backboneFound.Id].DTDorSchemaFile));
							}
							catch (Exception ex)
							{
								if (reportErrors)
								{
									_engine.Reporting.AddFinding(action, null, null, backboneFound.FileName, false, false, false, ex.Message);
								}
								saveErrorsTo_result += (string.IsNullOrEmpty(saveErrorsTo_result) ? "" : "|") + WorkflowEngineExtensions.RemoveAppPathFromPath(_engine, backboneFound.FileName, false) + ":" + ex.Message;
							}
						}

						// Errors collected before an exception are still reported and saved.
						foreach (string error in validationErrors)
						{
							if (reportErrors)
							{
								_engine.Reporting.AddFinding(action, null, null, WorkflowEngineExtensions.RemoveAppPathFromPath(_engine, backboneFound.FileName, false), true, false, false, error);
							}
							saveErrorsTo_result += (string.IsNullOrEmpty(saveErrorsTo_result) ? "" : "|") + WorkflowEngineExtensions.RemoveAppPathFromPath(_engine, backboneFound.FileName, false) + ":" + error;
						}
					}
				}
			}

			// Holds every failure from all validated backbones, or empty when none occurred.
			if (!string.IsNullOrEmpty(saveErrorsTo))
			{
				_engine.SetVariable(saveErrorsTo, saveErrorsTo_result);
			}

			if (!string.IsNullOrEmpty(saveSuccessTo))
			{
				// Success depends only on the collected text. A run where no backbone matched the
				// filters also yields true.
				_engine.SetVariable(saveSuccessTo, string.IsNullOrEmpty(saveErrorsTo_result) ? bool.TrueString : bool.FalseString);
			}
		}
    }
}
