/*
 * Matches the direct entries of a folder against a comma-separated list of regex patterns.
 * Depending on check_type, it reports entries that match no pattern, patterns that match no entry,
 * or both. The status variable starts at "true", and every failure path below sets it to "false".
 * A single pass filters entries to files or folders, tests each pattern, counts hits, records
 * which patterns matched and builds a '|'-joined name list. The later missing-pattern checks read
 * that list, the counter and the set. Any exception inside the pass goes to the engine's error
 * handler.
 */
using Zalvavia.Workflow.Common;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;

namespace Zalvavia.Workflow.Extension.General
{
	/// <summary>
	/// Checks the contents of a given folder.
	/// </summary>
	public class CheckFolderContentAction : IWorkflowExtensionAction
	{
		private readonly IWorkflowEngine _engine;
		private readonly ILogger< CheckFolderContentAction > _logger;
		public IEnumerable< string > Parameters { get; } = new HashSet< string >
		{
			"path",
			"file_list",
			"check_type",
			"check_folders_or_files",
			"save_success_to",
			"hide_errors",
			"save_result_to"
		};
		public CheckFolderContentAction( IWorkflowEngine engine, ILogger< CheckFolderContentAction > logger )
		{
			_engine = engine;
			_logger = logger;
		}

		public string Id => ActionIds.CheckFolderContent.ToString();
		public string Category => "General";
		public string Subject => "Files and folders";
		public string Name => "Folder content";
		public string LicenseKey => "General";

