using Zalvavia.Workflow.Common;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.IO;

namespace Zalvavia.Workflow.Extension.General
{
	/// <summary>
	/// Provides an action to check if a given file is writable.
	/// </summary>
	public class CheckFileWritableAction : IWorkflowExtensionAction
	{
		private readonly IWorkflowEngine _engine;
		private readonly ILogger< CheckFileWritableAction > _logger;

		public IEnumerable< string > Parameters { get; } = new HashSet< string >
		{
			"path",
			"save_success_to",
			"save_error_to",
			"report_finding",
			"finding_text",
			"report_error"
		};

		public CheckFileWritableAction( IWorkflowEngine engine, ILogger< CheckFileWritableAction > logger )
		{
			_engine = engine;
			_logger = logger;
		}
		public string Id => ActionIds.CheckFileWritable.ToString();
		public string Category => "General";
		public string Subject => "Files and folders";
		public string Name => "Check if a given file is writable";
		public string LicenseKey => "General";

		public void Execute( IWorkflowAction action, IActionParameters parameters )
		{
			// path defaults to empty, and File.Exists returns false for an empty path, so a
			// missing path takes the does-not-exist branch.
			string path = parameters.GetParameterResolved( "path", false, string.Empty ), //path to the file
				saveSuccessTo = parameters.GetParameterResolved( "save_success_to", false, string.Empty ), //boolean saved to variable
				saveErrorTo = parameters.GetParameterResolved( "save_error_to", false, string.Empty ); //var name for error message
			bool reportError = _engine.BoolFromString( parameters.GetParameterResolved( "report_error", false, "false" ) ), //whether to create detailed error message or not
				reportResult = _engine.BoolFromString( parameters.GetParameterResolved( "report_finding", false, "false" ) ); //whether to create detailed check message or not
            string resultText = parameters.GetParameterResolved( "finding_text", false, string.Empty );

			if ( !File.Exists( path ) ) //file doesn't exists
			{
				_engine.HandleError( action, saveSuccessTo, saveErrorTo, reportError, string.Empty,
					_engine.Localization.AddWrapperWithDefault( "i18n_txt_rpt_general_file_does_not_exist", "The file {0} does not exist." , path ), null );
				return;
			}

			//test if file is writable
			try
			{
				// Opening for write and closing at once tests access without changing the content,
				// because OpenWrite does not truncate.
				using ( File.OpenWrite( path ) ) {}
			}
			catch ( Exception ex )
			{
				// A failed open is reported according to report_finding, not report_error, and
				// uses finding_text as the message.
				_engine.HandleError( action, saveSuccessTo, saveErrorTo, reportResult,
                    string.Empty, resultText, ex );
                return;
			}

            // Success is stored only when opening worked; the failure branches leave reporting of
            // the result to HandleError.
            if ( !string.IsNullOrWhiteSpace( saveSuccessTo ) )
                _engine.SetVariable(saveSuccessTo, true );
		}
	}
}
