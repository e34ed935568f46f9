/*
 * Holds the fixed GUID that the category validation action reports as its Id.
 */
using System;

namespace Zalvavia.Workflow.Extension.CVM;

public static class ActionIds
{
	public static readonly Guid ValidateCategory = new Guid("{9e0bcebf-2c34-49d2-a0b0-420b537e2a75}");
}
