/*
 * Builds a case-insensitive lookup key from a section and a keyword display name. The constructor
 * splits the display name on "_$" into a study id and title, and keeps either the full name or the
 * study id as identifier. Equality and hashing use only section and identifier, so StudyId and
 * Title never affect matching.
 */
using System;

namespace Zalvavia.Workflow.Extension.VALMEMEX;

/// <summary>
/// Composite struct key for text/study view lookup by section + keyword group
/// </summary>
public readonly struct CurrentViewLookupKey : IEquatable<CurrentViewLookupKey>
{
    private string Section { get; }
    private string StudyGroupIdentifier { get; }

    public string StudyId { get; }
    public string Title { get; }

    public CurrentViewLookupKey(
        string section,
        string keywordDisplayNameValue,
        bool useDisplayNameAsIdentifier,
        bool useLowercase)
    {
        // A null section becomes empty so Equals and GetHashCode never dereference null.
        Section = section ?? string.Empty;
        StudyGroupIdentifier =
            GetStudyKeywordGroupIdentifier(keywordDisplayNameValue ?? string.Empty, useDisplayNameAsIdentifier, useLowercase, out string studyId, out string title);
        StudyId = studyId;
        Title = title;
    }

    public bool Equals(CurrentViewLookupKey other)
        => Section.Equals(other.Section, StringComparison.InvariantCultureIgnoreCase) &&
            StudyGroupIdentifier.Equals(other.StudyGroupIdentifier, StringComparison.InvariantCultureIgnoreCase);

    public override bool Equals(object obj)
        => obj is CurrentViewLookupKey other && this.Equals(other);

    /// <summary>
    /// Hashing uses the same ignore-case comparer as Equals, so keys that compare equal also hash
    /// alike.
    /// </summary>
    public override int GetHashCode()
        => HashCode.Combine(StringComparer.InvariantCultureIgnoreCase.GetHashCode(Section),
            StringComparer.InvariantCultureIgnoreCase.GetHashCode(StudyGroupIdentifier));

    private static string GetStudyKeywordGroupIdentifier(string keywordDisplayNameValue, bool useDisplayNameAsIdentifier, bool useLowercase, out string studyId, out string title)
    {
        string compareStr = keywordDisplayNameValue;
        studyId = string.Empty;
        title = string.Empty;
        if (useLowercase)
            compareStr = keywordDisplayNameValue.ToLowerInvariant();
        // With useLowercase false, "s1_$Intro" gives study id "s1" and title "Intro"; text without
        // "_$" leaves both empty.
        string[] displayNameSplit = compareStr.Split("_$");
        if (displayNameSplit.Length >= 2)
        {
            studyId = displayNameSplit[0];
            title = displayNameSplit[1];
        }
        // Display-name mode returns the original casing, not the lowercased copy.
        return useDisplayNameAsIdentifier ? keywordDisplayNameValue : studyId;
    }
}
