namespace Zalvavia.Workflow.Engine;

/// <summary>
/// The license for a profile could not be found or is not valid.
/// </summary>
public class ProfileNotLicensedException : Exception
{
    /// <summary>
    /// The reason why the profile is not licensed.
    /// </summary>
    public ProfileNotLicensedReason Reason { get; }

    /// <summary>
    /// Initializes a new instance of the <see cref="ProfileNotLicensedException"/> class.
    /// </summary>
    /// <param name="reason">The reason why the profile is not licensed.</param>
    public ProfileNotLicensedException(ProfileNotLicensedReason reason)
    {
        // Used when the reason alone is enough; the message is the default exception text.
        Reason = reason;
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="ProfileNotLicensedException"/> class.
    /// </summary>
    /// <param name="message">The error message.</param>
    /// <param name="reason">The reason why the profile is not licensed.</param>
    public ProfileNotLicensedException(string message, ProfileNotLicensedReason reason)
        : base(message)
    {
        // Reason is set on every path so callers can branch on it without parsing the message.
        Reason = reason;
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="ProfileNotLicensedException"/> class.
    /// </summary>
    /// <param name="message">The error message.</param>
    /// <param name="reason">The reason why the profile is not licensed.</param>
    /// <param name="innerException">Inner exception.</param>
    public ProfileNotLicensedException(string message, ProfileNotLicensedReason reason, Exception innerException)
        : base(message, innerException)
    {
        // Keeps the underlying failure, such as a license read error, with the reason attached.
        Reason = reason;
    }
}
