namespace Zalvavia.UserInformation
{
  /// <summary>
  ///   Represents user information.
  /// </summary>
  public interface IUserInformation
  {
    /// <summary>
    ///   Returns collection of the user accounts.
    /// </summary>
    ISubjectCollection<User> Users { get; }

    /// <summary>
    ///   Returns collection of the user groups.
    /// </summary>
    ISubjectCollection<Group> Groups { get; }

    /// <summary>
    ///   Returns collection of the user roles.
    /// </summary>
    ISubjectCollection<Role> Roles { get; }
  }
}
