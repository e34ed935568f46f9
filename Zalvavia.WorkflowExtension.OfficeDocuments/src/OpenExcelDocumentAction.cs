/*
 * Opens an Excel file through the document manager on a chosen worksheet, with formula calculation
 * optionally turned on. A missing file is an error unless create_if_not_exists is true. Any
 * exception, including an invalid path, is reported with the same localized load message, with the
 * exception attached.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;

namespace Zalvavia.Workflow.Extension.OfficeDocuments
{
	public class OpenExcelDocumentAction : IWorkflowExtensionAction
	{
		public IEnumerable<string> Parameters { get; } = new HashSet<string> {
			"save_error_to", "save_success_to", "report_error", "file_path", "calculate_formulas","create_if_not_exists","worksheet"
		};

		private readonly IWorkflowEngine _engine;
		private readonly IDocumentManager _documentManager;

		public OpenExcelDocumentAction(IWorkflowEngine engine, IDocumentManager documentManager)
		{
			_engine = engine;
			_documentManager = documentManager;
		}

		public string Id => ActionIds.OpenExcelDocument.ToString();
		public string Category => "Office Documents";
		public string Subject => "Excel spreadsheet documents";

		public string Name => "Open Document";

		public string LicenseKey => "General";

		public void Execute(IWorkflowAction action, IActionParameters parameters)
		{
			string saveError = parameters.GetParameterResolved( "save_error_to" );
			string saveSuccess = parameters.GetParameterResolved( "save_success_to" );
			bool reportError = _engine.BoolFromString(parameters.GetParameterResolved("report_error", false, "false" ));
			string filePath = parameters.GetParameterResolved( "file_path" );
			bool calculateFormulas = _engine.BoolFromString(parameters.GetParameterResolved("calculate_formulas", false, "false" ));
			bool createIfNotExists = _engine.BoolFromString(parameters.GetParameterResolved("create_if_not_exists", false, "false" ));
			string worksheetName = parameters.GetParameterResolved( "worksheet" );

			if ( !string.IsNullOrEmpty( saveSuccess ) )
				_engine.SetVariable( saveSuccess, true );

			try
			{
				// FileInfo throws on a null, empty or malformed path, and the catch below reports
				// that as a load failure.
				FileInfo file = new FileInfo( filePath );
				// Existence is only checked when create_if_not_exists is false; when it is true, a
				// file that does not exist goes on to Open, which is not given the flag.
				if ( !createIfNotExists && !file.Exists)
				{
					_engine.HandleError( action, saveSuccess, saveError, reportError, "", _engine.Localization.AddWrapperWithDefault( "i18n_office_error_unable_to_load_document", "Unable to load the document \"{0}\".", filePath ) );
					return;
				}
				// The worksheet name and the calculate_formulas flag are passed through as
				// resolved.
				_documentManager.Open( file, worksheetName, calculateFormulas);
			}
			catch ( Exception ex )
			{
				// The message matches the missing-file branch, but here the exception is passed
				// along too.
				_engine.HandleError( action, saveSuccess, saveError, reportError, "", _engine.Localization.AddWrapperWithDefault( "i18n_office_error_unable_to_load_document", "Unable to load the document \"{0}\".", filePath ), ex );
			}
		}
	}
}
