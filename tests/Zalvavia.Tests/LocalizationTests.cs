/*
 * Tests Localization over resx files read through a config file system. One test checks the lookup
 * order across a regional language, its parent language and the fallback language; the other
 * checks that a resource loaded later still gets the parent language. The file names are built
 * from the same prefix, resource name, language and suffix that are passed to
 * ConfigFileSystemLocalizationSource.
 */
using Zalvavia.Configuration;

namespace Zalvavia.Tests;

public class LocalizationTests
{
    /// <summary>
    /// Writes a minimal resx for the General resource: a root element holding one data/value pair
    /// per entry. Keys and values are inserted as they are, so they must not contain XML markup.
    /// </summary>
    private static void WriteResx(string folder, string language, params (string Key, string Value)[] entries)
    {
        var data = string.Concat(entries.Select(e => $"<data name=\"{e.Key}\"><value>{e.Value}</value></data>"));
        File.WriteAllText(Path.Combine(folder, $"ZALVAVIA.Automator.General.{language}.resources.resx"), $"<root>{data}</root>");
    }

    /// <summary>
    /// Same layout as the overload above, but with the resource name given, for resources other
    /// than General.
    /// </summary>
    private static void WriteResx(string folder, string resource, string language, params (string Key, string Value)[] entries)
    {
        var data = string.Concat(entries.Select(e => $"<data name=\"{e.Key}\"><value>{e.Value}</value></data>"));
        File.WriteAllText(Path.Combine(folder, $"ZALVAVIA.Automator.{resource}.{language}.resources.resx"), $"<root>{data}</root>");
    }

    [Fact]
    public void Get_searches_the_language_then_its_parent_then_the_fallback_and_else_returns_the_key()
    {
        var root = Directory.CreateTempSubdirectory().FullName;
        try
        {
            // The engine's layout: <config>/Resources/ZALVAVIA.Automator.<resource>.<language>.resources.resx
            var resources = Directory.CreateDirectory(Path.Combine(root, "Resources")).FullName;
            WriteResx(resources, "en-US", ("__I18N_OK", "Passed"), ("__I18N_FAIL", "Failed"), ("__I18N_INFO", "Information"));
            WriteResx(resources, "de", ("__I18N_OK", "Bestanden"), ("__I18N_FAIL", "Fehlgeschlagen"));
            WriteResx(resources, "de-AT", ("__I18N_OK", "Passt"));

            var cfs = new LocalConfigFileSystem(root, enableFileWatcher: false);
            // The second argument, en-US, is the language used as the last fallback and when Get
            // is called without a language.
            using var localization = new Localization(new ConfigFileSystemLocalizationSource(cfs, "Resources", "ZALVAVIA.Automator.", ".resources.resx"), "en-US");
            localization.Load("General");

            // For de-AT, __I18N_OK is found in de-AT itself, __I18N_FAIL only in its parent de,
            // and __I18N_INFO only in en-US. __I18N_UNKNOWN is found nowhere, so Get returns the
            // key itself.
            Assert.Equal("Passt", localization.Get("__I18N_OK", "de-AT"));
            Assert.Equal("Fehlgeschlagen", localization.Get("__I18N_FAIL", "de-AT"));
            Assert.Equal("Information", localization.Get("__I18N_INFO", "de-AT"));
            Assert.Equal("__I18N_UNKNOWN", localization.Get("__I18N_UNKNOWN", "de-AT"));
            // With no language given, the en-US text is returned.
            Assert.Equal("Failed", localization.Get("__I18N_FAIL"));
        }
        finally
        {
            Directory.Delete(root, true);
        }
    }

    [Fact]
    public void A_resource_loaded_after_a_regional_lookup_still_offers_its_parent_language()
    {
        var root = Directory.CreateTempSubdirectory().FullName;
        try
        {
            var resources = Directory.CreateDirectory(Path.Combine(root, "Resources")).FullName;
            WriteResx(resources, "en-US", ("__I18N_OK", "Passed"));
            WriteResx(resources, "Reports", "en-US", ("__I18N_REPORT", "Report"));
            WriteResx(resources, "Reports", "de", ("__I18N_REPORT", "Bericht"));

            var cfs = new LocalConfigFileSystem(root, enableFileWatcher: false);
            using var localization = new Localization(new ConfigFileSystemLocalizationSource(cfs, "Resources", "ZALVAVIA.Automator.", ".resources.resx"), "en-US");
            localization.Load("General");
            // This de-AT lookup happens before Reports is loaded; the asserts below show that the
            // later load still serves de as the parent of de-AT.
            Assert.Equal("Passed", localization.Get("__I18N_OK", "de-AT"));

            localization.Load("Reports");

            // Reports has no de-AT file, so Bericht comes from its de file rather than from the
            // en-US text Report.
            Assert.Equal("Bericht", localization.Get("__I18N_REPORT", "de-AT"));
        }
        finally
        {
            Directory.Delete(root, true);
        }
    }
}
