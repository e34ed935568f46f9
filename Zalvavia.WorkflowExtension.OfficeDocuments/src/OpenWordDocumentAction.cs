/*
 * Opens a Word document through the word manager and can save the document's external relationship
 * targets into a workflow variable. The targets come from the settings part and the main document
 * part and are joined with "|". Any exception, whether from opening or from collecting the
 * targets, is reported with the localized load message.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DocumentFormat.OpenXml.Packaging;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;

namespace Zalvavia.Workflow.Extension.OfficeDocuments
{
	public class OpenWordDocumentAction : IWorkflowExtensionAction
	{
		public IEnumerable<string> Parameters { get; } = new HashSet<string> {
			"save_error_to", "save_success_to", "report_error", "file_path", "save_external_references_to"
		};

		private readonly IWorkflowEngine _engine;
		private readonly IWordManager _wordManager;

		public OpenWordDocumentAction(IWorkflowEngine engine, IWordManager wordManager)
		{
			_engine = engine;
			_wordManager = wordManager;
		}

		public string Id => ActionIds.OpenWordDocument.ToString();
		public string Category => "Office Documents";
		public string Subject => "Word documents";

		public string Name => "Open Document";

		public string LicenseKey => "General";

		public void Execute(IWorkflowAction action, IActionParameters parameters)
		{
			string saveError = parameters.GetParameterResolved( "save_error_to" );
			string saveSuccess = parameters.GetParameterResolved( "save_success_to" );
			string saveReferences = parameters.GetParameterResolved( "save_external_references_to" );
			bool reportError = _engine.BoolFromString( parameters.GetParameterResolved( "report_error", false, "false" ) );
			string filePath = parameters.GetParameterResolved( "file_path" );

			// Success is recorded before the document is opened; a failure passes saveSuccess on
			// to HandleError.
			if ( !string.IsNullOrEmpty( saveSuccess ) )
				_engine.SetVariable( saveSuccess, true );

			try
			{
				WordDocument document = _wordManager.OpenDocument( filePath, true );

				// The targets are only collected when a variable name for them is given.
				if ( !string.IsNullOrEmpty( saveReferences ) )
				{
					// Settings-part targets come first, then main-part ones, joined with "|"; an
					// empty result is an empty string. A missing part adds no targets.
					var references = ( document.Document.MainDocumentPart?.DocumentSettingsPart?.ExternalRelationships ?? [] ).Select( reference => reference.Uri )
						.Concat( ( document.Document.MainDocumentPart?.ExternalRelationships ?? [] ).Select( reference => reference.Uri ) );
					// For example, a settings-part target t.dotx and a main-part target img.png
					// give "t.dotx|img.png".
					string stringReferences = string.Join( "|", references );
					_engine.SetVariable( saveReferences, stringReferences );
				}
			}
			catch ( Exception ex )
			{
				// This catch also covers failures in collecting the references, which report the
				// same load message even though the document did open.
				_engine.HandleError( action, saveSuccess, saveError, reportError, "", _engine.Localization.AddWrapperWithDefault( "i18n_office_error_unable_to_load_document", "Unable to load the document \"{0}\".", filePath ), ex );
			}
		}
	}
}
