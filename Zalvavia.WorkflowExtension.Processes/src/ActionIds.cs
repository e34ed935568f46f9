/*
 * Fixed GUIDs identify the two actions; each action's Id property returns its GUID as a string.
 */
using System;

namespace Zalvavia.Workflow.Extension.Processes;

public static class ActionIds
{
	public static readonly Guid CheckProcess = Guid.Parse("151C370C-C277-4ab3-A6B7-4849DC05B740");
	public static readonly Guid StartProcess = Guid.Parse("61E097BC-68D7-4a1b-AF8D-9FB355D38DB6");
}
