/*
 * Sends one HTTP request described by workflow parameters and writes the outcome into workflow
 * variables. Execute first resolves its named parameters and resets the result variables. It then
 * builds an HttpWebRequest in this order: URL, header_ parameters, method, credentials, client
 * certificate, timeout and body. The body chosen depends on the method and the content type. The
 * response fills the status code, header XML, body text or file, and the communication flag, and
 * this also happens for error statuses that arrive with a response. WebServicesHelper supplies the
 * body, method and certificate helpers, and every failure path goes through _engine.HandleError
 * with the same success and error variables.
 */
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;
using Zalvavia.Workflow.Common;
using Microsoft.Extensions.Logging;
using MimeKit;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Xml.Linq;

namespace Zalvavia.Workflow.Extension.WebServices
{
    /// <summary>
    /// The instance holds only the engine and the logger, so all per-call state lives in local
    /// variables inside Execute.
    /// </summary>
    public class CallWebServiceRESTAction
        : IWorkflowExtensionAction
    {
        /// <summary>
        /// Names the action declares. header_ parameters and form-data parts after form_data_1 are
        /// not listed here; Execute finds them by scanning parameters.Names.
        /// </summary>
        public IEnumerable<string> Parameters { get; } =
            new HashSet<string>
            {
                ParameterNames.Url,
                ParameterNames.Method,
                ParameterNames.SaveResponseTo,
                ParameterNames.SaveSuccessTo,
                ParameterNames.ReportError,
                ParameterNames.SaveErrorTo,
                ParameterNames.UserName,
                ParameterNames.UserPassword,
                ParameterNames.ClientCertificateStorelocation,
                ParameterNames.ClientCertificateStorename,
                ParameterNames.ClientCertificateThumbprint,
                ParameterNames.ClientCertificateSubject,
                ParameterNames.Timeout,
                ParameterNames.LogRequest,
                ParameterNames.ContentType,
                ParameterNames.AuthenticationLevel,
                ParameterNames.AutomaticDecompression,
                ParameterNames.Data,
                ParameterNames.LoadRequestBodyFrom,
                ParameterNames.SaveResponseToFile,
                ParameterNames.SaveResponseCodeTo,
                ParameterNames.SaveResponseHeadersTo,
                ParameterNames.SaveCommunicationSuccessTo,
                ParameterNames.FormData1
            };

        private readonly IWorkflowEngine _engine;
        private readonly ILogger<CallWebServiceRESTAction> _logger;

        public CallWebServiceRESTAction(
            IWorkflowEngine engine,
            ILogger<CallWebServiceRESTAction> logger)
        {
            _engine = engine;
            _logger = logger;
        }

        public string Id => ActionIds.CallWebServiceREST.ToString();

        public string Category => MetaDataConstants.Category;

        public string Subject => MetaDataConstants.SubjectWebServices;

        public string Name => "Invoke Web Service (REST)";

        public string LicenseKey => "General";

        /// <summary>
        /// Builds, sends and evaluates one request synchronously. It returns nothing, and results
        /// go only to engine variables, the log and reporting.
        /// </summary>
        public void Execute(IWorkflowAction action, IActionParameters parameters)
        {
            var url = parameters.GetParameterResolved(
                ParameterNames.Url,
                false,
                string.Empty);

            var method = parameters.GetParameterResolved(
                ParameterNames.Method,
                false,
                string.Empty);

            var contentType = parameters.GetParameterResolved(
               ParameterNames.ContentType,
               false,
               string.Empty);

            var user = parameters.GetParameterResolved(
                ParameterNames.UserName);

            var data = parameters.GetParamResolvedWithPasswords(_engine, ParameterNames.Data);

            var dataForLog = parameters.GetParamResolvedWithPasswords(_engine, ParameterNames.Data, false, string.Empty, true);

            var authenticationLevel = parameters.GetParameterResolved(
                ParameterNames.AuthenticationLevel,
                false,
                string.Empty);

            var automaticDecompression = parameters.GetParameterResolved(
                ParameterNames.AutomaticDecompression,
                false,
                string.Empty);

            var pw = parameters.GetParameterResolved(
                ParameterNames.UserPassword);

            // Trimmed, as are saveSuccessTo and saveErrorTo, so a name made only of spaces counts
            // as absent in the IsNullOrEmpty checks below.
            var saveResponseTo = parameters.GetParameterResolved(
                ParameterNames.SaveResponseTo,
                false,
                string.Empty).Trim();

            var saveResponseToFile = parameters.GetParameterResolved(
                ParameterNames.SaveResponseToFile,
                false,
                string.Empty);

            var saveResponseCodeTo = parameters.GetParameterResolved(
                ParameterNames.SaveResponseCodeTo,
                false,
                string.Empty);

            var saveResponseHeadersTo = parameters.GetParameterResolved(
                ParameterNames.SaveResponseHeadersTo,
                false,
                string.Empty);

            var saveSuccessTo = parameters.GetParameterResolved(
                ParameterNames.SaveSuccessTo,
                false,
                string.Empty).Trim();

            var saveCommunicationSuccessTo = parameters.GetParameterResolved(
                ParameterNames.SaveCommunicationSuccessTo,
                false,
                string.Empty);

            // Defaults to "false", so findings are added only when report_error resolves to a true
            // value through BoolFromString.
            var reportError = _engine.BoolFromString(parameters.GetParameterResolved(ParameterNames.ReportError, false, "false"));

            var saveErrorTo = parameters.GetParameterResolved(
                ParameterNames.SaveErrorTo,
                false,
                string.Empty).Trim();

            var logRequest = _engine.BoolFromString(parameters.GetParameterResolved(ParameterNames.LogRequest, false, "false"));

            var timeout = parameters.GetParameterResolved(ParameterNames.Timeout, false, "10000");

            var certStoreLocation = parameters.GetParameterResolved(ParameterNames.ClientCertificateStorelocation, false, string.Empty);

            var certStoreName = parameters.GetParameterResolved(ParameterNames.ClientCertificateStorename, false, string.Empty);

            var certStoreThumbprint = parameters.GetParameterResolved(
                ParameterNames.ClientCertificateThumbprint,
                false,
                string.Empty);

            var certStoreSubject = parameters.GetParameterResolved(
                ParameterNames.ClientCertificateSubject,
                false,
                string.Empty);

            var loadRequestBodyFrom = parameters.GetParameterResolved(
                ParameterNames.LoadRequestBodyFrom,
                false,
                string.Empty);

            // The timeout is in milliseconds. For example, "5000" gives 5000, while a value that
            // Convert.ToInt32 rejects, such as "5s" or an empty string, falls back to 10000.
            int intTimeout;
            try
            {
                intTimeout = Convert.ToInt32(timeout);
            }
            catch
            {
                intTimeout = 10000;
            }

            // Result variables are reset before anything can fail, so an early return leaves the
            // success flags at "false" and the response and error text empty, instead of keeping
            // any earlier value.
            if (!string.IsNullOrEmpty(saveSuccessTo)) _engine.SetVariable(saveSuccessTo, "false");
            if (!string.IsNullOrEmpty(saveCommunicationSuccessTo)) _engine.SetVariable(saveCommunicationSuccessTo, "false");
            if (!string.IsNullOrEmpty(saveResponseTo)) _engine.SetVariable(saveResponseTo, string.Empty);
            if (!string.IsNullOrEmpty(saveErrorTo)) _engine.SetVariable(saveErrorTo, string.Empty);

            HttpWebRequest req;
            try
            {
                // Create throws for a malformed URL, and the cast fails for schemes that don't
                // yield an HttpWebRequest. Either case ends the action through HandleError.
                req = (HttpWebRequest)WebRequest.Create(url);
            }
            catch (Exception ex)
            {
                _engine.HandleError(action, saveSuccessTo, saveErrorTo, reportError, string.Empty, "", ex);
                return;
            }

            // Register the ServerCertificateValidationCallback
            // It only accepts certificates without validation errors
            req.ServerCertificateValidationCallback +=
                (sender, certificate, chain, sslPolicyErrors) => sslPolicyErrors == SslPolicyErrors.None;

            // Enum.TryParse is case-sensitive here, so "MutualAuthRequested" parses but
            // "mutualauthrequested" does not. An unparsable level is logged, reported and stored
            // in saveErrorTo, and the request then goes ahead without setting a level.
            if (!string.IsNullOrEmpty(authenticationLevel))
            {
                if (!Enum.TryParse<AuthenticationLevel>(authenticationLevel, out var parsedAuthenticationLevel))
                {
                    _logger.LogError("Error invoking REST service: Invalid value for AuthenticationLevel");
                    if (reportError)
                        _engine.Reporting.AddFinding(
                            action,
                            subjectDetailsText: _engine.Localization.AddWrapperWithDefault(
                                LocalDef.I18N_TXT_RPT_ERROR_INVALID_AUTHENTICATIONLEVEL,
                                "Invalid value for AuthenticationLevel"));
                    if (!string.IsNullOrEmpty(saveErrorTo))
                        _engine.SetVariable(saveErrorTo, _engine.Localization.GetWithDefault(
                            LocalDef.I18N_TXT_RPT_ERROR_INVALID_AUTHENTICATIONLEVEL,
                            "Invalid value for AuthenticationLevel", null));
                }
                else
                {
                    req.AuthenticationLevel = parsedAuthenticationLevel;
                }
            }

            // Enum.TryParse accepts comma-separated names, so "GZip, Deflate" enables both
            // methods. An invalid value is handled the same way as an invalid authentication
            // level.
            if (!string.IsNullOrEmpty(automaticDecompression))
            {
                if (!Enum.TryParse<DecompressionMethods>(automaticDecompression, out var parsedAutomaticDecompression))
                {
                    _logger.LogError("Error invoking REST service; Invalid value for AutomaticDecompression");
                    if (reportError)
                        _engine.Reporting.AddFinding(
                            action,
                            subjectDetailsText: _engine.Localization.AddWrapperWithDefault(
                                LocalDef.I18N_TXT_RPT_ERROR_INVALID_AUTOMATICDECOMPRESSION,
                                "Invalid value for AutomaticDecompression"));
                    if (!string.IsNullOrEmpty(saveErrorTo))
                        _engine.SetVariable(saveErrorTo, _engine.Localization.GetWithDefault(
                            LocalDef.I18N_TXT_RPT_ERROR_INVALID_AUTOMATICDECOMPRESSION,
                            "Invalid value for AutomaticDecompression", null));
                }
                else
                {
                    req.AutomaticDecompression = parsedAutomaticDecompression;
                }
            }

            // Each parameter whose name starts with header_ becomes a request header. Values
            // without '=' are skipped, and GetInputParameterNameAndValue supplies the header name
            // and value.
            foreach (var p in parameters.Names)
            {
                if (p.StartsWith("header_"))
                {
                    var headerValue = parameters.GetParameterResolved(p);
                    if (headerValue.Contains('='))
                    {
                        var inputParameter = headerValue.GetInputParameterNameAndValue();
                        var hdr = inputParameter.Name;
                        var val = inputParameter.Value;

                        // Names are compared ignoring case. Headers that HttpWebRequest does not
                        // allow in Headers.Add are mapped to their dedicated properties, and
                        // Send-Chunked and Keep-Alive become bool properties through
                        // BoolFromString.
                        if (hdr.Equals("User-Agent", StringComparison.InvariantCultureIgnoreCase))
                        {
                            req.UserAgent = val;
                        }
                        else if (hdr.Equals("Connection", StringComparison.InvariantCultureIgnoreCase))
                        {
                            req.Connection = val;
                        }
                        else if (hdr.Equals("Content-Type", StringComparison.InvariantCultureIgnoreCase))
                        {
                            req.ContentType = val;
                        }
                        else if (hdr.Equals("Content-Length", StringComparison.InvariantCultureIgnoreCase))
                        {
                            req.ContentLength = Convert.ToInt32(val);
                        }
                        else if (hdr.Equals("Accept", StringComparison.InvariantCultureIgnoreCase))
                        {
                            req.Accept = val;
                        }
                        else if (hdr.Equals("Host", StringComparison.InvariantCultureIgnoreCase))
                        {
                            req.Host = val;
                        }
                        else if (hdr.Equals("Expect", StringComparison.InvariantCultureIgnoreCase))
                        {
                            req.Expect = val;
                        }
                        else if (hdr.Equals("Referer", StringComparison.InvariantCultureIgnoreCase))
                        {
                            req.Referer = val;
                        }
                        else if (hdr.Equals("Transfer-Encoding", StringComparison.InvariantCultureIgnoreCase))
                        {
                            req.TransferEncoding = val;
                        }
                        else if (hdr.Equals("Send-Chunked", StringComparison.InvariantCultureIgnoreCase))
                        {
                            req.SendChunked = _engine.BoolFromString(val);
                        }
                        else if (hdr.Equals("Keep-Alive", StringComparison.InvariantCultureIgnoreCase))
                        {
                            req.KeepAlive = _engine.BoolFromString(val);
                        }
                        else if (hdr.Equals("Date", StringComparison.InvariantCultureIgnoreCase))
                        {
                            // For Date, and likewise If-Modified-Since below, an unparsable value
                            // is logged, reported and stored in saveErrorTo. The header is left
                            // unset and the loop continues.
                            if (!DateTime.TryParse(val, out var dateTimeValue))
                            {
                                _logger.LogError("Error invoking REST service: Invalid date format for Date");
                                if (reportError) _engine.Reporting.AddFinding(action, subjectDetailsText: "Invalid date format for header_date");
                                if (!string.IsNullOrEmpty(saveErrorTo)) _engine.SetVariable(saveErrorTo, "Invalid date format for header_date");
                            }
                            else
                            {
                                req.Date = dateTimeValue;
                            }
                        }
                        else if (hdr.Equals("If-Modified-Since", StringComparison.InvariantCultureIgnoreCase))
                        {
                            if (!DateTime.TryParse(val, out var dateTimeValue))
                            {
                                _logger.LogError("Error invoking REST service: Invalid date format for IfModifiedSince");
                                if (reportError) _engine.Reporting.AddFinding(action, subjectDetailsText: "Invalid date format for IfModifiedSince");
                                if (!string.IsNullOrEmpty(saveErrorTo)) _engine.SetVariable(saveErrorTo, "Invalid date format for IfModifiedSince");
                            }
                            else
                            {
                                req.IfModifiedSince = dateTimeValue;
                            }
                        }
                        else
                        {
                            // WebHeaderCollection.Add appends to a name already present rather
                            // than replacing it, so two header_ parameters with the same name send
                            // both values.
                            req.Headers.Add(hdr, val);
                        }
                    }
                }
            }

            try
            {
                // The Method setter throws for an empty or invalid method, such as when the method
                // parameter is missing. That ends the action before anything is sent.
                req.Method = method;
            }
            catch (Exception ex)
            {
                _engine.HandleError(action, saveSuccessTo, saveErrorTo, reportError, string.Empty, "", ex);
                return;
            }

            // Credentials are attached only when a user name is given, and the password passes
            // through _engine.Decrypt first.
            if (!string.IsNullOrEmpty(user))
            {
                var credentials = new NetworkCredential(
                user,
                _engine.Decrypt(pw));

                req.Credentials = credentials;
            }

            try
            {
                // A thumbprint takes precedence over a subject, and with neither no client
                // certificate is attached. Both searches use the same store location and store
                // name.
                if (!string.IsNullOrEmpty(certStoreThumbprint))
                {
                    var certificates = WebServicesHelper.GetCertificate(
                        certStoreLocation,
                        certStoreName,
                        certStoreThumbprint,
                        X509FindType.FindByThumbprint,
                        _logger);

                    req.ClientCertificates = certificates;
                }
                else if (!string.IsNullOrEmpty(certStoreSubject))
                {
                    var certificates = WebServicesHelper.GetCertificate(
                        certStoreLocation,
                        certStoreName,
                        certStoreSubject,
                        X509FindType.FindBySubjectDistinguishedName,
                        _logger);

                    req.ClientCertificates = certificates;
                }
            }
            catch (Exception ex)
            {
                _engine.HandleError(action, saveSuccessTo, saveErrorTo, reportError, string.Empty, "Error getting/setting the client certificate.", ex);
                return;
            }

            req.Timeout = intTimeout;

            // A Content-Type given as a header_ parameter wins over content_type. For example,
            // header Content-Type=text/xml together with content_type application/json sends
            // text/xml.
            if (string.IsNullOrEmpty(req.ContentType) && !string.IsNullOrEmpty(contentType))
            {
                req.ContentType = contentType;
            }

            HttpWebResponse resp;

            try
            {
                // The body is chosen in this order: multipart when the content type contains
                // multipart/form-data, otherwise data, otherwise the file from
                // load_request_body_from, otherwise an explicit empty body. GET, HEAD, DELETE and
                // TRACE skip all of this.
                if (WebServicesHelper.RequestCanContainBody(req))
                {
                    if (req.ContentType != null && req.ContentType.Contains("multipart/form-data"))
                    {
                        var formDataContent = new MultipartFormDataContent();

                        // Top-level parts come from the parameters whose names match
                        // FormDataRootRegex, with their values resolved here before parsing.
                        var formDataParams = parameters.Names
                            .Where(param => LocalDef.FormDataRootRegex.IsMatch(param))
                            .ToDictionary(param => param, param => parameters.GetParameterResolved(param));

                        foreach (var (paramName, formDataRoot) in formDataParams)
                        {
                            var parsedParameter = WebServicesHelper.ParseMultipartFormDataParameter(formDataParams, paramName, formDataRoot, _logger);

                            // A single unparsable part ends the whole action before the request
                            // stream is opened, so nothing is sent.
                            if (!parsedParameter.HasValue)
                            {
                                _engine.HandleError(action, saveSuccessTo, saveErrorTo, reportError, string.Empty,
                                    _engine.Localization.AddWrapper(
                                        LocalDef.I18N_TXT_RPT_ERROR_INVALID_FORM_DATA, 
                                        paramName, 
                                        formDataRoot));
                                return;
                            }

                            if (!string.IsNullOrEmpty(parsedParameter.Value.fileName))
                                formDataContent.Add(parsedParameter.Value.content, parsedParameter.Value.name, parsedParameter.Value.fileName);
                            else
                                formDataContent.Add(parsedParameter.Value.content, parsedParameter.Value.name);
                        }

                        // The content type is replaced by the one MultipartFormDataContent
                        // generates, which carries the boundary between parts. ContentLength has
                        // to be set before GetRequestStream is called.
                        req.ContentType = formDataContent.Headers.ContentType.ToString();
                        req.ContentLength = formDataContent.Headers.ContentLength!.Value;

                        using var formDataWriteStream = req.GetRequestStream();
                        // The asynchronous copy is waited on, because Execute is synchronous and
                        // the stream must be fully written before GetResponse.
                        formDataContent.CopyToAsync(formDataWriteStream).GetAwaiter().GetResult();
                    }
                    else
                    {
                        // A non-empty data value takes precedence over load_request_body_from.
                        // Both are ignored for multipart requests.
                        if (!string.IsNullOrEmpty(data))
                        {
                            WebServicesHelper.CreateAndSendData(req, data);
                        }
                        else
                        {
                            if (!string.IsNullOrEmpty(loadRequestBodyFrom))
                            {
                                using (var inputStream = File.OpenRead(loadRequestBodyFrom))
                                {
                                    // The length is taken from the file before the stream is
                                    // opened. A missing content type is derived from the file name
                                    // by MimeTypes.GetMimeType.
                                    req.ContentLength = inputStream.Length;

                                    if (string.IsNullOrEmpty(req.ContentType))
                                        req.ContentType = MimeTypes.GetMimeType(loadRequestBodyFrom);

                                    using (var outputStream = req.GetRequestStream())
                                        inputStream.CopyTo(outputStream);
                                }
                            }
                            else
                            {
                                // With no body source, a length of 0 is declared explicitly for a
                                // method that allows a body.
                                req.ContentLength = 0;
                            }
                        }
                    }
                }


                // Logging happens after the body setup, so a content type set there appears in the
                // headers. The text logged is dataForLog, not the data that was sent.
                if (logRequest)
                {
                    _logger.LogInformation("The HttpHeaders are \n{0}\n", req.Headers);
                    if (!string.IsNullOrEmpty(dataForLog))
                    {
                        _logger.LogInformation("The request data was: \n{0}", dataForLog);
                    }
                }

                try
                {
                    // saveSuccessTo becomes "true" only when GetResponse does not throw.
                    resp = (HttpWebResponse)req.GetResponse();
                    if (!string.IsNullOrEmpty(saveSuccessTo)) _engine.SetVariable(saveSuccessTo, "true");
                }
                catch (WebException ex)
                {
                    // An HTTP error status still carries a response and is handled below like a
                    // success, but saveSuccessTo stays "false". For example, a 404 stores the code
                    // and body and sets the communication flag. A WebException with no response,
                    // such as a timeout, is rethrown to the outer catch.
                    if (ex.Response is not HttpWebResponse wr)
                        throw;

                    resp = wr;
                }

                if (!string.IsNullOrEmpty(saveResponseCodeTo))
                {
                    _engine.SetVariable(saveResponseCodeTo, (int)resp.StatusCode);
                }

                if (logRequest)
                {
                    _logger.LogInformation($"The response headers are \n{resp.Headers}\n");
                }

                if (!string.IsNullOrEmpty(saveResponseHeadersTo))
                {
                    var responseHeaders = new XDocument();
                    var headers = new XElement("headers");

                    foreach (var name in resp.Headers.AllKeys)
                    {
                        headers.Add(new XElement("header", new XAttribute("name", name), resp.Headers[name]));
                    }
                    responseHeaders.Add(headers);

                    // For example, with saveResponseHeadersTo "hdrs", the variable hdrs receives
                    // the text "hdrs_" and the variable hdrs_ receives XML like <headers><header
                    // name="...">value</header></headers>.
                    var varName = $"{saveResponseHeadersTo}_";
                    _engine.SetVariable(saveResponseHeadersTo, varName);
                    _engine.SetVariable(varName, responseHeaders.ToString());
                }

                // A body is read unless a length of zero is reported.
                // Otherwise the response variable keeps the empty string set earlier.
                if (resp.ContentLength != 0
                    || (resp.Headers["Transfer-Encoding"] != null && resp.Headers["Transfer-Encoding"].Contains("chunked")))
                {
                    // ContentLength is -1 when the response has no Content-Length header, so such
                    // bodies are read as well.
                    using var responseDataStream = resp.GetResponseStream();

                    // File.Create overwrites any existing file. The inner using closes the file
                    // before it is read back for saveResponseTo.
                    if (!string.IsNullOrEmpty(saveResponseToFile))
                    {
                        using (var fileStream = File.Create(saveResponseToFile))
                            responseDataStream.CopyTo(fileStream);

                        // When both are specified, also read file content to respone variable
                        if (!string.IsNullOrEmpty(saveResponseTo))
                            _engine.SetVariable(saveResponseTo, File.ReadAllText(saveResponseToFile));
                    }
                    else if (!string.IsNullOrEmpty(saveResponseTo))
                    {
                        // The body is read in 8192-byte blocks and decoded as UTF-8 by one
                        // decoder, which keeps a multi-byte character split across two blocks whole.
                        var result = new StringBuilder();
                        var buffer = new byte[8192];
                        var decoder = Encoding.UTF8.GetDecoder();
                        // Sized with GetMaxCharCount for one full buffer, so the characters
                        // decoded from any single block always fit.
                        var chars = new char[Encoding.UTF8.GetMaxCharCount(buffer.Length)];

                        int readBytes;
                        do
                        {
                            readBytes = responseDataStream.Read(buffer, 0, buffer.Length);
                            // The last call passes flush as true once Read returns 0, which emits
                            // any bytes the decoder is still holding.
                            var charCount = decoder.GetChars(buffer, 0, readBytes, chars, 0, readBytes == 0);
                            result.Append(chars, 0, charCount);
                        } while (readBytes > 0);

                        _engine.SetVariable(saveResponseTo, result.ToString());
                    }
                }

                // Reached only when every step above has finished, including for HTTP error
                // statuses, so this flag means a response was received and processed.
                if (!string.IsNullOrEmpty(saveCommunicationSuccessTo))
                    _engine.SetVariable(saveCommunicationSuccessTo, "true");
            }
            catch (Exception ex)
            {
                // Catches failures after the request was built, including file errors and rethrown
                // WebExceptions. Variables already written, such as the status code, keep their
                // values.
                _engine.HandleError(action, saveSuccessTo, saveErrorTo, reportError, string.Empty, "", ex);
            }
        }

    }
}
