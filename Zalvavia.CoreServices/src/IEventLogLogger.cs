/*
 * Contract for writing event log entries at three severities, each tied to a user id, an event
 * code and optional named parameters.
 */
using System.Collections.Generic;

namespace Zalvavia.CoreServices
{
    public interface IEventLogLogger
    {
        void LogInfo(int userId, string code, Dictionary<string, string>? parameters = null);
        void LogWarning(int userId, string code, Dictionary<string, string>? parameters = null);
        void LogError(int userId, string code, Dictionary<string, string>? parameters = null);
    }
}
