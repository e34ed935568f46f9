/*
 * Checks the XML signature in a file against an RSA public key and stores the verification result
 * in a workflow variable. The key comes from the public_key text, or from the inner XML of
 * public_key_file when that file exists. It is parsed into an RSA provider first, and then the key
 * string itself is passed to XmlHelper.VerifyXmlFile. A missing file, an unreadable key, or any
 * other exception goes to the engine's HandleError with a localized message.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Zalvavia.Workflow.Common;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;
using System.Security.Cryptography;
using System.Xml;

namespace Zalvavia.Workflow.Extension.XmlGeneric
{
    public class VerifyXmlSignatureAction : IWorkflowExtensionAction
    {
        private readonly IWorkflowEngine _engine;

        public IEnumerable<string> Parameters { get; } = new HashSet<string>
        {
            "xml_file",
            "public_key",
            "public_key_file",
            "save_success_to",
            "save_error_to",
            "report_error",
            "preserve_whitespace"
        };

        public VerifyXmlSignatureAction(IWorkflowEngine engine)
        {
            _engine = engine;
        }

        public string Id => ActionIds.VerifyXmlSignature.ToString();

        public string Category => "XML";

        public string Subject => "General";

        public string Name => "Verify Xml Signature";

        public string LicenseKey => "XML";

        public void Execute(IWorkflowAction action, IActionParameters parameters)
        {
            var xmlFilePath = parameters.GetParameterResolved("xml_file", false, string.Empty);
            var publicKey = parameters.GetParameterResolved("public_key", false, string.Empty);
            var publicKeyFile = parameters.GetParameterResolved("public_key_file", false, string.Empty);
            var errorTo = parameters.GetParameterResolved("save_error_to", false, string.Empty);
            var successTo = parameters.GetParameterResolved("save_success_to", false, string.Empty);
            // The default is "False", the reverse of the validation actions, where reporting is on
            // unless hidden.
            var reportError = _engine.BoolFromString(parameters.GetParameterResolved("report_error", false, false.ToString()));
            var preserveWhitespace = _engine.BoolFromString(parameters.GetParameterResolved("preserve_whitespace", false, false.ToString()));

            if (!string.IsNullOrEmpty(errorTo))
            {
                // Only the error variable is reset here; the success variable is written either by
                // the verification result or through HandleError.
                _engine.SetVariable(errorTo, string.Empty);
            }

            try
            {
                // Check file exists
                if (!File.Exists(xmlFilePath))
                {
                    // The success and error variable names are passed so the engine can set them
                    // for this failure.
                    _engine.HandleError(action, successTo, errorTo, reportError, string.Empty,
                        _engine.Localization.AddWrapperWithDefault("i18n_txt_rpt_error_missing_xml_file", "XML file not found."), null);

                    return;
                }

                // Load/Check Public Key
                try
                {
                    var rsaKey = new RSACryptoServiceProvider();

                    // A public_key_file that exists overrides the public_key text; a named but
                    // missing file falls back to that text without an error.
                    if (!string.IsNullOrEmpty(publicKeyFile) && File.Exists(publicKeyFile))
                    {
                        var key = new XmlDocument();
                        key.Load(publicKeyFile);

                        publicKey = key.InnerXml;
                    }

                    // Parsing the key up front makes an empty or malformed key fail with the RSA
                    // key message before verification begins.
                    rsaKey.FromXmlString(publicKey);
                }
                catch (Exception _e)
                {
                    _engine.HandleError(action, successTo, errorTo, reportError, string.Empty,
                        _engine.Localization.AddWrapperWithDefault("i18n_txt_rpt_error_rsa_key", "RSA key error"), _e);

                    return;
                }

                // The key string, not rsaKey, is what the helper receives, along with the
                // whitespace flag.
                var retval = XmlHelper.VerifyXmlFile(xmlFilePath, publicKey, preserveWhitespace, true);

                if (!string.IsNullOrEmpty(successTo))
                {
                    _engine.SetVariable(successTo, retval);
                }
            }
            catch (Exception _e)
            {
                // This outer catch covers the file check and the verification call; key errors are
                // handled by the inner catch above.
                _engine.HandleError(action, successTo, errorTo, reportError, string.Empty,
                    _engine.Localization.AddWrapperWithDefault("i18n_txt_rpt_error_verifying_sig", "Error verifying Xml signature"), _e);
            }
        }
    }
}
