// Stands in for the option enums of ComponentOwl.BetterListView (not served); only the values that
// Batch Processing's batch list uses.
namespace ComponentOwl.BetterListView;

public enum BetterListViewCheckBoxAppearance { Hide, CheckBox, Modern }

public enum BetterListViewCheckBoxes { Hide, CheckBox, Modern }

[Flags]
public enum BetterListViewGridLines { None = 0, Horizontal = 1, Vertical = 2 }

public enum BetterListViewHideSelectionMode { Hide, Disable, Full }

[Flags]
public enum BetterListViewHotTracking { None = 0, Underlined = 1, DuringMouseHover = 2, DuringSelection = 4 }

public enum BetterListViewImageAlignmentHorizontal { BeforeTextRight, AfterTextRight }

public enum BetterListViewColumnHeaderAutoResizeStyle { HeaderSize, ColumnContent }

public enum BetterListViewSortMethod { None, Auto }

public enum BetterListViewColumnHeaderStyle { Nonclickable, Sortable }
