/*
 * Contract the host drives: apply settings, start processing, then poll completion and auto-close.
 */
using System.Collections.Generic;

namespace JobWorkerConsole;

public interface IJobWorkerConsole {
  bool IsCompleted { get; }
  bool IsAutoClose { get; }
  void ApplyConfigSettings();
  void ApplyCommandLineParameters(IReadOnlyDictionary<string, string> parameters);
  bool StartProcessing();
}
