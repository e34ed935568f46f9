using ComponentOwl.BetterListView;

namespace Zalvavia.eValidator.BatchProcessing.UIControls;

/// <summary>
/// A list cell that acts as a link: clicking it raises ListViewJWD.LinkClicked with the cell as
/// sender (start/stop, profile and progress cells).
/// </summary>
public class LinkSubItem : BetterListViewSubItem
{
}
