/*
 * Stateless helpers for the REST action. They turn pipe-separated form_data values into
 * HttpContent parts, decide from the method whether a body is written, write a string body and
 * look up a client certificate. The body writer sets ContentLength and a default content type
 * before opening the request stream, as HttpWebRequest requires. ParseMultipartFormDataParameter
 * and GetCertificate signal a rejected value or a failed lookup by returning null, and the caller
 * decides how to report it.
 */
using Microsoft.Extensions.Logging;
using MimeKit;
using System.Linq;
using System.Net;
using System.Net.Http.Headers;
using System.Security.Cryptography.X509Certificates;
using System.Text;

namespace Zalvavia.Workflow.Extension.WebServices
{
    public static class WebServicesHelper
    {
        /// <summary>
        /// Returns the content, the part name and an optional file name. It returns null for an
        /// unknown kind or a wrong number of fields.
        /// </summary>
        internal static (HttpContent content, string name, string? fileName)? ParseMultipartFormDataParameter(
            Dictionary<string, string> formDataParams,
            string parameterName, 
            string parameterValue,
            ILogger logger)
        {
            // kind|name|content_type|...
            var parts = parameterValue.Split('|');
            var name = parts[1];
            var contentType = parts[2];

            switch (parts[0])
            {
                // content_type|name|FILE_CONTENT_TYPE|FILE_NAME|FILE_PATH
                // file|name||file.txt|file.txt
                // file|name|text/html|index.html|index.html
                case "file":
                {
                    // A file part needs exactly five fields. An empty content type is derived from
                    // the path, and the opened file stream stays with the returned StreamContent.
                    if (parts.Length != 5)                    
                        return null;

                    var fileName = parts[3];
                    var filePath = parts[4];

                    if (string.IsNullOrEmpty(contentType))
                        contentType = MimeTypes.GetMimeType(filePath);

                    return (new StreamContent(File.OpenRead(filePath)) { Headers = { ContentType = new MediaTypeHeaderValue(contentType) } }, 
                        name, fileName);
                }
                // content_type|name|CONTENT_TYPE|VALUE
                case "string":
                {
                    // Fields after the third are joined again, so "string|note|text/plain|a|b"
                    // yields the value "a|b". An empty content type becomes text/plain, and the
                    // text is encoded as UTF-8.
                    if (parts.Length < 4)
                        return null;

                    // Why copy values into new string instead of using original string? Because in case we have '|' in the text we need to pass it all as a value
                    var value = string.Join("|", parts, 3, parts.Length - 3);
                    
                    if (string.IsNullOrEmpty(contentType))
                        contentType = "text/plain";

                    return (new StringContent(content: value, encoding: System.Text.Encoding.UTF8, mediaType: contentType), name, null);
                }
                // content_type|name|BODYPART1_CONTENT_TYPE|BODYPART1_DATA|BODYPART2_CONTENT_TYPE|BODYPART2_DATA|...
                case "mixed":
                {
                    // Each child is parsed recursively and added without a name. One child that
                    // fails makes the whole part return null.
                    var mixedContent = new MultipartContent("mixed");
                    // Children are the entries named "<parameterName>_" plus a suffix without '_', for
                    // example form_data_1_1 and form_data_1_2 under form_data_1. They are visited
                    // in dictionary order, and each child may itself be "mixed".
                    foreach (var (paramName, childParameterValue) in formDataParams.Where(param => param.Key.StartsWith($"{parameterName}_") && !param.Key.Substring(parameterName.Length + 1).Contains('_')))
                    {
                        var parsedParameter = ParseMultipartFormDataParameter(formDataParams, paramName, childParameterValue, logger);

                        if (!parsedParameter.HasValue)
                        {
                            logger.LogError("Parameter '{0}' with value '{1}' cannot be parsed.", paramName, childParameterValue);
                            return null;
                        }

                        mixedContent.Add(parsedParameter.Value.content);
                    }

                    return (mixedContent, name, null);
                }
            }

            return null;
        }

        /// <summary>
        /// The comparison ignores case, so "Get" or "DELETE" gets no body. Every other method,
        /// including custom ones, gets a body.
        /// </summary>
        internal static bool RequestCanContainBody(HttpWebRequest request)
        {
            switch (request.Method.ToLowerInvariant())
            {
                case "trace":
                case "get":
                case "head":
                case "delete": return false;
                default: return true;
            }
        }

        /*******************************************************
         * Helper method for setting up the request data
         *******************************************************/
        internal static void CreateAndSendData(HttpWebRequest req, string data)
        {
            // The length is the UTF-8 byte count, not the character count; for example, "é" counts
            // as 2 bytes. The length and the fallback content type must be set before
            // GetRequestStream.
            req.ContentLength = Encoding.UTF8.GetByteCount(data);
            if (String.IsNullOrEmpty(req.ContentType)) req.ContentType = "application/xml; charset=utf-8";

            using Stream s = req.GetRequestStream();
            s.Write(Encoding.UTF8.GetBytes(data), 0, Encoding.UTF8.GetByteCount(data));
        }

        /*******************************************************
        * Helper method for getting the client certificate
        *******************************************************/
        internal static X509Certificate2Collection? GetCertificate(string storeLoc, string storeName, string ident, 
            X509FindType findBy, ILogger logger)
        {
            // storeLoc must be exactly "LocalMachine" to open the machine store. Any other value,
            // including "localmachine", opens CurrentUser.
            try
            {
                using X509Store store = new(storeName, storeLoc.Equals("LocalMachine") ? StoreLocation.LocalMachine : StoreLocation.CurrentUser, OpenFlags.OpenExistingOnly);
                // With validOnly set to false, matches are returned regardless of validity. No
                // match gives an empty collection, not null.
                var col = store.Certificates.Find(findBy, ident, false);
                try
                {
                    logger.LogInformation("Certificates found: {0}", col.Count);
                }
                catch { }
                return col;
            }
            catch (Exception ex)
            {
                // A store that does not exist fails under OpenExistingOnly. That, like any other
                // error here, is logged and turned into a null result.
                logger.LogError(ex, "Error getting client certificate");
                return null;
            }
        }
    }
}
