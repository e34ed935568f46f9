using Zalvavia.Workflow.Backbones;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;

namespace Zalvavia.Workflow.Extension.General
{
	/// <summary>
	/// Create Symbolic Link
	/// </summary>	
	public class CreateSymbolicLinkAction : IWorkflowExtensionAction
	{
		private readonly IWorkflowEngine _engine;
		private readonly ILogger<CreateSymbolicLinkAction> _logger;

		/// <summary>
		/// Create an instance of the class which is invoked by the DI framework with parameters injected by the core framework.
		/// </summary>
		/// <param name="logger"></param>
		public CreateSymbolicLinkAction(IWorkflowEngine engine, ILogger<CreateSymbolicLinkAction> logger)
		{
			_engine = engine;
			_logger = logger;
		}
		/// <summary>
		/// Gets the parameters for the action which are supported by this extension.
		/// </summary>
		/// <returns>List of parameters</returns>
		public IEnumerable<string> Parameters { get; } = new HashSet<string>
		{
			"target",
			"path",
			"replace_existing",
			"save_success_to",
			"report_error",
			"save_error_to",
			"create_folder_structure"
		};
		/// <summary>Gets the id of the action which must be unique</summary>
		public string Id { get => ActionIds.CreateSymbolicLink.ToString(); }
		/// <summary>Gets the category of the action</summary>
		public string Category { get => "General"; }
		/// <summary>Gets the subject of the action</summary>
		public string Subject { get => "Symbolic Links"; }
		/// <summary>Gets the name of the action</summary>
		public string Name { get => "Create Symbolic Link"; }
		/// <summary>Gets the license key of the action</summary>
		public string LicenseKey { get => "General"; }
		/// <summary>
		/// Execute the extension action
		/// </summary>
		/// <param name="action">Action which gets executed</param>
		/// <param name="parameters">Parameters of the action (template)</param>
		public void Execute(IWorkflowAction action, IActionParameters parameters)
		{
			string saveSuccessTo = parameters.GetParameterResolved("save_success_to").Trim();
			string saveErrorTo = parameters.GetParameterResolved("save_error_to").Trim();
			bool reportError = _engine.BoolFromString(parameters.GetParameterResolved("report_error", false, "false"));
			string path = parameters.GetParameterResolved("path").Trim();
			string target = parameters.GetParameterResolved("target").Trim();
			bool replaceExisting = _engine.BoolFromString(parameters.GetParameterResolved("replace_existing", false, "false"));
			bool createFolderStructure = _engine.BoolFromString(parameters.GetParameterResolved("create_folder_structure", false, "false"));

			try
			{
				// Takes everything before the last separator as the parent folder. If the path has
				// no separator, LastIndexOf returns -1 and Substring throws, which lands in the
				// catch below.
				var folder = path.Substring(0, path.LastIndexOf(Path.DirectorySeparatorChar));
				// The non-short-circuit '&' evaluates both sides, so Directory.Exists always runs.
				// It only matters when folder creation is requested.
				if (!Directory.Exists(folder) & createFolderStructure)
				{
					Directory.CreateDirectory(folder);
				}

				// The link type follows the target. A target that is not an existing folder,
				// including one that does not exist, gets a file link.
				bool isTargetFolder = Directory.Exists(target);
				// Only an empty directory or a file at the link path can be removed. A non-empty
				// directory makes Directory.Delete throw.
				if (replaceExisting)
				{
					if (Directory.Exists(path) & replaceExisting)
					{
						Directory.Delete(path);
					}
					if (File.Exists(path) & replaceExisting)
					{
						File.Delete(path);
					}
				}

				bool createdSuccessfully = false;

				if (isTargetFolder)
				{
					Directory.CreateSymbolicLink(path, target);
					// Success means the fully resolved link points back to the given target,
					// compared case-insensitively. A relative target or a different spelling of
					// the path therefore reads as failure even when the link exists. Resolution
					// errors are swallowed and also count as failure.
					try
					{
						createdSuccessfully = Directory.ResolveLinkTarget(path, true)?.FullName?.Equals(target, StringComparison.CurrentCultureIgnoreCase) ?? false;
					}
					catch { }
				}
				else
				{
					File.CreateSymbolicLink(path, target);
					try
					{
						createdSuccessfully = File.ResolveLinkTarget(path, true)?.FullName?.Equals(target, StringComparison.CurrentCultureIgnoreCase) ?? false;
					}
					catch { }
				}

				if (!string.IsNullOrEmpty(saveSuccessTo))
				{
					// Stored as a bool here, whereas the other steps write the strings "true" and
					// "false".
					_engine.SetVariable(saveSuccessTo, createdSuccessfully);
				}

				// Creating the link without an exception is not enough. A failed check reports
				// through the error variable and findings instead of HandleError.
				if(!createdSuccessfully)
				{
					if (!string.IsNullOrEmpty(saveErrorTo))
					{
						_engine.SetVariable(saveErrorTo, _engine.Localization.GetWithDefault("i18n_txt_rpt_general_could_not_create_symlink",
								"Symbolic link could not be created. Check user permission in SecPol."));
					}
					if(reportError)
					{
						_engine.Reporting.AddFinding(action, modParams: parameters.ModParams,
							subjectDetailsText: "Error",
							overrideActivitySubject: false,
							useRawText: false,
							findingItems: _engine.Localization.AddWrapperWithDefault("i18n_txt_rpt_general_could_not_create_symlink",
								"Symbolic link could not be created. Check user permission in SecPol."));
					}
				}
			}
			catch (Exception ex)
			{
				_engine.HandleError(action, saveSuccessTo, saveErrorTo, reportError, string.Empty,
					_engine.Localization.AddWrapperWithDefault("i18n_txt_rpt_general_could_not_create_symlink",
					"Symbolic link could not be created.Check user permission in SecPol."), ex);
			}
		}
	}
}
