/*
 * Merges an Excel cell range on a spreadsheet held by the document manager. The worksheet and
 * range come from the action's parameters, and any failure, whether in resolving the range or in
 * merging, is passed to HandleError with the exception's own message.
 */
using System;
using System.Collections.Generic;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;

namespace Zalvavia.Workflow.Extension.OfficeDocuments
{
	public class MergeCellsAction : IWorkflowExtensionAction
	{
		/// <summary>
		/// The worksheet, address and row/column bounds are not read here; they reach the document
		/// manager through the whole parameters object.
		/// </summary>
		public IEnumerable<string> Parameters { get; } = new HashSet<string> {
			"save_error_to", "save_success_to", "report_error", "file_path", "worksheet", "address", "row_from", "column_from", "row_to", "column_to"
		};

		private readonly IWorkflowEngine _engine;
		private readonly IDocumentManager _documentManager;

		public MergeCellsAction(IWorkflowEngine engine, IDocumentManager documentManager)
		{
			_engine = engine;
			_documentManager = documentManager;
		}

		public string Id => ActionIds.MergeCells.ToString();
		public string Category => "Office Documents";
		public string Subject => "Excel spreadsheet documents";

		public string Name => "Merge Cells";

		public string LicenseKey => "General";

		public void Execute(IWorkflowAction action, IActionParameters parameters)
		{
			string saveError = parameters.GetParameterResolved( "save_error_to" );
			string saveSuccess = parameters.GetParameterResolved( "save_success_to" );
			bool reportError = _engine.BoolFromString(parameters.GetParameterResolved("report_error", false, "false" ));

			// Success is recorded before the merge is tried; a failure passes saveSuccess on to
			// HandleError.
			if ( !string.IsNullOrEmpty( saveSuccess ) )
				_engine.SetVariable( saveSuccess, true );

			OfficeOpenXml.ExcelRange cells;
			// Resolving the range and setting Merge (which throws on an overlap with a merged
			// range) both go through HandleError.
			try
			{
				// The document manager reads the worksheet, address and bounds from parameters
				// itself.
				cells = _documentManager.GetAddressedCells(parameters);
				cells.Merge = true;
			}
			catch ( Exception ex )
			{
				_engine.HandleError( action, saveSuccess, saveError, reportError, "", ex.Message, ex );
				return;
			}
		}


	}
}
