/*
 * Holds the SQL logging settings currently in effect and keeps them in step with the config file
 * by watching it. Setting ConfigFilename points a FileSystemWatcher at that file and reads it at
 * once. Every later change, creation, deletion or rename of the file rereads it. Each read turns
 * the file into LogEnabled for this library's module and an absolute LogPath, both updated under
 * ConfigLock.
 */
using System.IO;
using System.Threading;

namespace Zalvavia.Data.Logging
{
    /// <summary>
    /// This class contains the current configuration.
    /// It also manages the config file watcher.
    /// </summary>
    public class LogConfiguration
    {
        readonly FileSystemWatcher _Watcher;

        string _ConfigFilename;

        public string ConfigFilename
        {
            // Accepts a path only if it is non-empty and its folder exists; otherwise watching
            // stops and the name is cleared, leaving LogEnabled and LogPath as they were. The
            // direct ReadConfigFile call is needed because the watcher reports only later changes.
            set 
            {
                lock(_ConfigFilenameLock) {
                    if (!string.IsNullOrEmpty(value) && Directory.Exists(Path.GetDirectoryName(value))) {
                        _ConfigFilename = value;
                        _Watcher.Path = Path.GetDirectoryName(value);
                        _Watcher.Filter = Path.GetFileName(value);
                        _Watcher.EnableRaisingEvents = true;
                        ReadConfigFile();
                    }
                    else {
                        _Watcher.EnableRaisingEvents = false;
                        _ConfigFilename = null;
                    }
                }
            }
        }
        readonly object _ConfigFilenameLock = new object();

        public bool LogEnabled { get; set; }
        public string LogPath { get; set; }
        /// <summary>
        /// ReadConfigFile sets LogEnabled and LogPath together under this lock, so a reader holding
        /// it sees a pair from the same read.
        /// </summary>
        public readonly object ConfigLock = new object();

        internal LogConfiguration()
        {
            _Watcher = new FileSystemWatcher();
            _Watcher.Changed += (s, e) => ReadConfigFile();
            _Watcher.Created += (s, e) => ReadConfigFile();
            _Watcher.Deleted += (s, e) => ReadConfigFile();
            _Watcher.Renamed += (s, e) => ReadConfigFile();
            // Runs after the handlers are attached and after field initializers, so
            // _ConfigFilenameLock already exists when the setter locks it.
            ConfigFilename = LogConfigFile.DefaultPath;
        }

        /// <summary>
        /// Called from the setter's thread and from watcher event threads, without the filename
        /// lock. Any exception from loading or resolving the path leads to up to five tries 100 ms
        /// apart. After the fifth failure, or when no file exists, logging is turned off.
        /// </summary>
        void ReadConfigFile()
        {
            if (!string.IsNullOrEmpty(_ConfigFilename) && File.Exists(_ConfigFilename)) {
                for (int i = 0; i < 5; i++) {
                    try {
                        var file = LogConfigFile.Load(_ConfigFilename);
                        lock (ConfigLock) {
                            LogEnabled = file.IsModuleEnabled(LogSql.ModuleName);
                            // A relative log filename is resolved against the config file's
                            // folder: config C:\cfg\sqllog.cfg with filename logs\sql.log gives
                            // C:\cfg\logs\sql.log.
                            LogPath = Path.IsPathRooted(file.LogFilename) ? Path.GetFullPath(file.LogFilename) : Path.GetFullPath(Path.Combine(Path.GetDirectoryName(_ConfigFilename), file.LogFilename));
                        }
                    }
                    catch {
                        Thread.Sleep(100);
                        continue;
                    }
                    return;
                }
            }
            lock (ConfigLock) {
                LogEnabled = false;
            }
        }
    }
}
