/*
 * Sends an XML document as an HTTP POST to a SOAP endpoint and stores the reply in workflow
 * variables. Execute reads every setting from the resolved action parameters, resets the output
 * variables, then builds an HttpWebRequest: the server-certificate check, an optional
 * authentication level and decompression, the SOAPAction header, any header_ parameters,
 * content-type and accept defaults, credentials and a client certificate. The parsed request XML
 * is written to the request stream, and the whole response body is read back as text. The success
 * flag is set to true and the body saved only after a response arrives. Failures are logged and,
 * if asked, reported as findings through the engine.
 */
using Zalvavia.Workflow.Common;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Xml;

namespace Zalvavia.Workflow.Extension.WebServices;

public class CallWebServiceSOAPAction : IWorkflowExtensionAction
{
    /// <summary>
    /// The engine supplies variable storage, boolean parsing, password decryption, localized texts,
    /// reporting and shared error handling.
    /// </summary>
    private readonly IWorkflowEngine _engine;
    private readonly ILogger<CallWebServiceSOAPAction> _logger;
    public CallWebServiceSOAPAction(IWorkflowEngine engine, ILogger<CallWebServiceSOAPAction> logger)
    {
        _engine = engine;
        _logger = logger;
    }
    /// <summary>
    /// The string form of the CallWebService2 GUID, so the Id matches the entry in ActionIds.
    /// </summary>
    public string Id => ActionIds.CallWebService2.ToString();
    public string Category => "Tools and Utilities";
    public string Subject => "Web Services";
    public string Name => "Invoke Web Service (SOAP)";
    public string LicenseKey => "General";
    /// <summary>
    /// The parameter names the action declares. Header parameters prefixed "header_" are not listed
    /// here; Execute finds them by scanning parameters.Names.
    /// </summary>
    public IEnumerable<string> Parameters { get; } = new HashSet<string> { "request_xml", "url", "save_response_to", "save_success_to", "report_error", "save_error_to", "soap_action", "user_name", "user_password", "client_certificate_storelocation", "client_certificate_storename", "client_certificate_thumbprint", "client_certificate_subject", "timeout", "content_type" , "log_request", "authentication_level", "automatic_decompression" };

