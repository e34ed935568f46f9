using System;

namespace Zalvavia.Data.ORMapper
{
  #region IObjectPage Interface
  /// <summary>
  /// Object that provides paging information.
  /// </summary>
  public interface IObjectPage
  {
    /// <summary>
    /// The entity that is the target for the object page.
    /// </summary>
    Type ObjectType { get; }

    /// <summary>
    /// Current page number (starts at 1)
    /// </summary>
    int PageIndex { get; }

    /// <summary>
    /// Total amount of pages
    /// </summary>
    int PageCount { get; }

    /// <summary>
    /// Total amount of objects (all pages)
    /// </summary>
    int TotalCount { get; }
  }
  #endregion
}
