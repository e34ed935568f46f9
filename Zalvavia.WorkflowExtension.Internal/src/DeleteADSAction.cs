/*
 * Deletes a named NTFS alternate data stream from a file, using the Trinet NTFS library. The
 * success variable is set to "true" before the attempt. Every failure, including a stream that
 * does not exist, is routed to HandleError with a message that names the stream and the file. The
 * same variable name is passed along with that message.
 */
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;
using Microsoft.Extensions.Logging;
using Trinet.Core.IO.Ntfs;

namespace Zalvavia.Workflow.Extension.Internal;

public class DeleteADSAction: IWorkflowExtensionAction
{
    private readonly IWorkflowEngine _engine;
    private readonly ILogger<DeleteADSAction> _logger;

    public IEnumerable<string> Parameters { get; } = new HashSet<string>
    {
        "file",
        "stream_name",
        "save_success_to",
        "save_error_to",
        "report_error",
    };

    public DeleteADSAction(
        IWorkflowEngine engine,
        ILogger<DeleteADSAction> logger
    )
    {
        _engine = engine;
        _logger = logger;
    }
    
    public void Execute(IWorkflowAction action, IActionParameters parameters)
    {
        var file = parameters.GetParameterResolved("file");
        var streamName = parameters.GetParameterResolved("stream_name");
        var successVariable = parameters.GetParameterResolved("save_success_to").Trim();
        var errorVariable =  parameters.GetParameterResolved("save_error_to").Trim();
        var reportError = _engine.BoolFromString(parameters.GetParameterResolved("report_error", defaultValue: "false"));
        
        // Success is written before the delete is attempted. On failure, the catch block hands
        // this same name to HandleError.
        if (!string.IsNullOrEmpty(successVariable))
        {
            _engine.SetVariable(successVariable, "true");
        }
        try
        {
            var fileInfo = new FileInfo(file);
            
            // The existence check turns a missing stream into an explicit exception, so it follows
            // the same error path as an I/O failure during the delete.
            if (FileSystem.AlternateDataStreamExists(fileInfo, streamName))
            {
                var stream = FileSystem.GetAlternateDataStream(fileInfo, streamName, FileMode.Open);

                stream.Delete();
            }
            else
            {
                // This exception is caught immediately below. Its text reaches HandleError only
                // through the exception object, and the action message is built in the catch
                // block.
                throw new Exception("Stream not found");
            }
        }
        catch (Exception ex)
        {
            _engine.HandleError(action, successVariable, errorVariable, reportError, string.Empty,
                "Error deleting ADS " + streamName + " from " + file, ex);
        }
    }

    public string Id { get; } = ActionIds.DeleteADS.ToString();
    public string Category { get; } = "Internal";
    public string Subject { get; } = "Alternate NTFS Data Streams";
    public string Name { get; } = "Delete Alternate Data Stream";
    public string LicenseKey { get; } = "General";
}
