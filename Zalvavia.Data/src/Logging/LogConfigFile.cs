/*
 * Reads and writes a line-based key=value settings file that controls SQL logging, and decides
 * from it whether a given module should log. Load builds an instance from a file, Save writes one
 * back in the same format, and DefaultPath picks where the file is looked for. IsModuleEnabled
 * combines the enabled flag, the module list and the exclude flag into one answer.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Reflection;

namespace Zalvavia.Data.Logging
{
    /// <summary>
    /// This class represents the config file, sqllog.cfg.
    /// </summary>
    public class LogConfigFile
    {
        /// <summary>
        /// Key looked up in appSettings case-insensitively; when present, its value is used as the
        /// full config file path with no further checks.
        /// </summary>
        const string APP_SETTING_CONFIGFILE = "SqlLogConfigFile";

        const string CONFIG_FILENAME = "sqllog.cfg";
        const string TAG_ENABLED = "enabled";
        const string TAG_FILENAME = "filename";
        const string TAG_MODULES = "modules";
        const string TAG_EXCLUDE = "exclude";
        /// <summary>
        /// Created once in the constructor and exposed through Modules, so callers fill the same
        /// list that Save writes and IsModuleEnabled reads.
        /// </summary>
        readonly List<string> _Modules;

        public bool LogEnabled { get; set; }
        public string LogFilename { get; set; }
        public bool ExcludeModules { get; set; }

        public List<string> Modules { get { return _Modules; } }

        /// <summary>
        /// Chooses in order: the app setting, then the config file name in a fixed folder under the
        /// common application data folder if that folder exists, then the folder of the entry
        /// assembly. Returns null when none of these yields a folder, for example when there is no
        /// entry assembly.
        /// </summary>
        public static string DefaultPath
        {
            get
            {
                // App Setting ?
                var setting = ConfigurationManager.AppSettings.AllKeys.FirstOrDefault(k => k.Equals(APP_SETTING_CONFIGFILE, StringComparison.InvariantCultureIgnoreCase));
                if (setting != null) {
                    return ConfigurationManager.AppSettings[setting];
                }

                string folder;
                // Default Configuration Path ?
                folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Zalvavia Life Sciences", "Foundation", "CurrentConfig");
                // Otherwise EXE Path
                if (!Directory.Exists(folder)) {
                    var exePath = Assembly.GetEntryAssembly()?.Location;
                    folder = string.IsNullOrEmpty(exePath) ? null : Path.GetDirectoryName(exePath);
                }
                if (folder == null) {
                    return null;
                }

                return Path.Combine(folder, CONFIG_FILENAME);
            }
        }

        public LogConfigFile()
        {
            _Modules = new List<string>();
            LogEnabled = false;
            ExcludeModules = false;
        }

        /// <summary>
        /// Reads the file line by line into a new instance. Lines starting with # after trimming
        /// are skipped, and a line is used only when it has exactly one '=', so 'a=b=c' is ignored.
        /// Keys are matched in lower case but are not trimmed, and unknown keys or unparseable
        /// booleans leave the defaults. Each modules line appends to the list, so 'modules=A, B'
        /// followed by 'modules=C' gives A, B, C.
        /// </summary>
        public static LogConfigFile Load(string filename)
        {
            var result = new LogConfigFile();
            using (var reader = File.OpenText(filename)) {
                while (true) {
                    var line = reader.ReadLine();
                    if (line == null) {
                        break;
                    }
                    if (line.Trim().StartsWith("#")) {
                        continue;
                    }
                    var fields = line.Split('=');
                    if (fields.Length == 2) {
                        bool parsed;
                        switch (fields[0].ToLower()) {
                            case TAG_ENABLED:
                                if (bool.TryParse(fields[1], out parsed)) {
                                    result.LogEnabled = parsed;
                                }
                                break;
                            case TAG_FILENAME:
                                result.LogFilename = fields[1];
                                break;
                            case TAG_MODULES:
                                result.Modules.AddRange(fields[1].Split(',').Select(p => p.Trim()));
                                break;
                            case TAG_EXCLUDE:
                                if(bool.TryParse(fields[1], out parsed)) {
                                    result.ExcludeModules = parsed;
                                }
                                break;
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Overwrites the file in the format Load reads; booleans come out as True or False, which
        /// bool.TryParse accepts. The modules and exclude lines are written only when the list has
        /// entries, so an exclude flag with an empty list is not kept on reload.
        /// </summary>
        public void Save(string filename)
        {
            using (var writer = File.CreateText(filename)) {
                writer.WriteLine("{0}={1}", TAG_ENABLED, LogEnabled);
                writer.WriteLine("{0}={1}", TAG_FILENAME, LogFilename);
                if(Modules.Count > 0) {
                    writer.WriteLine("{0}={1}", TAG_MODULES, string.Join(",", Modules.ToArray()));
                    writer.WriteLine("{0}={1}", TAG_EXCLUDE, ExcludeModules);
                }
            }
        }

        /// <summary>
        /// A module logs only when LogEnabled is set, and with no modules listed every module logs.
        /// Otherwise ^ binds tighter than ||, so the result is 'some listed name is a
        /// case-insensitive substring of moduleName' XOR ExcludeModules. Example: with
        /// modules=Data, the name 'Zalvavia.Data' matches, so exclude false gives true and exclude
        /// true gives false.
        /// </summary>
        public bool IsModuleEnabled(string moduleName)
        {
            return LogEnabled && (_Modules.Count == 0 || _Modules.Any(m => moduleName.IndexOf(m, StringComparison.InvariantCultureIgnoreCase) >= 0) ^ ExcludeModules);
        }

    }
}
