/*
 * Exercises XmlConfigSource through ConfigContainer in a temp folder. It covers what Get returns,
 * and whether it writes a file, for each FileNotFoundAction when retry.xml is missing. It also
 * covers reading under a name, resolving ${...} secret references on read, and keeping those
 * references when a section or a signed file is written. Every test goes through InTempConfig,
 * which builds a fresh container with one source and a secret service backed by a provider that
 * knows two keys.
 */
using System.Security.Cryptography;
using System.Xml.Serialization;
using Microsoft.Extensions.Logging.Abstractions;
using Zalvavia.Configuration;
using Zalvavia.Configuration.Secrets;

namespace Zalvavia.Tests;

public class ConfigSourceTests
{
    /// <summary>
    /// Read and written with XmlSerializer. The default Count of 3 is the value the missing-file
    /// tests expect back and expect to see written.
    /// </summary>
    [XmlRoot("retry")]
    public class RetrySettings
    {
        [XmlAttribute("count")]
        public int Count { get; set; } = 3;
    }

    /// <summary>
    /// Builds a source for RetrySettings stored in retry.xml with the chosen missing-file behavior.
    /// Some tests change further properties on the returned object before passing it to
    /// InTempConfig.
    /// </summary>
    private static XmlConfigSource Source(FileNotFoundAction action) => new()
    {
        QualifiedTypeName = typeof(RetrySettings).AssemblyQualifiedName,
        SourceFileName = "retry.xml",
        FileNotFoundAction = action,
        UseXmlSerializer = true
    };

    [XmlRoot("login")]
    public class LoginSettings
    {
        [XmlAttribute("password")]
        public string Password { get; set; }
    }

    /// <summary>
    /// Resolves db_password to s3cret and retries to 7, and fails for any other key.
    /// </summary>
    private class Secrets : ISecretsProvider
    {
        public string Name => "test";
        /// <summary>
        /// The assignment inside the comparison sets the out value, and the method returns true
        /// only when that value is not null.
        /// </summary>
        public bool TryGetValue(string key, out string value) => (value = key == "db_password" ? "s3cret" : key == "retries" ? "7" : null) != null;
    }

    /// <summary>
    /// Calls the test with the temp root and a container whose secret service comes from the
    /// delegate. The folder is removed even when the test throws.
    /// </summary>
    private static void InTempConfig(Action<string, ConfigContainer> test, XmlConfigSource source)
    {
        var root = Directory.CreateTempSubdirectory().FullName;
        try
        {
            // The environment provider comes first, as in SecretService.Create; with it alone the service counts as not configured.
            var secrets = new SecretService([new EnvVarSecretsProvider(), new Secrets()], NullLogger<SecretService>.Instance);
            test(root, new ConfigContainer(new LocalConfigFileSystem(root, enableFileWatcher: false), [source], () => secrets));
        }
        finally
        {
            Directory.Delete(root, true);
        }
    }

    [Fact]
    public void A_missing_file_with_SaveDefaultFile_gives_the_defaults_and_writes_them_to_the_file()
    {
        InTempConfig((root, container) =>
        {
            Assert.Equal(3, container.Get<RetrySettings>().Count);
            // The defaults were serialized into the new file, so count="3" appears in it.
            Assert.Contains("count=\"3\"", File.ReadAllText(Path.Combine(root, "retry.xml")));
        }, Source(FileNotFoundAction.SaveDefaultFile));
    }

    [Theory]
    [InlineData(FileNotFoundAction.None, false)]
    [InlineData(FileNotFoundAction.ReportNothing, true)]
    public void A_missing_file_gives_the_defaults_with_None_and_nothing_with_ReportNothing(FileNotFoundAction action, bool expectNull)
    {
        InTempConfig((root, container) =>
        {
            var settings = container.Get<RetrySettings>();
            // With None the defaults come back as an object; with ReportNothing Get returns null.
            // In neither case is a file written, unlike SaveDefaultFile.
            Assert.Equal(expectNull, settings == null);
            Assert.False(File.Exists(Path.Combine(root, "retry.xml")));
        }, Source(action));
    }

    [Fact]
    public void A_missing_file_with_ThrowException_throws()
    {
        InTempConfig((_, container) => Assert.Throws<FileNotFoundException>(() => container.Get<RetrySettings>()), Source(FileNotFoundAction.ThrowException));
    }

    [Fact]
    public void A_name_on_a_source_without_a_star_reads_the_source_file()
    {
        InTempConfig((root, container) =>
        {
            File.WriteAllText(Path.Combine(root, "retry.xml"), "<retry count=\"5\"/>");
            // "main" has no star, and the source still reads retry.xml for it, giving the count of
            // 5 written just above.
            Assert.Equal(5, container.Get<RetrySettings>("main").Count);
        }, Source(FileNotFoundAction.ThrowException));
    }

    [Fact]
    public void ResolveSecrets_on_a_plain_file_resolves_the_secret_references()
    {
        var source = Source(FileNotFoundAction.ThrowException);
        source.ResolveSecrets = true;
        InTempConfig((root, container) =>
        {
            File.WriteAllText(Path.Combine(root, "retry.xml"), "<retry count=\"${retries}\"/>");
            // ${retries} resolves through the test provider to the string 7, which is then parsed
            // into the int Count.
            Assert.Equal(7, container.Get<RetrySettings>().Count);
        }, source);
    }

    [Fact]
    public void Writing_a_section_keeps_the_secret_references_of_the_other_sections()
    {
        var source = Source(FileNotFoundAction.ThrowException);
        // Points the source at one element inside a larger file, so a write must replace only that
        // element.
        source.SourceXPath = "/settings/retry";
        source.IsEncrypted = true;
        InTempConfig((root, container) =>
        {
            File.WriteAllText(Path.Combine(root, "retry.xml"), "<settings><retry count=\"3\"/><login password=\"${db_password}\"/></settings>");
            // Write replaces the retry section. The login section in the same file must still hold
            // the reference, not the resolved s3cret.
            container.Write(new RetrySettings { Count = 4 });
            var written = File.ReadAllText(Path.Combine(root, "retry.xml"));
            Assert.Contains("count=\"4\"", written);
            Assert.Contains("${db_password}", written);
            Assert.DoesNotContain("s3cret", written);
        }, source);
    }

    [Fact]
    public void A_signed_file_with_secret_references_reads_back_as_written()
    {
        // The signature service below receives this key pair's public-only XML form and its
        // private XML form.
        using var rsa = RSA.Create(2048);
        var source = new XmlConfigSource
        {
            QualifiedTypeName = typeof(LoginSettings).AssemblyQualifiedName,
            SourceFileName = "login.xml",
            FileNotFoundAction = FileNotFoundAction.ThrowException,
            UseXmlSerializer = true,
            // Declared encrypted like database.xml's source, so secrets resolve; no certificate is set.
            IsEncrypted = true,
            SignatureService = new XmlSignatureService(rsa.ToXmlString(false), rsa.ToXmlString(true))
        };
        InTempConfig((root, container) =>
        {
            container.Write(new LoginSettings { Password = "${db_password}" });
            // The file is signed with the reference in it. Read accepts that signature and then
            // resolves the reference to s3cret.
            Assert.Equal("s3cret", container.Read<LoginSettings>().Password);
        }, source);
    }
}
