namespace Zalvavia.UserInformation
{
  /// <summary>
  ///   Subject type.
  /// </summary>
  public enum SubjectType
  {
    /// <summary>
    ///   Every one.
    /// </summary>
    World,

    /// <summary>
    ///   User.
    /// </summary>
    User,

    /// <summary>
    ///   Group.
    /// </summary>
    Group,

    /// <summary>
    ///   Role.
    /// </summary>
    Role
  }
}
