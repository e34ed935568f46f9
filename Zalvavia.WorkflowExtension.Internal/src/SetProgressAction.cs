/*
 * Updates the progress variables the engine keeps for the running workflow: overall percent, main
 * and step text, step percent, and whether the engine reports progress itself. Execute writes each
 * text or number only when its parameter is non-empty, so omitted values keep what earlier calls
 * stored. The overall percent is either a literal number or, for "auto", "custom" and
 * "use_anchor_params", a value interpolated between two anchors by the step percent. Any exception
 * in these steps, including ones thrown on purpose, is passed to HandleError.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;
using Microsoft.Extensions.Logging;

namespace Zalvavia.Workflow.Extension.Internal;

[ExcludeFromCodeCoverage]
public class SetProgressAction : IWorkflowExtensionAction
{
    private readonly IWorkflowEngine _engine;
    private readonly ILogger<SetProgressAction> _logger;

    public IEnumerable<string> Parameters { get; } = new HashSet<string>
    {
        "anchor_lower",
        "anchor_upper",
        "progress_percent",
        "progress_text",
        "progress_step_text",
        "progress_step_percent",
        "enable_engine_progress",
        "save_success_to",
        "save_error_to",
        "report_error"
    };

    public SetProgressAction(IWorkflowEngine engine, ILogger<SetProgressAction> logger)
    {
        _engine = engine;
        _logger = logger;
    }

    public string Id { get => ActionIds.SetProgress.ToString(); }

    public string Category { get => "Internal"; }

    public string Subject { get => "Reporting"; }

    public string Name { get => "Set Progress"; }

    public string LicenseKey { get => "General"; }

    public void Execute(IWorkflowAction action, IActionParameters parameters)
    {
        string progressStepText = parameters.GetParameterResolved("progress_step_text");
        string progressStepPercent = parameters.GetParameterResolved("progress_step_percent");
        string progressText = parameters.GetParameterResolved("progress_text");
        string progressPercent = parameters.GetParameterResolved("progress_percent");
        bool enableEngineProgress = _engine.BoolFromString(parameters.GetParameterResolved("enable_engine_progress", false, "false"));
        string anchorLower = parameters.GetParameterResolved("anchor_lower");
        string anchorUpper = parameters.GetParameterResolved("anchor_upper");
        string successVarName = parameters.GetParameterResolved("save_success_to").Trim();
        string errorVarName = parameters.GetParameterResolved("save_error_to").Trim();
        bool reportError = _engine.BoolFromString(parameters.GetParameterResolved("report_error", false, "false"));

        // The success variable is written before any progress work, ahead of the try block.
        if (!string.IsNullOrEmpty(successVarName))
        {
            _engine.SetVariable(successVarName, "true");
        }

        try
        {
            // The stored flag is the inverse of enable_engine_progress, so leaving the parameter
            // out (default false) sets it to true.
            _engine.SetVariable("r_stop_progress_reporting", !enableEngineProgress);

            if (!string.IsNullOrEmpty(progressText))
            {
                _engine.SetVariable("r_progress_info_text", progressText);
            }

            if (!string.IsNullOrEmpty(progressStepText))
            {
                _engine.SetVariable("r_progress_info_step_text", progressStepText);
            }

            // Starts from the step percent already stored, or 0 if unset. An omitted or unparsable
            // progress_step_percent therefore keeps the previous step value for the interpolation
            // below.
            double progressStepPercentage = _engine.GetVariable<double>("r_progress_info_step_percent", 0);
            if (!string.IsNullOrEmpty(progressStepPercent))
            {
                // Parsed with en-US rules, so "42.5" reads as 42.5. On a format error the
                // exception is logged and the previous value is written back.
                try { progressStepPercentage = Convert.ToDouble(progressStepPercent, new CultureInfo("en-US")); }
                catch (Exception e) { _logger.LogError(e, ""); } // don't care
                _engine.SetVariable("r_progress_info_step_percent", progressStepPercentage);
            }

            if (!string.IsNullOrEmpty(progressPercent))
            {
                if (progressPercent.Equals("auto", StringComparison.InvariantCultureIgnoreCase)
                    || progressPercent.Equals("custom", StringComparison.InvariantCultureIgnoreCase)
                    || progressPercent.Equals("use_anchor_params", StringComparison.InvariantCultureIgnoreCase))
                {
                    // All three interpolating modes need progress_step_percent to be given in this
                    // call; without it, the exception goes to the outer catch.
                    if (string.IsNullOrEmpty(progressStepPercent))
                    {
                        throw new Exception("Missing step percent value for main progress 'auto' or 'custom'.");
                    }

                    if (progressPercent.Equals("auto", StringComparison.InvariantCultureIgnoreCase))
                    {
                        int anchorCount = _engine.GetVariable<int>("p_progress_anchor_count", 0);
                        int completedAnchors = _engine.GetVariable<int>("p_progress_anchors_completed", 0);

                        // The anchors split 0 to 100 evenly. With 4 anchors and 1 completed, lower
                        // is 25 and upper is 50, and a step percent of 40 gives 25 + 25 * 40 / 100
                        // = 35. The products are computed as int before being stored as double.
                        double lowerAnchorValue = completedAnchors * 100 / anchorCount;
                        double upperAnchorValue = (completedAnchors + 1) * 100 / anchorCount;
                        double estimatedProgress = lowerAnchorValue + (upperAnchorValue - lowerAnchorValue) * progressStepPercentage / 100;
                        _engine.SetVariable("r_progress_info_percent", estimatedProgress);
                    }
                    else
                    {
                        double lowerAnchorValue;
                        double upperAnchorValue;
                        // Both anchors must parse as integers. If either does not, HandleError is
                        // called, but the method goes on with the evenly spaced anchors that
                        // 'auto' uses.
                        if (!int.TryParse(anchorLower, out int anchorLowVal) || !int.TryParse(anchorUpper, out anchorLowVal))
                        {
                            _engine.HandleError(action, successVarName, errorVarName, reportError, string.Empty, "Missing lower or upper anchor for main progress 'custom'. Defaulting to 'auto'.");
                            int anchorCount = _engine.GetVariable<int>("p_progress_anchor_count", 0);
                            int completedAnchors = _engine.GetVariable<int>("p_progress_anchors_completed", 0);

                            lowerAnchorValue = completedAnchors * 100 / anchorCount;
                            upperAnchorValue = (completedAnchors + 1) * 100 / anchorCount;
                        }
                        else
                        {
                            // Custom anchors "20" and "60" with a step percent of 50 give 20 + 40
                            // * 50 / 100 = 40.
                            lowerAnchorValue = double.Parse(anchorLower);
                            upperAnchorValue = double.Parse(anchorUpper);
                        }

                        double estimatedProgress = lowerAnchorValue + (upperAnchorValue - lowerAnchorValue) * progressStepPercentage / 100;
                        // Only this path rounds, to one decimal place; the 'auto' result is stored
                        // unrounded.
                        estimatedProgress = Math.Round(estimatedProgress, 1);
                        _engine.SetVariable("r_progress_info_percent", estimatedProgress);
                    }
                }
                else
                {
                    // Any other text must be an invariant-culture number such as "75.5"; otherwise
                    // the FormatException reaches the outer catch.
                    _engine.SetVariable("r_progress_info_percent", double.Parse(progressPercent, CultureInfo.InvariantCulture));
                }
            }
        }
        catch (Exception e)
        {
            _engine.HandleError(action, successVarName, errorVarName, reportError, string.Empty, "Error setting progress", e);
        }
    }
}
