/*
 * Flag values for event severity; Any combines all three levels.
 */
using System;

namespace Zalvavia.ModuleInformation;

[Flags]
public enum EventSeverity
{
  Info = 1,
  Warning = 2,
  Error = 4,
  Any = Info | Warning | Error
}
