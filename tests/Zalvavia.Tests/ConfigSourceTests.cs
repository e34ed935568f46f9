using System.Xml.Serialization;
using Zalvavia.Configuration;

namespace Zalvavia.Tests;

public class ConfigSourceTests
{
    [XmlRoot("retry")]
    public class RetrySettings
    {
        [XmlAttribute("count")]
        public int Count { get; set; } = 3;
    }

    private static XmlConfigSource Source(FileNotFoundAction action) => new()
    {
        QualifiedTypeName = typeof(RetrySettings).AssemblyQualifiedName,
        SourceFileName = "retry.xml",
        FileNotFoundAction = action,
        UseXmlSerializer = true
    };

    private static void InTempConfig(Action<string, ConfigContainer> test, XmlConfigSource source)
    {
        var root = Directory.CreateTempSubdirectory().FullName;
        try
        {
            test(root, new ConfigContainer(new LocalConfigFileSystem(root, enableFileWatcher: false), [source]));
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
            Assert.Equal(expectNull, settings == null);
            Assert.False(File.Exists(Path.Combine(root, "retry.xml")));
        }, Source(action));
    }

    [Fact]
    public void A_missing_file_with_ThrowException_throws()
    {
        InTempConfig((_, container) => Assert.Throws<FileNotFoundException>(() => container.Get<RetrySettings>()), Source(FileNotFoundAction.ThrowException));
    }
}
