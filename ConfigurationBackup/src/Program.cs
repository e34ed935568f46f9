/*
 * Copies configuration files from the machine-wide application data folder into fixed file names
 * in the user's temp folder. Each copy overwrites the previous one. For the main configuration and
 * the mappings, a stale temp copy is deleted when its source no longer exists. Any exception is
 * appended to a log file through Log, and Main returns 0 in every case.
 */
using System;
using System.IO;

namespace ConfigurationBackup
{
    class Program
    {
        static int Main(string[] args)
        {
            try
            {
                Console.WriteLine(Path.GetTempPath());
                string filePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "ZALVAVIA Life Sciences", "eValidator", "eValidator.exe.config");
                string systemFilePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "ZALVAVIA Life Sciences", "eValidator", "system.config");
                string filePathToMappings = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "ZALVAVIA Life Sciences", "eValidator", "Profiles", "AutoDetectMappings.xml");
                string filePathToSettings = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "ZALVAVIA Life Sciences", "eValidator", "Repositories", "ProfileParameters", "Profile_US_eCTD.settings");

                // Arguments are joined with single spaces, so a directory path split across
                // several arguments is rebuilt: "C:\Program" and "Files\App" become "C:\Program
                // Files\App" once Trim removes the trailing space.
                string strArgs = string.Empty;
                foreach (string arg in args)
                {
                    strArgs += arg + " ";
                }
                string filePathServiceHost = Path.Combine(strArgs.Trim(), "eValidatorBatchServiceHost.exe.config");

                // system.config takes precedence. The main config is copied only when
                // system.config is absent, and if neither exists any earlier temp copy is removed.
                if (File.Exists(filePath) && !File.Exists(systemFilePath))
                {
                    File.Copy(filePath, Path.Combine(Path.GetTempPath(), "temp_before_update.config"), true);
                }
                else if (File.Exists(systemFilePath))
                {
                    File.Copy(systemFilePath, Path.Combine(Path.GetTempPath(), "temp_before_update.config"), true);
                }
                else if (File.Exists(Path.Combine(Path.GetTempPath(), "temp_before_update.config")) == true)
                {
                    File.Delete(Path.Combine(Path.GetTempPath(), "temp_before_update.config"));
                }
                if (File.Exists(filePathToMappings))
                {
                    File.Copy(filePathToMappings, Path.Combine(Path.GetTempPath(), "temp_mappings_before_update.config"), true);
                }
                else if (File.Exists(Path.Combine(Path.GetTempPath(), "temp_mappings_before_update.config")) == true)
                {
                    File.Delete(Path.Combine(Path.GetTempPath(), "temp_mappings_before_update.config"));
                }
                // With no else branch, an older settings copy stays in the temp folder when the
                // source file is missing.
                if (File.Exists(filePathToSettings))
                {
                    File.Copy(filePathToSettings, Path.Combine(Path.GetTempPath(), "temp_us_ectd_settings_before_update.config"), true);
                }
            }
            catch (Exception ex)
            {
                // A failure while logging is ignored, so Main still returns 0.
                try
                {
                    Log("Error in ConfigurationBackup: " + ex.Message);
                }
                catch
                {
                }
            }
            return 0;
        }
        public static void Log(string msg)
        {
            // AppendText creates the file if it is missing and otherwise appends. Each message is
            // prefixed with the local time.
            using (StreamWriter textWriter = File.AppendText(@"c:\temp\setup.txt"))
            {
                textWriter.WriteLine(DateTime.Now.ToString() + ": " + msg);
                textWriter.Flush();
                textWriter.Close();
            }
        }
    }

}