    public void Execute(IWorkflowAction action, IActionParameters parameters)
    {
        string requestXml = parameters.GetParameterResolved("request_xml");
        string url = parameters.GetParameterResolved("url");
        string userName = parameters.GetParameterResolved("user_name");
        string userPassword = parameters.GetParameterResolved("user_password");
        string soapAction = parameters.GetParameterResolved("soap_action");
        string contentType = parameters.GetParameterResolved("content_type");
        string authenticationLevel = parameters.GetParameterResolved("authentication_level");
        string automaticDecompression = parameters.GetParameterResolved("automatic_decompression");
        string saveResponseTo = parameters.GetParameterResolved("save_response_to").Trim();
        string saveSuccessTo = parameters.GetParameterResolved("save_success_to").Trim();
        // A missing report_error or log_request resolves to "false", so findings and request
        // logging are off unless enabled.
        bool reportError = _engine.BoolFromString(parameters.GetParameterResolved("report_error", false, "false"));
        string saveErrorTo = parameters.GetParameterResolved("save_error_to").Trim();
        bool logRequest = _engine.BoolFromString(parameters.GetParameterResolved("log_request", false, "false"));
        // A missing timeout falls back to "10000", which becomes milliseconds on request.Timeout.
        string timeoutString = parameters.GetParameterResolved("timeout", false, "10000");
        string clientCertStoreLocation = parameters.GetParameterResolved("client_certificate_storelocation", false, string.Empty);
        string clientCertStoreName = parameters.GetParameterResolved("client_certificate_storename", false, string.Empty);
        string clientCertThumbprint = parameters.GetParameterResolved("client_certificate_thumbprint", false, string.Empty);
        string clientCertSubject = parameters.GetParameterResolved("client_certificate_subject", false, string.Empty);

        // A value that Convert.ToInt32 rejects, such as "abc" or "10s", falls back to 10000;
        // "30000" gives a 30-second timeout.
        int timeout;
        try
        {
            timeout = Convert.ToInt32(timeoutString);
        }
        catch
        {
            timeout = 10000;
        }

        // Outputs are reset before any network work, so a run that fails early leaves success
        // "false" and empty response and error values rather than results from an earlier run.
        if (!string.IsNullOrEmpty(saveSuccessTo))
        {
            _engine.SetVariable(saveSuccessTo, "false");
        }
        if (!string.IsNullOrEmpty(saveResponseTo))
        {
            _engine.SetVariable(saveResponseTo, string.Empty);
        }
        if (!string.IsNullOrEmpty(saveErrorTo))
        {
            _engine.SetVariable(saveErrorTo, string.Empty);
        }

        try
        {
            // Everything from here to the end is inside one try, so a bad URL, malformed XML, a
            // non-numeric Content-Length header or a failed response all end in the final catch.
            HttpWebRequest request = (HttpWebRequest)System.Net.WebRequest.Create(url);

            // The certificate callback accepts the server certificate only when there are no SSL
            // policy errors.
            request.ServerCertificateValidationCallback += (sender, certificate, chain, sslPolicyErrors) => sslPolicyErrors == SslPolicyErrors.None;

            if (!string.IsNullOrEmpty(authenticationLevel))
            {
                // Enum.TryParse matches AuthenticationLevel member names or numbers. A value that
                // fails is logged, reported and stored as the error, and the property is left at
                // its default; the request still goes ahead.
                if (!Enum.TryParse(authenticationLevel, out AuthenticationLevel authenticationLevelEnum))
                {
                    _logger.LogError("Error invoking SOAP service: Invalid value for AuthenticationLevel");
                    if (reportError)
                    {
                        _engine.Reporting.AddFinding(action, null, null, "Error", false, false, false, _engine.Localization.AddWrapperWithDefault("i18n_txt_rpt_error_invalid_authenticationlevel", "Invalid value for AuthenticationLevel"));
                    }
                    if (!string.IsNullOrEmpty(saveErrorTo))
                    {
                        _engine.SetVariable(saveErrorTo, _engine.Localization.GetWithDefault("i18n_txt_rpt_error_invalid_authenticationlevel", "Invalid value for AuthenticationLevel"));
                    }
                }
                else
                {
                    request.AuthenticationLevel = authenticationLevelEnum;
                }
            }

            // DecompressionMethods is a flags enum, so Enum.TryParse also accepts comma-separated
            // names such as "GZip, Deflate". An invalid value is handled like the authentication
            // level: it is recorded, and the call continues.
            if (!string.IsNullOrEmpty(automaticDecompression))
            {
                if (!Enum.TryParse(automaticDecompression, out DecompressionMethods automaticDecompressionEnum))
                {
                    _logger.LogError("Error invoking SOAP service; Invalid value for AutomaticDecompression");
                    if (reportError)
                    {
                        _engine.Reporting.AddFinding(action, null, null, "Error", false, false, false, _engine.Localization.AddWrapperWithDefault("i18n_txt_rpt_error_invalid_automaticdecompression", "Invalid value for AutomaticDecompression"));
                    }
                    if (!string.IsNullOrEmpty(saveErrorTo))
                    {
                        _engine.SetVariable(saveErrorTo, _engine.Localization.GetWithDefault("i18n_txt_rpt_error_invalid_automaticdecompression", "Invalid value for AutomaticDecompression"));
                    }
                }
                else
                {
                    request.AutomaticDecompression = automaticDecompressionEnum;
                }
            }

            // The header is built in "name:value" form for the single-string Headers.Add overload.
            // With soap_action "urn:GetItem" it becomes SOAPAction:"urn:GetItem"; with no
            // soap_action it is sent with an empty value.
            string soap = "SOAPAction:";
            if (!string.IsNullOrEmpty(soapAction))
            {
                soap = soap + "\"" + soapAction + "\"";
            }
            request.Headers.Add(soap);

            // Each header_ parameter carries a "Name=value" pair, and values without '=' are
            // skipped.
            foreach (string name in parameters.Names)
            {
                if (name.StartsWith("header_"))
                {
                    string value = parameters.GetParameterResolved(name);
                    if (value.Contains('='))
                    {
                        InputParameter inputParameter = value.GetInputParameterNameAndValue();
                        string header = inputParameter.Name;
                        string headerValue = inputParameter.Value;

                        // Restricted headers must be set through their HttpWebRequest properties,
                        // because Headers.Add throws for them. Only names that match none of these
                        // branches go into the header collection.
                        if (header.Equals("User-Agent", StringComparison.InvariantCultureIgnoreCase))
                        {
                            request.UserAgent = headerValue;
                        }
                        else if (header.Equals("Content-Length", StringComparison.InvariantCultureIgnoreCase))
                        {
                            // Convert.ToInt32 throws on a non-numeric value, which aborts the
                            // whole call through the outer catch.
                            request.ContentLength = Convert.ToInt32(headerValue);
                        }
                        else if (header.Equals("Content-Type", StringComparison.InvariantCultureIgnoreCase))
                        {
                            request.ContentType = headerValue;
                        }
                        else if (header.Equals("Accept", StringComparison.InvariantCultureIgnoreCase))
                        {
                            request.Accept = headerValue;
                        }
                        else if (header.Equals("Connection", StringComparison.InvariantCultureIgnoreCase))
                        {
                            request.Connection = headerValue;
                        }
                        else if (header.Equals("Host", StringComparison.InvariantCultureIgnoreCase))
                        {
                            request.Host = headerValue;
                        }
                        else if (header.Equals("Expect", StringComparison.InvariantCultureIgnoreCase))
                        {
                            request.Expect = headerValue;
                        }
                        else if (header.Equals("Referer", StringComparison.InvariantCultureIgnoreCase))
                        {
                            request.Referer = headerValue;
                        }
                        else if (header.Equals("Transfer-Encoding", StringComparison.InvariantCultureIgnoreCase))
                        {
                            request.TransferEncoding = headerValue;
                        }
                        else if (header.Equals("Send-Chunked", StringComparison.InvariantCultureIgnoreCase))
                        {
                            // Send-Chunked is not a real header name; it maps a textual boolean
                            // onto the SendChunked property.
                            request.SendChunked = _engine.BoolFromString(headerValue);
                        }
                        else if (header.Equals("Date", StringComparison.InvariantCultureIgnoreCase))
                        {
                            // An unparsable date is recorded as an error but does not stop the
                            // request; the Date header is simply not set.
                            if (!DateTime.TryParse(headerValue, out DateTime dateTime))
                            {
                                _logger.LogError("Error invoking REST service: Invalid date format for Date");
                                if (reportError)
                                {
                                    _engine.Reporting.AddFinding(action, null, null, "Error", false, false, false, "Invalid date format for header_date");
                                }
                                if (!string.IsNullOrEmpty(saveErrorTo))
                                {
                                    _engine.SetVariable(saveErrorTo, "Invalid date format for header_date");
                                }
                            }
                            else
                            {
                                request.Date = dateTime;
                            }
                        }
                        else if (header.Equals("If-Modified-Since", StringComparison.InvariantCultureIgnoreCase))
                        {
                            if (!DateTime.TryParse(headerValue, out DateTime dateTime))
                            {
                                _logger.LogError("Error invoking REST service: Invalid date format for IfModifiedSince");
                                if (reportError)
                                {
                                    _engine.Reporting.AddFinding(action, null, null, "Error", false, false, false, "Invalid date format for IfModifiedSince");
                                }
                                if (!string.IsNullOrEmpty(saveErrorTo))
                                {
                                    _engine.SetVariable(saveErrorTo, "Invalid date format for IfModifiedSince");
                                }
                            }
                            else
                            {
                                request.IfModifiedSince = dateTime;
                            }
                        }
                        else
                        {
                            // Headers.Add throws for a name it rejects, so a bad custom header
                            // also ends in the outer catch.
                            request.Headers.Add(header, headerValue);
                        }
                    }
                }
            }

            // The defaults run after the header loop, so a Content-Type or Accept given through
            // header_ wins. Otherwise content_type is used, and the last fallback is UTF-8
            // text/xml.
            if (string.IsNullOrEmpty(request.ContentType))
            {
                if (string.IsNullOrEmpty(contentType))
                {
                    request.ContentType = "text/xml;charset=\"utf-8\"";
                }
                else
                {
                    request.ContentType = contentType;
                }
            }
            if (string.IsNullOrEmpty(request.Accept))
            {
                request.Accept = "text/xml";
            }
            // The method and timeout are set after the headers, so no header_ parameter can
            // override them.
            request.Method = "POST";
            request.Timeout = timeout;

            if (!string.IsNullOrEmpty(userName))
            {
                // The stored password is decrypted by the engine before it goes into the network
                // credential, and credentials are attached only when a user name is given.
                request.Credentials = new NetworkCredential(userName, _engine.Decrypt(userPassword));
            }

            try
            {
                // A thumbprint takes precedence over a subject name; with neither, no client
                // certificate is attached.
                if (!string.IsNullOrEmpty(clientCertThumbprint))
                {
                    X509Certificate2Collection certscollection = WebServicesHelper.GetCertificate(clientCertStoreLocation, clientCertStoreName, clientCertThumbprint, X509FindType.FindByThumbprint, _logger);
                    request.ClientCertificates = certscollection;
                }
                else if (!string.IsNullOrEmpty(clientCertSubject))
                {
                    X509Certificate2Collection certscollection = WebServicesHelper.GetCertificate(clientCertStoreLocation, clientCertStoreName, clientCertSubject, X509FindType.FindBySubjectDistinguishedName, _logger);
                    request.ClientCertificates = certscollection;
                }
            }
            catch (Exception ex)
            {
                // Certificate failures are handed to the engine's error handler and end the action
                // before any request body is sent.
                _engine.HandleError(action, saveSuccessTo, saveErrorTo, reportError, string.Empty, "Error getting/setting the client certificate.", ex);
                return;
            }

            // The XML is parsed before it is sent, so malformed request_xml throws here and no
            // connection is made for the body.
            XmlDocument doc = new();

            // Create the XmlDocument.
            doc.LoadXml(requestXml);

            // The request stream must be disposed before GetResponse so the body is complete when
            // the request is sent.
            using (Stream stream = request.GetRequestStream())
            {
                doc.Save(stream);
            }

            string response;
            // GetResponse throws a WebException for error status codes, so those responses reach
            // the outer catch and their bodies are not saved.
            using (WebResponse httpResponse = request.GetResponse())
            {
                using (StreamReader stmReader = new(httpResponse.GetResponseStream()))
                {
                    response = stmReader.ReadToEnd();
                }
            }

            // The request is logged only after a successful response, and the headers shown are
            // the ones actually sent, defaults included.
            if (logRequest)
            {
                _logger.LogInformation("The HttpHeaders are \n{0}\n", request.Headers);
                _logger.LogInformation("The request data was \n {0}", requestXml);
            }

            // The success flag flips to true only here, after the full response body has been
            // read.
            if (!string.IsNullOrEmpty(saveSuccessTo))
            {
                _engine.SetVariable(saveSuccessTo, "true");
            }
            if (!string.IsNullOrEmpty(saveResponseTo))
            {
                _engine.SetVariable(saveResponseTo, response);
            }
        }
        catch (Exception ex)
        {
            // The exception message goes into the finding only when report_error is set.
            _logger.LogError(ex, "Error calling web service");
            if (reportError)
            {
                _engine.Reporting.AddFinding(action, null, null, "Error calling web service", false, false, false, ex.Message);
            }
        }
    }
}
