using Zalvavia.Configuration.Secrets;
using Zalvavia.Cryptography;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Serialization;
using System.Xml.XPath;

namespace Zalvavia.Configuration;

/// <summary>
/// Configuration source using an Xml serialized file.
/// </summary>
/// <seealso cref="Zalvavia.Configuration.StreamConfigSource" />
public class XmlConfigSource : StreamConfigSource
{
    private bool _useXmlSerializer;
    private string _schemaFileName;
    private string _sourceXPath;
    private bool? _resolveSecrets;

    private bool _isEncrypted;
    private string[] _encryptedElements;
    private X509Certificate2 _encryptionCertificate;

    private XmlSignatureService _signatureService;

    /// <summary>
    /// Gets or sets a value indicating whether to use the <see cref="XmlSerializer"/> class.
    /// </summary>
    public bool UseXmlSerializer
    {
        get => _useXmlSerializer;
        set
        {
            // Settings are frozen once the source is attached, so every setter goes through
            // EnsureDetached.
            EnsureDetached();
            _useXmlSerializer = value;
        }
    }

    /// <summary>
    /// Gets or sets the file name of the schema to be used for validation.
    /// </summary>
    public string SchemaFileName
    {
        get => _schemaFileName;
        set
        {
            EnsureDetached();
            _schemaFileName = value;
        }
    }

    /// <summary>
    /// Gets or sets the <see cref="!:https://www.w3schools.com/xml/xpath_syntax.asp">XPath expression</see> of the config section to be selected.
    /// </summary>
    public string SourceXPath
    {
        get => _sourceXPath;
        set
        {
            EnsureDetached();
            _sourceXPath = value;
        }
    }

    /// <summary>
    /// Gets or sets a value indicating to resolve registered <see cref="ISecretsProvider"/>s in the xml input.
    /// </summary>
    public bool ResolveSecrets
    {
        // Secret resolution defaults to on for encrypted files and off otherwise, unless it is set
        // explicitly.
        get => _resolveSecrets ?? IsEncrypted;
        set
        {
            EnsureDetached();
            _resolveSecrets = value;
        }
    }

    /// <summary>
    /// Gets or sets a value indicating whether the source file content is encrypted.
    /// </summary>
    public bool IsEncrypted
    {
        // Listing any element names turns encryption on even if IsEncrypted was never set.
        get => _isEncrypted || EncryptedElements.Any();
        set
        {
            EnsureDetached();
            _isEncrypted = value;
        }
    }

    /// <summary>
    /// Gets or sets a value indicating the element names which shall be encrypted if <see cref="IsEncrypted"/> is true.
    /// </summary>
    public IEnumerable<string> EncryptedElements
    {
        // The Select returns a fresh enumerable each time, so callers cannot cast it back and
        // change the stored array.
        get => _encryptedElements?.Select(n => n) ?? Enumerable.Empty<string>();
        set
        {
            EnsureDetached();
            _encryptedElements = value?.ToArray();
        }
    }

    /// <summary>
    /// Gets or sets the certificate used for encryption if <see cref="IsEncrypted"/> is true.
    /// </summary>
    public X509Certificate2 EncryptionCertificate
    {
        get => _encryptionCertificate;
        set
        {
            EnsureDetached();
            _encryptionCertificate = value;
        }
    }

    /// <summary>
    /// Gets or sets the signature service to be used for signing or to check the signature.
    /// </summary>
    /// <value>
    /// The signature service.
    /// </value>
    public XmlSignatureService SignatureService
    {
        get => _signatureService;
        set
        {
            EnsureDetached();
            _signatureService = value;
        }
    }

    /// <summary>
    /// Gets a value indicating whether the content is signed.
    /// </summary>
    public bool IsSigned => _signatureService != null;

    private Func<XmlReader, string, object> Deserialize => _deserializerLazy.Value;
    private Func<object, string> Serialize => _serializerLazy.Value;

    private readonly Lazy<Func<XmlReader, string, object>> _deserializerLazy;
    private readonly Lazy<Func<object, string>> _serializerLazy;

    /// <summary>
    /// Initializes a new instance of the <see cref="XmlConfigSource"/> class.
    /// </summary>
    public XmlConfigSource()
    {
        // The serializers are built on first use, because they depend on UseXmlSerializer, Type
        // and SourceXPath, which are only final after configuration.
        _deserializerLazy = new Lazy<Func<XmlReader, string, object>>(GetDeserializer);
        _serializerLazy = new Lazy<Func<object, string>>(GetSerializer);
    }

    /// <inheritdoc />
    protected override object ReadCore(string name)
    {
        // CheckInputStream runs on the raw stream before deserialization, so decryption, secret
        // resolution and signature checks happen first.
        using (var reader = Container.FileSystem.OpenXml(GetFileName(name), SchemaFileName, null,
            CheckInputStream))
        {
            return Deserialize(reader, name);
        }
    }

