/*
 * Holds one fixed GUID per STF check action. The action classes here return their GUID's string
 * form as their Id, so each value identifies one check to the workflow engine and must stay stable
 * once it has been used.
 */
using System;

namespace Zalvavia.Workflow.Extension.eCTD.STF;

public static class ActionIds
{
    /// <summary>
    /// The fields are initialised once, when the class is first used. The Id properties call
    /// ToString(), which gives the lowercase, hyphenated form without braces, so the braces written
    /// here never appear in an Id.
    /// </summary>
    public static readonly Guid STFCheck_Cumulative = Guid.Parse("{55466C11-1CEC-4115-A881-21240BB8C094}");
    public static readonly Guid STFCheck_DocContentTitleUsed = Guid.Parse("{B7EF7626-347B-488D-B25C-0A39B487EF5F}");
    public static readonly Guid STFCheck_DTDVersionInLeaf = Guid.Parse("{DEE395E7-1BFF-48D6-972D-0A026FE966FE}");
    public static readonly Guid STFCheck_MetaDataExistence = Guid.Parse("{990E6FFB-D55C-4D43-ABE9-25E1CEB46400}");
    public static readonly Guid STFCheck_ReferenceCompleteness = Guid.Parse("{486A1528-6BB6-4888-99F0-E92208556EEF}");
    public static readonly Guid STFCheck_ReferenceToLeaves = Guid.Parse("{10F2733C-EB53-4A0D-958E-9B0B3C157063}");
    public static readonly Guid STFCheck_ReferenceToOtherSTF = Guid.Parse("{57EB9E1A-BD3D-458A-864D-EB428A4475F8}");
    public static readonly Guid STFCheck_STFFileName = Guid.Parse("{349020AA-2164-4B6E-B22C-5C71EBE34BE3}");
    public static readonly Guid STFCheck_STFFileExistence = Guid.Parse("{63800C27-8E48-4A09-9F08-F73BB8FA0BEA}");
    public static readonly Guid STFCheck_STFReferenceCount = Guid.Parse("{5E1CDD04-B2F5-4012-843D-4FF22016AA90}");
    public static readonly Guid STFCheck_StylesheetVersion = Guid.Parse("{6C762EC0-FF44-4138-B47A-17FC66102BB7}");
    public static readonly Guid STFCheck_StudyIdsMustNotChange = Guid.Parse("{54660E00-FFE2-4527-8780-477747E50D3E}");
    public static readonly Guid STFCheck_TitleMatch = Guid.Parse("{CE9FA8AC-8E87-4468-9080-F4B2CC85E317}");
    public static readonly Guid STFCheck_TitleMatchDocContent = Guid.Parse("{BB289749-05E5-4A81-8F4E-AD3411F9C6A3}");
    public static readonly Guid STFCheck_ValidValues = Guid.Parse("{66D740CC-3B40-4EB4-A021-BA088FB4E064}");
}
