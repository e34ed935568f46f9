/*
 * Lists the files in a folder that lack a named FileAttributes flag, or, in positive mode, that
 * carry it; it reports each one and collects them into a '|'-joined list. Execute first sets the
 * success variable to "false" and sets it to "true" once check_mode parses. It sets it back to
 * "false" for a missing folder or for any file whose check throws. Exceptions are caught one file
 * at a time and gathered in a separate error list, so one bad file does not stop the scan. The
 * found list can be written to a file and to a variable, and the error list to a variable.
 */
using Zalvavia.Workflow.Common;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.IO;

namespace Zalvavia.Workflow.Extension.General
{
	/// <summary>
	/// Provides an action to check file properties.
	/// </summary>
	public class CheckFilesPropertyAction : IWorkflowExtensionAction
	{
		private readonly IWorkflowEngine _engine;
		private readonly ILogger< CheckFilesPropertyAction > _logger;
		public IEnumerable< string > Parameters { get; } = new HashSet< string >
		{
			"path",
			"filter",
			"check_mode",
			"property",
			"match_mode",
			"save_success_to",
			"hide_errors",
			"save_error_to",
			"save_result_to_var",
			"save_result_to_file",
			"hide_results"
		};

		public CheckFilesPropertyAction( IWorkflowEngine engine, ILogger< CheckFilesPropertyAction > logger )
		{
			_engine = engine;
			_logger = logger;
		}
		public string Id => ActionIds.CheckFilesProperty.ToString();
		public string Category => "General";
		public string Subject => "Files and folders";
		public string Name => "File property";
		public string LicenseKey => "General";