    /// <inheritdoc />
    public override void Write(object obj, string name)
    {
        EnsureAttached();

        // With a SourceXPath, only the selected section is replaced and the rest of the existing
        // file is kept, so the file must already exist and be readable.
        var xml = string.IsNullOrEmpty(SourceXPath) ? Serialize(obj) : LoadDocument().ToString();

        using (var memStream = new MemoryStream())
        {
            using (var xmlWriter = XmlWriter.Create(memStream, new XmlWriterSettings { Encoding = Encoding.UTF8, Indent = true }))
            {
                // ProcessOutput runs before saving, so the file on disk holds the encrypted and
                // signed form.
                var doc = new XDocument(XElement.Parse(ProcessOutput(xml)));
                doc.Save(xmlWriter);
            }

            Container.FileSystem.WriteAllBytes(GetFileName(name), memStream.ToArray());
        }

        XDocument LoadDocument()
        {
            XDocument doc;
            using (var reader = Container.FileSystem.OpenXml(GetFileName(name), SchemaFileName, null, s => CheckInputStream(s, false)))
            {
                doc = XDocument.Load(reader);
            }
            // If the XPath matches nothing, XPathSelectElement returns null and this line throws.
            doc.XPathSelectElement(SourceXPath).ReplaceWith(XElement.Parse(Serialize(obj)));
            return doc;
        }
    }

    private string ProcessOutput(string xml)
    {
        if (!IsEncrypted && !IsSigned)
            return xml;

        var document = new XmlDocument();
        document.LoadXml(xml);

        // Encryption is skipped when no certificate is set, even when IsEncrypted is true.
        if (IsEncrypted && EncryptionCertificate != null)
            document.Encrypt(EncryptionCertificate, EncryptedElements);

        // Signing comes after encryption, so the signature covers the encrypted content.
        if (IsSigned)
            SignatureService.Sign(document);

        return document.OuterXml;
    }

    private Stream CheckInputStream(Stream input) => CheckInputStream(input, ResolveSecrets);

    private Stream CheckInputStream(Stream input, bool resolveSecrets)
    {
        if (!IsEncrypted && !IsSigned && !resolveSecrets)
            return input;

        var document = new XmlDocument();
        using (input)
        {
            document.Load(input);
        }

        // The order matters: the signature check runs first on the content as stored, then
        // decrypting lets secrets resolve in plain text.
        if (IsSigned && !SignatureService.Check(document))
            throw new SecurityException($@"Xml signature validation failed for '{SourceFileName}'.");
        if (IsEncrypted)
            document.Decrypt();
        if (resolveSecrets && Container.VariableResolver != null)
            Container.VariableResolver.Resolve(document);

        // The input stream was disposed above, so the checked document is handed back in a new
        // stream rewound to the start.
        var outputStream = new MemoryStream();
        document.Save(outputStream);
        outputStream.Position = 0;
        return outputStream;
    }

    private Func<object, string> GetSerializer()
    {
        if (UseXmlSerializer)
        {
            var serializer = new XmlSerializer(Type);
            return obj =>
            {
                var sb = new StringBuilder();
                using (var writer = XmlWriter.Create(sb, new XmlWriterSettings { Encoding = Encoding.UTF8 }))
                {
                    serializer.Serialize(writer, obj);
                }
                return sb.ToString();
            };
        }

        // XmlSerializer is the only serialization path, so Write fails unless UseXmlSerializer is
        // set.
        throw new InvalidOperationException($"Could not find appropriate serialization method implementation on type '{QualifiedTypeName}'.");
    }

    private Func<XmlReader, string, object> GetDeserializer()
    {
        if (UseXmlSerializer)
        {
            var serializer = new XmlSerializer(Type);
            // Only a null SourceXPath reads the whole document. An empty string still takes the
            // XPath branch.
            return SourceXPath == null
                ? ((XmlReader reader, string name) => serializer.Deserialize(reader))
                : ((XmlReader reader, string name) =>
                {
                    var xml = XDocument.Load(reader);
                    var element = xml.XPathSelectElement(SourceXPath);
                    // A section that is not found returns null rather than throwing.
                    return element != null ? serializer.Deserialize(new StringReader(element.ToString())) : null;
                });
        }

        // When XmlSerializer is not used, a Parse method on the type that takes an XElement is
        // tried before one that takes an XmlElement.
        var xParser = GetParseMethod<XElement>();
        if (xParser != null)
        {
            return (reader, name) =>
            {
                var xml = XDocument.Load(reader);
                var source = SourceXPath != null ? xml.XPathSelectElement(SourceXPath) : xml.Root;
                return source != null ? xParser(source, name) : null;
            };
        }

        var xmlParser = GetParseMethod<XmlElement>();
        if (xmlParser != null)
        {
            return (reader, name) =>
            {
                var xml = new XmlDocument();
                xml.Load(reader);
                var source = SourceXPath != null ? xml.SelectSingleNode(SourceXPath) as XmlElement : xml.DocumentElement;
                return source != null ? xmlParser(source, name) : null;
            };
        }

        throw new InvalidOperationException($"Could not find appropriate Parse() method implementation on type '{QualifiedTypeName}'.");
    }
}
