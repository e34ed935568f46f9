/*
 * Acts as the extension entry point. `Initialize` builds a dependency-injection container holding
 * the engine, lock provider and logger factory, registers the workflow actions found in this
 * assembly, and returns them. `Dispose` releases that container. `HandleMailError` gives the
 * actions one shared way to log a failure and either report it or set the result variable to
 * "false".
 */
using Zalvavia.Workflow.Common;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1.Utilities;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using System.Collections.Generic;

namespace Zalvavia.Workflow.Extension.Mail;

/// <inheritdoc />
public sealed class WorkflowExtensionMail : IWorkflowExtension
{
	/// <summary>
	/// This is null until `Initialize` runs, so `Dispose` uses `?.` on it.
	/// </summary>
	private ServiceProvider _serviceProvider;
	/// <summary>
	/// Each ImapX action overrides `_compatMode` to return `ImapX`.
	/// </summary>
	public enum CompatMode
	{
		MailKit,
		ImapX
	}
	/// <inheritdoc />
	public IEnumerable<IWorkflowExtensionAction> Initialize(IWorkflowEngine engine, ILockProvider lockProvider, ILoggerFactory loggerFactory)
	{
		var serviceCollection = new ServiceCollection();
		serviceCollection.AddSingleton(engine);
		serviceCollection.AddSingleton(lockProvider);
		serviceCollection.AddSingleton(loggerFactory);
		serviceCollection.AddLogging();

		serviceCollection.AddWorkflowActions(typeof(WorkflowExtensionMail).Assembly);

		_serviceProvider = serviceCollection.BuildServiceProvider();

		// The actions are resolved from the container, so their constructor dependencies such as
		// the engine and typed loggers are injected.
		return _serviceProvider.GetServices<IWorkflowExtensionAction>();
	}

	/// <inheritdoc />
	public void Cleanup()
	{
	}

	/// <inheritdoc />
	public int GetMaxThreads()
	{
		return -1;
	}

	/// <inheritdoc />
	public void InitializeThread(object param)
	{
	}

	/// <inheritdoc />
	public void FinalizeThread(object param)
	{
	}

	/// <inheritdoc />
	public void Dispose()
	{
		_serviceProvider?.Dispose();
	}

	/// <summary>
	/// Subject and message are logged as two separate entries. The finding joins them as, for
	/// example, "(smtp_port) abc: " plus the exception text.
	/// </summary>
	internal static void HandleMailError(IWorkflowEngine engine, ILogger logger, IWorkflowAction action, string subject,
		string contextItem, string saveResultTo, string excMessage)
	{
		logger.LogError(subject);
		logger.LogError(excMessage);

		if (string.IsNullOrEmpty(saveResultTo))
		{
			engine.Reporting.AddFinding(action, null, null, subject, false, false, false, contextItem + ": " + excMessage);
		}
		else
		{
			engine.SetVariable(saveResultTo, "false");
		}
	}

	/// <summary>
	///     Extracts a string value.
	/// </summary>
	/// <param name="item">An instance of <see cref="string" />.</param>
	/// <returns>A string, possibly empty, but never <c>null</c>.</returns>
	internal static string GetItemValue(string item)
	{
		// A null item yields an empty string. Otherwise non-XML characters are replaced first, and
		// the result is then made XML compliant.
		if (item != null)
			return XmlHelper.MakeStringXmlCompliant(XmlHelper.ReplaceNonXmlChars(item, true));
		return string.Empty;
	}
}
