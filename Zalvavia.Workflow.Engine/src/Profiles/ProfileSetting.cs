/*
 * A named profile setting whose text fields all default to empty strings; Profile.AddSetting
 * matches settings by Name.
 */
namespace Zalvavia.Workflow.Engine.Profiles;

public class ProfileSetting
{
    public string Name { get; set; } = string.Empty;
    public string Help { get; set; } = string.Empty;
    public string LicenseLevel { get; set; } = string.Empty;
    public string Regex { get; set; } = string.Empty;
    public string Type { get; set; } = string.Empty;
    public string Value { get; set; } = string.Empty;

    public ProfileSetting() { }
}
