namespace Zalvavia.Workflow.Extension.Pdf;

/// <summary>
/// Kinds of a link or bookmark, combined as flags. Reports write the enum names, and profiles name
/// the flags in type_list and link_type. notset is zero: no kind.
/// </summary>
[Flags]
public enum LinkType
{
    notset = 0,
    idoc = 1 << 0,
    iseq = 1 << 1,
    iapp = 1 << 2,
    xapp = 1 << 3,
    extwww = 1 << 4,
    extother = 1 << 5,
    media = 1 << 6,
    rooted = 1 << 7,
    unknown = 1 << 8,
    broken = 1 << 9,
    corrupt = 1 << 10,
    destproblem = 1 << 11,
    inactive = 1 << 12,
    multiaction = 1 << 13,
    newwindow = 1 << 14,
    noinheritzoom = 1 << 15,
}
