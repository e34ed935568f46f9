namespace Zalvavia.Workflow.Engine.Licensing;

/// <summary>
/// Free = 1, One = 2, Professional = 4, Premium = 8, Zalvavia = 16, Siemens = 32, EU_joint = 64,
/// so each non-zero value is a distinct single bit. NotSet = 0.
/// </summary>
public enum LicenseType
{
    NotSet = 0,
    Free = 1,
    One = 2,
    Professional = 3 + 1,
    Premium = 7 + 1,
    Zalvavia = 15 + 1,
    Siemens = 32,
    EU_joint = 64
}
