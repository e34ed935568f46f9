/*
 * Reads a named NTFS alternate data stream of a file and delivers its contents to a variable as
 * decoded text, to an output file as raw bytes, or to both. The success variable is set to "true"
 * before any work starts. A missing file, a missing stream, or a failure while reading, decoding
 * or writing each raises an exception. A single catch block handles all of these and passes a
 * message naming the stream and the file to HandleError. The stream is opened separately for each
 * destination.
 */
using System.Text;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;
using Microsoft.Extensions.Logging;
using Trinet.Core.IO.Ntfs;

namespace Zalvavia.Workflow.Extension.Internal;

public class GetADSAction: IWorkflowExtensionAction
{
    private readonly IWorkflowEngine _engine;
    private readonly ILogger<GetADSAction> _logger;
    public IEnumerable<string> Parameters { get; } = new HashSet<string>
    {
        "file",
        "stream_name",
        "save_to_file",
        "save_to_var",
        "save_success_to",
        "save_error_to",
        "report_error",
        "encoding",
        "use_indirection",
    };

    public GetADSAction(
        IWorkflowEngine engine,
        ILogger<GetADSAction> logger)
    {
        _engine = engine;
        _logger = logger;
    }
    
    public void Execute(IWorkflowAction action, IActionParameters parameters)
    {
        var file = parameters.GetParameterResolved("file", false);
        var streamName = parameters.GetParameterResolved("stream_name", false);
        var encoding = parameters.GetParameterResolved("encoding", false);
        var varToSaveOutput = parameters.GetParameterResolved("save_to_var", false);
        // use_indirection chooses between SetVariableWithIndirection and SetVariable for the text
        // output. It defaults to "false".
        var useIndirection = _engine.BoolFromString(parameters.GetParameterResolved("use_indirection", defaultValue: "false"));
        var fileToSaveOutput = parameters.GetParameterResolved("save_to_file");
        var successVariable = parameters.GetParameterResolved("save_success_to");
        var errorVariable = parameters.GetParameterResolved("save_error_to");
        var reportError = _engine.BoolFromString(
            parameters.GetParameterResolved("report_error", defaultValue: "false"));

        if (!string.IsNullOrEmpty(successVariable))
        {
            _engine.SetVariable(successVariable, "true");
        }
        try
        {
            // A missing file goes through HandleError like any other failure.
            if (!File.Exists(file))
            {
                throw new FileNotFoundException();
            }
        
            var fileInfo = new FileInfo(file);
            
            // A missing stream is turned into an exception at the end of this if, so it shares the
            // one error path.
            if (FileSystem.AlternateDataStreamExists(fileInfo, streamName))
            {
                var stream = FileSystem.GetAlternateDataStream(fileInfo, streamName, FileMode.Open);
                
                // Text output happens only when a variable name is given. Omitting both the
                // variable and the file leaves the stream unread.
                if (!string.IsNullOrEmpty(varToSaveOutput))
                {
                    using (var streamToRead = stream.OpenRead())
                    {
                        // The buffer is sized to the full stream length, so the whole stream is
                        // held in memory at once.
                        var bytes = new byte[streamToRead.Length];
                        streamToRead.Read(bytes, 0, bytes.Length);

                        var output = "";
                        
                        // "UTF16" and "Unicode" both decode as little-endian UTF-16. Any other
                        // name, including null, falls back to ASCII, which replaces every byte
                        // above 127 with '?'.
                        switch (encoding)
                        {
                            case "ASCII":
                                output = Encoding.ASCII.GetString(bytes, 0, bytes.Length);
                                break;
                            case "UTF7":
                                output = Encoding.UTF7.GetString(bytes, 0, bytes.Length);
                                break;
                            case "UTF8":
                                output = Encoding.UTF8.GetString(bytes, 0, bytes.Length);
                                break;
                            case "UTF16":
                                output = Encoding.Unicode.GetString(bytes, 0, bytes.Length);
                                break;
                            case "UTF32":
                                output = Encoding.UTF32.GetString(bytes, 0, bytes.Length);
                                break;
                            case "Unicode":
                                output = Encoding.Unicode.GetString(bytes, 0, bytes.Length);
                                break;
                            case "BigEndianUnicode":
                                output = Encoding.BigEndianUnicode.GetString(bytes, 0, bytes.Length);
                                break;
                            default:
                                output = Encoding.ASCII.GetString(bytes, 0, bytes.Length);
                                break;
                        }
                        
                        // set variable
                        if (useIndirection)
                        {
                            _engine.SetVariableWithIndirection(varToSaveOutput, output);
                        }
                        else
                        {
                            _engine.SetVariable(varToSaveOutput, output);
                        }
                    }
                }
                // copy to file
                if (!string.IsNullOrEmpty(fileToSaveOutput))
                {
                    // A fresh read handle is opened here, so copying to the file does not depend
                    // on whether the variable branch already read the stream.
                    using (var streamToRead = stream.OpenRead())
                    using (var outputFile = new FileStream(fileToSaveOutput, FileMode.Create, FileAccess.ReadWrite))
                    {
                        streamToRead.Seek(0, SeekOrigin.Begin);
                        streamToRead.CopyTo(outputFile);
                    }
                }
            }
            else
            {
                // Caught just below and reported with the same "Error getting ADS" message as any
                // other failure.
                throw new Exception("Stream not found");
            }
        }
        catch (Exception ex)
        {
            _engine.HandleError(action, successVariable, errorVariable, reportError, string.Empty,
                "Error getting ADS " + streamName + " from " + file, ex);
        }
    }

    public string Id { get; } = ActionIds.GetADS.ToString();
    public string Category { get; } = "Internal";
    public string Subject { get; } = "Alternate NTFS Data Streams";
    public string Name { get; } = "Get Alternate Data Stream";
    public string LicenseKey { get; } = "General";
}
