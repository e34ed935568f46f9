/*
 * Removes a drawing from a named worksheet of an Excel package that the document manager has
 * cached under the file path. The worksheet lookup and the removal each have their own error path
 * through HandleError. A failed lookup stops the action before any removal is tried.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;

namespace Zalvavia.Workflow.Extension.OfficeDocuments;

public class RemoveImageAction : IWorkflowExtensionAction
{
	public IEnumerable<string> Parameters { get; } = new HashSet<string> {
		"save_error_to", "save_success_to", "report_error", "file_path", "worksheet", "image_id"
	};

	private readonly IWorkflowEngine _engine;
	private readonly IDocumentManager _documentManager;

	public RemoveImageAction(IWorkflowEngine engine, IDocumentManager documentManager)
	{
		_engine = engine;
		_documentManager = documentManager;
	}

	public string Id => ActionIds.RemoveImage.ToString();
	public string Category => "Office Documents";
	public string Subject => "Excel spreadsheet documents";

	public string Name => "Remove Image";

	public string LicenseKey => "General";

	public void Execute( IWorkflowAction action, IActionParameters parameters )
	{
		string saveError = parameters.GetParameterResolved( "save_error_to" );
		string saveSuccess = parameters.GetParameterResolved( "save_success_to" );
		bool reportError = _engine.BoolFromString( parameters.GetParameterResolved( "report_error", false, "false" ) );
		string filePath = parameters.GetParameterResolved( "file_path" );
		string worksheetName = parameters.GetParameterResolved( "worksheet" );
		string imageId = parameters.GetParameterResolved( "image_id" );

		// Success is recorded before any work; both error paths pass saveSuccess on to
		// HandleError.
		if ( !string.IsNullOrEmpty( saveSuccess ) )
			_engine.SetVariable( saveSuccess, true );

		// This call is outside both try blocks, so anything it throws is not handled by this
		// action.
		var excelPackage = _documentManager.GetPackageFromCache( filePath );
		OfficeOpenXml.ExcelWorksheet worksheet;
		try
		{
			// First throws when no sheet matches, and string.Equals is an exact, case-sensitive
			// comparison, so "sheet1" does not find "Sheet1"; a null package also fails here, and
			// both cases are reported as a missing worksheet.
			worksheet = excelPackage.Workbook.Worksheets.First( sheet => sheet.Name.Equals( worksheetName ) );
		}
		catch ( Exception ex )
		{
			_engine.HandleError( action, saveSuccess, saveError, reportError, "", _engine.Localization.AddWrapperWithDefault( "i18n_office_error_worksheet_not_found", "The document does not contain a worksheet with the name \"{0}\"", worksheetName ), ex );
			// Returning is required because worksheet has no value after a failed lookup.
			return;
		}

		// The image_id string goes directly to Drawings.Remove, and a failed removal is
		// reported through HandleError.
		try
		{
			worksheet.Drawings.Remove( imageId );
		}
		catch ( Exception ex )
		{
			// The raw exception message becomes the error text, without a localized wrapper.
			_engine.HandleError( action, saveSuccess, saveError, reportError, "", ex.Message, ex );
		}
	}


}