		public void Execute( IWorkflowAction action, IActionParameters parameters )
		{
			bool hideErrors = _engine.BoolFromString( parameters.GetParameterResolved( "hide_errors", false, "false" ) );

			string varNSaveStatus = parameters.GetParameterResolved( "save_success_to", false, string.Empty );
			if ( !string.IsNullOrEmpty( varNSaveStatus ) ) _engine.SetVariable( varNSaveStatus, "true" );
			string varNSaveResult = parameters.GetParameterResolved( "save_result_to", false, string.Empty ).Trim();

            string path = parameters.GetParameterResolved( "path", false, string.Empty );
            // An empty or missing path ends the run with a folder-not-found finding that shows the
            // path wrapped in brackets.
            if ( string.IsNullOrEmpty( path ) || !Directory.Exists( path ) ) {
                //directory not found
                if ( !hideErrors )
                    _engine.Reporting.AddFinding(
                        action,
                        null, 
                        parameters.ModParams,
                        _engine.Localization.AddWrapper( "i18n_txt_rpt_general_folder_not_found" ),
                        true,
                        false,
                        false,
                        "[" + path + "]"
                    );

                if ( !string.IsNullOrEmpty( varNSaveStatus ) )
                    _engine.SetVariable( varNSaveStatus, "false" );

                return;
            }

            DirectoryInfo boxFolder;

			try
			{
				boxFolder = new DirectoryInfo( path );
			}
			catch ( Exception ex )
			{
				_logger.LogError( ex, "Error in CheckFolderContent: {0}", path );

				if ( !hideErrors )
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

				if ( !string.IsNullOrEmpty( varNSaveStatus ) )
					_engine.SetVariable( varNSaveStatus, "false" );

				return;
			}

			if ( !boxFolder.Exists )
			{
				if ( !hideErrors )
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

				if ( !string.IsNullOrEmpty( varNSaveStatus ) )
					_engine.SetVariable( varNSaveStatus, "false" );

				return;
			}

			string fileList = parameters.GetParameterResolved( "file_list", true );
			if ( string.IsNullOrEmpty( fileList ) )
				fileList = string.Empty;

			// Empty entries are kept, so an empty file_list gives the single pattern "", which
			// matches every name.
			string[] fileNames = fileList.Split( ',' );
			string
				checkType = parameters.GetParameterResolved( "check_type", false, "files" ),
				checkFoldersOrFiles = parameters.GetParameterResolved( "check_folders_or_files", false, "files" );

			// Any value other than "files" or "folders", compared case-sensitively, lets both
			// files and folders through the filter below.
			if ( string.IsNullOrEmpty( checkFoldersOrFiles ) )
				checkFoldersOrFiles = "files";

			int foundFilesCounter = 0;
			var matchedPatterns = new HashSet< string >();
			string
				foundFiles = string.Empty,
				out_val = string.Empty;

			try
			{
				// Only direct entries are listed; subfolders are not searched.
				foreach ( FileSystemInfo finfo in boxFolder.GetFileSystemInfos() )
				{
					var updatedFile = false;
					if ( checkFoldersOrFiles.Equals( "files" ) )
					{
						FileAttributes attFile = finfo.Attributes & FileAttributes.Directory;
						if ( attFile.Equals( FileAttributes.Directory ) ) continue;
					}
					if ( checkFoldersOrFiles.Equals( "folders" ) )
					{
						FileAttributes attFile = finfo.Attributes & FileAttributes.Directory;
						if ( !attFile.Equals( FileAttributes.Directory ) ) continue;
					}
					foreach ( string t in fileNames )
					{
						// Patterns are unanchored regexes, so "log" matches any name containing it. An
						// invalid pattern throws here and is handled by the catch below.
						var r = new Regex( t ); // use regex for comparison
						if ( !r.IsMatch( finfo.Name ) ) continue;

						// The counter counts pattern hits, not entries. A name matched by two
						// patterns adds 2, and foundFiles gets the name twice.
						++foundFilesCounter;
						matchedPatterns.Add( t );
						updatedFile = true; //match found
						foundFiles = foundFiles + "|" + finfo.Name;

						if ( string.IsNullOrEmpty( varNSaveResult ) ) continue;

						try
						{
							// The result variable is appended to and never reset, so names from
							// earlier runs stay. If reading it throws, the list restarts with this
							// name alone.
							out_val = _engine.GetVariable< string >( varNSaveResult );
							out_val = out_val + "|" + finfo.Name;
						}
						catch
						{
							out_val = finfo.Name;
						}
						_engine.SetVariable( varNSaveResult, out_val );
					}
					// Only check types "0" and "2" report entries that matched no pattern. Each
					// such entry gets one finding, with a files or folders message chosen by the
					// filter setting.
					if ( !checkType.Equals( "0" ) && !checkType.Equals( "2" ) )
						continue; //if not in non-match mode or there's a match we can proceed

					if ( updatedFile ) continue;

					if ( !string.IsNullOrEmpty( varNSaveStatus ) )
						_engine.SetVariable( varNSaveStatus, "false" );

					if ( checkFoldersOrFiles.Equals( "files" ) )
					{
						if ( !hideErrors )
							_engine.Reporting.AddFinding(
								action,
	                            null, 
								parameters.ModParams,
								_engine.Localization.AddWrapper( "i18n_txt_rpt_general_invalid_files_found" ),
								false,
								false,
								false,
								finfo.FullName
							);
					}
					else
					{
						if ( !hideErrors )
							_engine.Reporting.AddFinding(
								action,
	                            null, 
								parameters.ModParams,
								_engine.Localization.AddWrapper( "i18n_txt_rpt_general_invalid_folders" ),
								false,
								false,
								false,
								finfo.FullName
							);
					}
				}

				//there's no file found at all
				if ( ( checkType.Equals( "3" ) || checkType.Equals( "2" ) ) && foundFilesCounter == 0 )
				{
					if ( !string.IsNullOrEmpty( varNSaveStatus ) )
						_engine.SetVariable( varNSaveStatus, "false" );

					foreach ( string f in fileNames )
					{
						if ( !hideErrors )
							_engine.Reporting.AddFinding(
								action,
	                            null, 
								parameters.ModParams,
								_engine.Localization.AddWrapper( "i18n_txt_rpt_general_missing_files" ),
								false,
								false,
								false,
								_engine.Reporting.GetReportStringFromRegex( f )
							);
					}
				}


				//report specified files that are missing (check type 1, or 0 with a non-empty pattern)
				if ( !checkType.Equals( "1" ) && ( !checkType.Equals( "0" ) || fileList.Equals( "^$" ) ) )
					return;

				// If every distinct pattern has matched at least one entry, the per-pattern check is skipped.
				if ( matchedPatterns.Count == fileNames.Length )
					return;

				// Each pattern is tested against the found names. foundFiles is either empty or
				// starts with "|", so the split always yields an empty first element. A pattern
				// that matches the empty string, such as "^$" or ".*", therefore always counts as
				// found. With a repeated pattern, as in "a,a", the set holds fewer items than the
				// list, so this loop runs even when every pattern matched.
				foreach ( string f in fileNames )
				{
					var isFound = false;
					string[] names = foundFiles.Split( '|' );

					foreach ( string t in names )
					{
						var r = new Regex( f ); // use regex for comparison
						if ( r.IsMatch( t ) )
							isFound = true;
					}
					if ( isFound ) continue;

					if ( !string.IsNullOrEmpty( varNSaveStatus ) )
						_engine.SetVariable( varNSaveStatus, "false" );

					// The missing pattern is shown through GetReportStringFromRegex rather than as
					// the raw regex.
					if ( !hideErrors )
						_engine.Reporting.AddFinding(
							action,
	                        null, 
							parameters.ModParams,
							_engine.Localization.AddWrapper( "i18n_txt_rpt_general_missing_files" ),
							false,
							false,
							false,
							_engine.Reporting.GetReportStringFromRegex( f )
						);
				}
			}
			catch ( Exception ex )
			{
				// An invalid file_list pattern throws in the Regex constructor. The error handler sets
				// the status to false and reports the error unless hide_errors is set.
				_engine.HandleError( action, varNSaveStatus, "", !hideErrors, string.Empty, "", ex );
			}
		}
	}
}
