/*
 * Contracts for migrating configuration files, with an optional path and a log that collects info,
 * warnings and errors.
 */
using System;

namespace Zalvavia.Configuration;

public interface IConfigFileMigration
{
  void Migrate(string configPath = null, IConfigFileMigrationLog log = null);
}

public interface IConfigFileMigrationLog
{
  bool HasErrorsOrWarnings { get; }
  void Info(string message);
  void Warning(string message, Exception ex = null);
  void Error(string message, Exception ex = null);
}