		public void Execute( IWorkflowAction action, IActionParameters parameters )
		{
			string
				path = parameters.GetParameterResolved( "path" ),
				filter = parameters.GetParameterResolved( "filter", true ),
				checkMode = parameters.GetParameterResolved( "check_mode" ),
				property = parameters.GetParameterResolved( "property" ),
				matchMode = parameters.GetParameterResolved( "match_mode", false, "negative" ),
				saveErrorToVar = parameters.GetParameterResolved( "save_error_to", false, "" ).Trim(),
				saveResultToVar = parameters.GetParameterResolved( "save_result_to_var", false, "" ).Trim(),
				saveResultToFile = parameters.GetParameterResolved( "save_result_to_file", false, "" ).Trim(),
				varNSuccess = parameters.GetParameterResolved( "save_success_to", false, "" );

			bool
				hideErrors = _engine.BoolFromString( parameters.GetParameterResolved( "hide_errors", false, "false" ) ),
				hideResults = _engine.BoolFromString( parameters.GetParameterResolved( "hide_results", false, "false" ) );

			if ( string.IsNullOrEmpty( path ) ) path = string.Empty;
			if ( string.IsNullOrEmpty( property ) ) property = string.Empty;

			//reset success to variable
			if ( !string.IsNullOrEmpty( varNSuccess ) )
				_engine.SetVariable( varNSuccess, "false" );

			Utils.FileCheckMode actmode;
			// An unparsable check_mode returns at once, leaving the success variable at "false"
			// with no finding and no log entry.
			if ( !Enum.TryParse( checkMode, out actmode ) )
				return;

			//ok
			if ( !string.IsNullOrEmpty( varNSuccess ) )
				_engine.SetVariable( varNSuccess, "true" );

			if ( string.IsNullOrEmpty( filter ) ) filter = ".*"; //if no filter was set, select all files by default

			// path must name a folder in every mode; the mode only decides whether subfolders are
			// searched. A missing folder always writes the localized text plus the path to the
			// error variable, whatever hide_errors says.
			if ( !Directory.Exists( path ) )
			{
				if ( !string.IsNullOrEmpty( varNSuccess ) ) _engine.SetVariable( varNSuccess, "false" );
				_logger.LogError( "Error in CheckFilesProperty (path not found): {0}", path );
                
                if ( !hideErrors ) {
                    _engine.Reporting.AddFinding(
						action,
                        null, 
						parameters.ModParams,
						_engine.Localization.AddWrapper( "i18n_rpt_cannot_find_folder" ),
						true,
						false,
						false,
						path
					);
                }
                if ( !string.IsNullOrEmpty( saveErrorToVar ) )
					_engine.SetVariable( saveErrorToVar, _engine.Localization.Get( "i18n_rpt_cannot_find_folder" ) + ": " + path );

				return;
			}

			string appPath = _engine.GetVariable< string >( "r_app_path", "?" );
			if ( string.IsNullOrEmpty( appPath ) ) appPath = "?";

			string
				errorFiles = string.Empty,
              foundFiles = string.Empty;

			//test files in folder
            foreach ( string strFile in IO.EnumerateFiles( path, "*.*", actmode.Equals( Utils.FileCheckMode.files_recursively ) ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly, filter, _logger, false )) 
			{
				FileInfo file;

				try
				{
					file = new FileInfo( strFile );
				
				
					//invalid if...
					if ( !matchMode.ToLower().Equals( "positive" ) )
					{
						//...attribute missing in negative mode
						if ( !file.Attributes.HasFlag( Enum.Parse< FileAttributes >( property ) ) )
						{
                            if ( !hideResults ) 
								_engine.Reporting.AddFinding(
									action,
                                    null, 
									parameters.ModParams,
									_engine.Localization.AddWrapper( "i18n_txt_rpt_general_invalid_file_attribute" ),
									false,
									false,
									false,
									strFile.Replace( appPath, "" )
								);

							foundFiles += strFile + "|";
						}
					}
					else
					{
						//...attribute present in positive mode
						if ( file.Attributes.HasFlag( Enum.Parse< FileAttributes >( property ) ) )
						{
							if ( !hideResults ) _engine.Reporting.AddFinding(
								action,
                                null, 
								parameters.ModParams,
								"", false, false, false,
								strFile.Replace( appPath, "" )
							);
							foundFiles += strFile + "|";
						}
					}
				}
				catch ( Exception exp )
				{
					//error occurred
					if ( !string.IsNullOrEmpty( varNSuccess ) )
						_engine.SetVariable( varNSuccess, "false" );

					if ( !hideErrors ) 
						_engine.Reporting.AddFinding(
							action,
                            null, 
							parameters.ModParams,
							exp.Message, false, false, false,
							strFile.Replace( appPath, "" )
						);

					// Error entries take the form "path: message" and are separated by "|" like
					// the found list.
					errorFiles += strFile + ": " + exp.Message + "|";
				}
			}

			// Each entry was added with a trailing "|", and that last separator is trimmed here:
			// "a.txt|b.txt|" becomes "a.txt|b.txt".
			if ( errorFiles.EndsWith( "|" ) ) errorFiles = errorFiles.Substring( 0, errorFiles.Length - 1 );
			if ( foundFiles.EndsWith( "|" ) ) foundFiles = foundFiles.Substring( 0, foundFiles.Length - 1 );

			if ( !string.IsNullOrEmpty( saveResultToFile ) )
			{
				try
				{
					File.WriteAllText( saveResultToFile, foundFiles );
				}
				catch ( Exception ex )
				{
					// A failed write goes to the engine's error handler with the success variable
					// name. Its message is appended to the already trimmed error list with its own
					// separator.
					_engine.HandleError( action, varNSuccess, "", !hideErrors, string.Empty, "", ex );
					errorFiles += ( !string.IsNullOrEmpty( errorFiles ) ? "|" : "" ) + ex.Message;
				}
			}

			// Both variables are written even when their lists are empty, overwriting any earlier
			// value.
			if ( !string.IsNullOrEmpty( saveResultToVar ) )
				_engine.SetVariable( saveResultToVar, foundFiles );

			if ( !string.IsNullOrEmpty( saveErrorToVar ) )
				_engine.SetVariable( saveErrorToVar, errorFiles );
		}
	}
}
