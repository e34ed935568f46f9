namespace Zalvavia.Workflow.Extension.VALMEMEX;

/// <summary>
/// Each member name is turned into an action Id through ToString, so renaming a member changes the
/// Id that workflows refer to.
/// </summary>
public enum ActionIds
{
    CheckUniquenessOfKeywordIdentifiers,
    CheckUniquenessOfPriorityNumber,
    CheckUniquenessOfSubmissionRootIdentifier,
    CheckUniquenessOfSubmissionUnitIdentifier,
}
