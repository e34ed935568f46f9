/*
 * Pauses the workflow for a whole number of seconds by blocking the executing thread. An empty or
 * non-integer seconds_to_wait skips the wait.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;
using Microsoft.Extensions.Logging;

namespace Zalvavia.Workflow.Extension.Internal;

[ExcludeFromCodeCoverage]
public class WaitAction : IWorkflowExtensionAction
{
    private readonly IWorkflowEngine _engine;
    private readonly ILogger<WaitAction> _logger;

    public IEnumerable<string> Parameters { get; } = new HashSet<string>
    {
        "seconds_to_wait"
    };

    public WaitAction(IWorkflowEngine engine, ILogger<WaitAction> logger)
    {
        _engine = engine;
        _logger = logger;
    }

    public string Id { get => ActionIds.Wait.ToString(); }

    public string Category { get => "Internal"; }

    public string Subject { get => "Flow Control"; }

    public string Name { get => "Wait (sleep)"; }

    public string LicenseKey { get => "General"; }

    public void Execute(IWorkflowAction action, IActionParameters parameters)
    {
        string secondsToWait = parameters.GetParameterResolved("seconds_to_wait");

        if (string.IsNullOrEmpty(secondsToWait))
        {
            return;
        }

        // int.TryParse rejects fractions, so "1.5" is logged and skipped, while "2" waits two
        // seconds.
        if (!int.TryParse(secondsToWait, out int seconds))
        {
            _logger.LogError("Error in Wait(). Value is not decimal: {0}", secondsToWait);
            return;
        }

        try
        {
            // Thread.Sleep throws ArgumentOutOfRangeException for negative values and for more
            // than 2147483 seconds, which exceeds int.MaxValue milliseconds. The catch logs these
            // cases instead of failing the action.
            System.Threading.Thread.Sleep(TimeSpan.FromSeconds(seconds));
        }
        catch (Exception e)
        {
            _logger.LogError(e, "Error in Wait()");
        }
    }
}
