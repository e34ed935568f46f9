/*
 * Reports each file in a folder, or one named file, whose byte size lies inside a lower and an
 * upper bound, and the bounds can differ by extension. Execute reads the parameters and parses
 * check_mode into Utils.FileCheckMode, and stops if that fails. It then opens the start folder and
 * reports a finding if that fails or the folder does not exist. The two bound lists are parsed
 * into dictionaries keyed by lowercase extension or "*.*". Each listed file takes the most
 * specific bound from each dictionary, and its length is compared against both.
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
	/// Provides an action to check file sizes in a given interval.
	/// </summary>
	public class CheckFileSizeIntervalAction : IWorkflowExtensionAction
	{
		private readonly IWorkflowEngine _engine;
		private readonly ILogger< CheckFileSizeIntervalAction > _logger;

		public IEnumerable< string > Parameters { get; } = new HashSet< string >
		{
			"path",
			"file_sizes_from",
			"file_sizes_to",
			"filter",
			"check_mode"
		};

		public CheckFileSizeIntervalAction( IWorkflowEngine engine, ILogger< CheckFileSizeIntervalAction > logger )
		{
			_engine = engine;
			_logger = logger;
		}
		public string Id => ActionIds.CheckFileSizeInterval.ToString();
		public string Category => "General";
		public string Subject => "Files and folders";
		public string Name => "Check file size in interval";
		public string LicenseKey => "General";

		public void Execute( IWorkflowAction action, IActionParameters parameters )
		{
			string
				path = parameters.GetParameterResolved( "path" ),
				checkMode = parameters.GetParameterResolved( "check_mode" ),
				filter = parameters.GetParameterResolved( "filter", true ),
				parValueFrom = parameters.GetParameterResolved( "file_sizes_from", true ),
				parValueTo = parameters.GetParameterResolved( "file_sizes_to", true );

			if ( string.IsNullOrEmpty( path ) ) path = string.Empty;
			if ( string.IsNullOrEmpty( parValueFrom ) ) parValueFrom = string.Empty;
			if ( string.IsNullOrEmpty( parValueTo ) ) parValueTo = string.Empty;
			if ( string.IsNullOrEmpty( filter ) ) filter = ".*";

			Utils.FileCheckMode createMode;
			// Enum.TryParse is case-sensitive and fails on a null or empty check_mode; in that
			// case the action only logs and returns, with no finding.
			if ( !Enum.TryParse( checkMode, out createMode ) )
			{
				_logger.LogError( "CheckFileSize invoked with invalid mode: {0}", checkMode );
				return;
			}
			DirectoryInfo startFolder;
			try
			{
				if ( createMode == Utils.FileCheckMode.single_file )
				{
					// In single_file mode the search starts in the folder that holds path. A bare
					// file name gives an empty folder name, which the DirectoryInfo constructor
					// rejects, so the catch below reports it.
					string dirName = Path.GetDirectoryName( path );
					if ( string.IsNullOrEmpty( dirName ) ) dirName = string.Empty;

					startFolder = new DirectoryInfo( dirName );
				}
				else
				{
					startFolder = new DirectoryInfo( path );
				}
			}
			catch ( Exception ex )
			{
				_logger.LogError( ex, "Error in CheckFileSizeInterval: {0}", path );
				_engine.Reporting.AddFinding(
					action,
                    null, 
					parameters.ModParams,
					_engine.Localization.AddWrapper( "i18n_rpt_cannot_find_file_or_folder" ),
					true,
					false,
					false,
					path
				);
				return;
			}

			if ( !startFolder.Exists )
			{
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
				return;
			}

			//parse parameters
			var dictFrom = new Dictionary< string, long >();
			// Each comma-separated entry is either "ext=bytes" or bare bytes, which becomes the
			// "*.*" default. For "100,log=2048" the dictionary holds *.*=100 and log=2048. A
			// duplicate key or a non-numeric size throws here, outside any try, and leaves
			// Execute.
			foreach ( string valuePair in parValueFrom.Split( new[] { ',' }, StringSplitOptions.RemoveEmptyEntries ) )
			{
				string[] pair;
				if ( valuePair.Contains( "=" ) )
				{
					pair = valuePair.Split( new[] { "=" }, StringSplitOptions.None );
				}
				else
				{
					//key is extension; if ext not specified, then use default
					pair = new[] { "*.*", valuePair };
				}
				dictFrom.Add( pair[ 0 ].ToLower(), Convert.ToInt64( pair[ 1 ] ) );
			}
			// An empty lower bound gives no lower limit, as an empty upper bound gives no upper limit.
			if ( dictFrom.Count == 0 ) dictFrom.Add( "*.*", 0 );

			var dictTo = new Dictionary< string, long >();
			if ( !string.IsNullOrEmpty( parValueTo ) )
			{
				// Unlike the lower list, empty entries are kept here, so a doubled comma yields an
				// empty size string for Convert.ToInt64.
				foreach ( string valuePair in parValueTo.Split( ',' ) )
				{
					string[] pair;
					if ( valuePair.Contains( "=" ) )
					{
						pair = valuePair.Split( new[] { "=" }, StringSplitOptions.None );
					}
					else
					{
						//key is extension; if ext not specified, then use default
						pair = new[] { "*.*", valuePair };
					}
					dictTo.Add( pair[ 0 ].ToLower(), Convert.ToInt64( pair[ 1 ] ) );
				}
			}

			try
			{
				string appPath = _engine.GetVariable< string >( "r_app_path", "?" );
				// String.Replace throws on an empty search string, so an empty app path is swapped
				// for "?" to keep the Replace call below from throwing.
				if ( string.IsNullOrEmpty( appPath ) ) appPath = "?";
                // Only files_recursively descends into subfolders; every other mode lists the top
                // folder only, narrowed by filter, which defaults to ".*".
                foreach ( string file in IO.EnumerateFiles( startFolder.FullName, "*", createMode == Utils.FileCheckMode.files_recursively ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly, filter, _logger, false ) )
				{
					// Single-file mode lists the whole folder and skips every name except path,
					// compared case-insensitively.
					if ( createMode == Utils.FileCheckMode.single_file && !file.Equals( path, StringComparison.InvariantCultureIgnoreCase ) )
						continue;

					// Both bounds start at long.MaxValue. A file whose extension has no lower
					// entry and no "*.*" entry is therefore not reported, while a missing upper
					// entry leaves no upper limit.
					long valueFrom = long.MaxValue;
					long valueTo = long.MaxValue;
					string ext = Path.GetExtension( file ).ToLower();
					
					//check for size limits
					if ( dictFrom.ContainsKey( "*.*" ) ) valueFrom = dictFrom[ "*.*" ];
					if ( dictTo.ContainsKey( "*.*" ) ) valueTo = dictTo[ "*.*" ];

					// An extension entry overrides "*.*", and its key may be written with or
					// without the dot: for "a.log", ".log" is tried first, then "log".
					if ( dictFrom.ContainsKey( ext ) ) valueFrom = dictFrom[ ext ];
					else if ( ext.StartsWith( "." ) )
					{
						string extNoDot = ext.Substring( 1 );
						if ( dictFrom.ContainsKey( extNoDot ) ) valueFrom = dictFrom[ extNoDot ];
					}
					// The upper-bound lookup tries the same two spellings in the same order.
					if ( dictTo.ContainsKey( ext ) ) valueTo = dictTo[ ext ];
					else if ( ext.StartsWith( "." ) )
					{
						ext = ext.Substring( 1 );
						if ( dictTo.ContainsKey( ext ) ) valueTo = dictTo[ ext ];
					}

					var actFile = new FileInfo( Utils.FileExists( file ) );
					// Both bounds are inclusive. The size is shown in KB with format ".00", so
					// 1536 bytes prints "1.50 KB" and 512 bytes prints ".50 KB".
					if ( actFile.Length >= valueFrom && actFile.Length <= valueTo )
					{
                         _engine.Reporting.AddFinding(
                             action,
                             null, 
                             parameters.ModParams,
                             "Files with sizes in specified range", false, false, false,
                             file.Replace( appPath, "" ) + ": " + ( actFile.Length / 1024.0 ).ToString( ".00" ) + " KB" );
                     }
                }
        }
			catch ( Exception exp )
			{
				// Any enumeration or size error ends the run with one error finding that carries
				// the exception message; files already reported stay reported.
				_logger.LogError( exp, action.Activity.Id );
				_engine.Reporting.AddFinding(
					action,
                    null, 
					parameters.ModParams,
					_engine.Localization.AddWrapper( "i18n_txt_rpt_general_error" ),
					true,
					false,
					false,
					exp.Message
				);
				return;
			}
		}
	}
}
