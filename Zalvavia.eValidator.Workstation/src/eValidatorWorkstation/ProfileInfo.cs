namespace Zalvavia.eValidator.Workstation
{
    /// <summary>
    /// A profile loaded from a binder or alone: its display name, file path and whether the binder
    /// marks it as the one to select first.
    /// </summary>
    public class ProfileInfo(string name, string path, bool isDefault)
    {
        public string Name = name;
        public string Path = path;
        public bool IsDefault = isDefault;
    }
}
