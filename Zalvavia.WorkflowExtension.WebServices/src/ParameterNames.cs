/*
 * Parameter keys used both in the action's declared parameter set and in its lookups during
 * Execute. Each constant's value is the exact name resolved from the action's parameters, so
 * renaming a value changes what workflows must supply. Related options share a prefix, such as the
 * client_certificate_ group and the save_ targets that receive results.
 */
namespace Zalvavia.Workflow.Extension.WebServices;

public static class ParameterNames
{
    public const string AuthenticationLevel = "authentication_level";
    public const string AutomaticDecompression = "automatic_decompression";
    public const string ClientCertificateStorelocation = "client_certificate_storelocation";
    public const string ClientCertificateStorename = "client_certificate_storename";
    public const string ClientCertificateSubject = "client_certificate_subject";
    public const string ClientCertificateThumbprint = "client_certificate_thumbprint";
    public const string ContentType = "content_type";
    public const string Data = "data";
    /// <summary>
    /// Only the first form-data part is named here. Further parts such as form_data_2 are found
    /// through FormDataRootRegex.
    /// </summary>
    public const string FormData1 = "form_data_1";
    public const string LoadRequestBodyFrom = "load_request_body_from";
    public const string LogRequest = "log_request";
    public const string Method = "method";
    public const string ReportError = "report_error";
    public const string RequestXml = "request_xml";
    public const string SaveCommunicationSuccessTo = "save_communication_success_to";
    public const string SaveErrorTo = "save_error_to";
    public const string SaveResponseCodeTo = "save_response_code_to";
    public const string SaveResponseHeadersTo = "save_response_headers_to";
    public const string SaveResponseTo = "save_response_to";
    public const string SaveResponseToFile = "save_response_to_file";
    public const string SaveSuccessTo = "save_success_to";
    public const string SoapAction = "soap_action";
    public const string Timeout = "timeout";
    public const string Url = "url";
    public const string UserName = "user_name";
    /// <summary>
    /// The resolved value passes through the engine's Decrypt before it is used as the credential
    /// password.
    /// </summary>
    public const string UserPassword = "user_password";
}
