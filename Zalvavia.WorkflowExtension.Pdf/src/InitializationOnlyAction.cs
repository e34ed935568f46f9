/*
 * Defines a registrable action that has no parameters and an empty Execute, so running it changes
 * no state in the engine or the context here. It supplies only its identity, category,
 * Initialization subject, name and license key.
 */
namespace Zalvavia.Workflow.Extension.Pdf;

using System;
using System.Collections.Generic;
using Zalvavia.Workflow.Backbones;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;
using Microsoft.Extensions.Logging;

public class InitializationOnlyAction : PdfiumAction, IWorkflowExtensionAction
{
	/// <summary>
	/// Array.Empty gives the engine an empty parameter list without allocating a new array.
	/// </summary>
	public IEnumerable<string> Parameters { get; } = Array.Empty<string>();
	public InitializationOnlyAction(IWorkflowEngine engine, IBackboneManager backboneManager, IPdfWorkflowContext context, ILogger<InitializationOnlyAction> logger)
		: base(engine, backboneManager, context, logger)
	{
	}
	public virtual string Id
	{
		get { return ActionIds.InitializationOnly.ToString(); }
	}
	public virtual string Category
	{
		get
		{
			return "PDFIUM";
		}
	}
	public string Subject
	{
		get
		{
			return "Initialization";
		}
	}
	public string Name
	{
		get
		{
			return "Init/Reset PDF extension module";
		}
	}
	public string LicenseKey
	{
		get
		{
			return "PDF";
		}
	}
	public virtual void Execute(IWorkflowAction action, IActionParameters parameters)
	{
	}
}
