/*
 * Ensures a folder exists at the resolved path, optionally wiping an existing one first. Execute
 * reads its parameters and marks the success variable "false". It then creates the folder, or,
 * when overwriting is on, deletes the existing folder with all its contents and creates it empty,
 * and finally marks success "true". Any exception from the file system goes to the engine's
 * HandleError together with the success and error variable names.
 */
using Microsoft.Extensions.Logging;
using System;
using System.IO;
using System.Collections.Generic;
using System.Collections;
using Zalvavia.Workflow.Backbones;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;
using Microsoft.Extensions.DependencyInjection;


namespace Zalvavia.Workflow.Extension.General
{
	/// <summary>
	/// Create Folder
	/// </summary>	
	public class CreateFolderAction : IWorkflowExtensionAction
	{
		#region Init

		private readonly IWorkflowEngine _engine;
		private readonly ILogger<CreateFolderAction> _logger;

		public IEnumerable<string> Parameters
		{ get; } = new HashSet<string> { "path", "overwrite_existing_folder", "save_success_to", "report_error", "save_error_to" };

		public CreateFolderAction(IWorkflowEngine engine, ILogger<CreateFolderAction> logger)
		{
			_engine = engine;
			_logger = logger;
		}
		#endregion

		public string Id { get => ActionIds.CreateFolder.ToString(); }
		public string Category { get => "General"; }
		public string Subject { get => "Files and folders"; }
		public string Name { get => "Create Folder"; }
		public string LicenseKey { get => "General"; }

		public void Execute(IWorkflowAction action, IActionParameters parameters)
		{
			string path = parameters.GetParameterResolved("path");
			bool overwritePath = _engine.BoolFromString(parameters.GetParameterResolved("overwrite_existing_folder", false, "false"));
			string saveSuccessTo = parameters.GetParameterResolved("save_success_to").Trim();
			bool reportError = _engine.BoolFromString(parameters.GetParameterResolved("report_error", false, "false"));
			string saveErrorTo = parameters.GetParameterResolved("save_error_to").Trim();

			if (!string.IsNullOrEmpty(saveSuccessTo))
			{
				_engine.SetVariable(saveSuccessTo, "false");
			}
			// An empty path ends the action with no error reported, leaving the success variable
			// at "false" if one was named.
			if (string.IsNullOrEmpty(path))
			{
				return;
			}

			try
			{
				if (!Directory.Exists(path))
				{
					Directory.CreateDirectory(path);
				}
				else
				{
					// Without overwrite an existing folder is kept as it is and still counts as
					// success; with it, the recursive Directory.Delete removes every file and
					// subfolder before the folder is recreated.
					if (overwritePath)
					{
						Directory.Delete(path, true);
						Directory.CreateDirectory(path);
					}
				}

				if (!string.IsNullOrEmpty(saveSuccessTo))
				{
					_engine.SetVariable(saveSuccessTo, "true");
				}
			}
			catch (Exception ex)
			{
				_engine.HandleError(action, saveSuccessTo, saveErrorTo, reportError, string.Empty, "Error creating folder " + path, ex);
			}
		}
	}
}
