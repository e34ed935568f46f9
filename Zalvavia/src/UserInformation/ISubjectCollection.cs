using System.Collections.Generic;

namespace Zalvavia.UserInformation
{
  /// <summary>
  ///   Represents a collection of subjects.
  /// </summary>
  /// <typeparam name="T">Type of the subject.</typeparam>
  public interface ISubjectCollection<out T> : IEnumerable<T>
    where T : Subject
  {
    /// <summary>
    ///   Returns the subject by its ID. Returns null if subject not found.
    /// </summary>
    /// <param name="id">Subject's ID.</param>
    /// <returns>Subject.</returns>
    T this[int id] { get; }

    /// <summary>
    ///   Returns the subject by its name. Returns null if subject not found.
    ///   Name comparison must be case-insensitive.
    /// </summary>
    /// <param name="name">Subject's name.</param>
    /// <returns>Subject.</returns>
    T this[string name] { get; }
  }
}
