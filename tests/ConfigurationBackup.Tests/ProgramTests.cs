/*
 * Checks the ConfigurationBackup program by writing files under the common application data
 * folder, running its Main three times through reflection and reading the copies left in the temp
 * folder. The first run copies all three files, the second prefers system.config over
 * eValidator.exe.config, and the third, with the folder gone, removes the two config copies but
 * keeps the settings copy.
 */
using System.Reflection;
using Xunit;

namespace ConfigurationBackup.Tests;

public class ProgramTests
{
    private static readonly string Root = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "ZALVAVIA Life Sciences", "eValidator");
    private static string Temp(string name) => Path.Combine(Path.GetTempPath(), name);

    /// <summary>
    /// Main is looked up as a static non-public method and given two fixed arguments; its boxed
    /// result is unboxed to int, the exit code the first run expects to be 0.
    /// </summary>
    private static int RunMain() =>
        (int)Assembly.Load("ConfigurationBackup").GetType("ConfigurationBackup.Program")!
            .GetMethod("Main", BindingFlags.Static | BindingFlags.NonPublic)!.Invoke(null, new object[] { new[] { "/opt/some", "folder" } })!;

    private static void Write(string relative, string content)
    {
        var path = Path.Combine(Root, relative);
        Directory.CreateDirectory(Path.GetDirectoryName(path)!);
        File.WriteAllText(path, content);
    }

    [Fact]
    public void BacksUpConfigMappingsAndSettings_SystemConfigWinsOverExeConfig_StaleBackupsRemoved()
    {
        try
        {
            Write("eValidator.exe.config", "exe");
            Write(Path.Combine("Profiles", "AutoDetectMappings.xml"), "mappings");
            Write(Path.Combine("Repositories", "ProfileParameters", "Profile_US_eCTD.settings"), "settings");
            Assert.Equal(0, RunMain());
            Assert.Equal("exe", File.ReadAllText(Temp("temp_before_update.config")));
            Assert.Equal("mappings", File.ReadAllText(Temp("temp_mappings_before_update.config")));
            Assert.Equal("settings", File.ReadAllText(Temp("temp_us_ectd_settings_before_update.config")));

            Write("system.config", "system");
            RunMain();
            Assert.Equal("system", File.ReadAllText(Temp("temp_before_update.config")));

            // With no source files left, the exe-config and mappings copies are expected to be
            // deleted, while the settings copy from the first run is still expected to exist.
            Directory.Delete(Root, true);
            RunMain();
            Assert.False(File.Exists(Temp("temp_before_update.config")));
            Assert.False(File.Exists(Temp("temp_mappings_before_update.config")));
            Assert.True(File.Exists(Temp("temp_us_ectd_settings_before_update.config")));
        }
        finally
        {
            // Runs even when an assertion fails, so a later run does not start with these files or
            // this folder.
            if (Directory.Exists(Root)) Directory.Delete(Root, true);
            foreach (var f in new[] { "temp_before_update.config", "temp_mappings_before_update.config", "temp_us_ectd_settings_before_update.config" })
                File.Delete(Temp(f));
        }
    }
}
