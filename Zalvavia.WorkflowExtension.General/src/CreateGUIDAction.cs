/*
 * Stores a newly generated GUID as text in a named engine variable; the variable name is the only
 * input it takes.
 */
using Microsoft.Extensions.Logging;
using System;
using System.Collections;
using System.Collections.Generic;
using Zalvavia.Workflow.Backbones;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;
using Microsoft.Extensions.DependencyInjection;

namespace Zalvavia.Workflow.Extension.General
{
	/// <summary>
	/// Create GUID
	/// </summary>	
	public class CreateGUIDAction : IWorkflowExtensionAction
	{
		#region Init

		private readonly IWorkflowEngine _engine;
		private readonly ILogger<CreateGUIDAction> _logger;

		public IEnumerable<string> Parameters
		{ get; } = new HashSet<string> { "save_to" };

		public CreateGUIDAction(IWorkflowEngine engine, ILogger<CreateGUIDAction> logger)
		{
			_engine = engine;
			_logger = logger;
		}


		#endregion

		public string Id { get => ActionIds.CreateGUID.ToString(); }
		public string Category { get => "General"; }
		public string Subject { get => "Variable"; }
		public string Name { get => "Create GUID"; }
		public string LicenseKey { get => "General"; }

		public void Execute(IWorkflowAction action, IActionParameters parameters)
		{
			var saveResultTo = parameters.GetParameterResolved("save_to").Trim();
			// A blank or whitespace-only variable name makes the action do nothing and report
			// nothing.
			if (!string.IsNullOrEmpty(saveResultTo))
			{
				// Guid.ToString() with no format gives the 36-character hyphenated lowercase form,
				// so each run stores a fresh value of that shape.
				_engine.SetVariable(saveResultTo, Guid.NewGuid().ToString());
			}
		}

	}

}
