using System.Drawing;
using System.IO;
using System.Resources;
using System.Xml;

namespace Zalvavia.eValidator.SharedLib.Utilities;

/// <summary>
/// Finds the flag picture shown beside a profile.
/// </summary>
public static class ProfileUtility
{
    /// <summary>
    /// The picture named by the profile's "picture" attribute (<paramref name="pictureName"/>), else
    /// the first entry of the flag table (Profiles/pics.xml, appSettings/add key/value as in
    /// AutoDetectMappings.xml) whose key is part of the profile's file name. The name is looked up
    /// in the resources and written back to <paramref name="pictureName"/>; null when none is found.
    /// </summary>
    public static Image GetProfileFlag(string configPath, ResourceManager resources, string profilePath, ref string pictureName, XmlDocument flags = null)
    {
        if (string.IsNullOrEmpty(pictureName))
        {
            flags ??= LoadFlags(configPath);
            var fileName = Path.GetFileName(profilePath).ToLowerInvariant();
            foreach (XmlElement entry in flags.SelectNodes("//appSettings/add")!)
            {
                var key = entry.GetAttribute("key").ToLowerInvariant();
                if (key.Length > 0 && fileName.Contains(key))
                {
                    pictureName = entry.GetAttribute("value");
                    break;
                }
            }
        }

        return string.IsNullOrEmpty(pictureName) ? null : resources?.GetObject(pictureName) as Image;
    }

    private static XmlDocument LoadFlags(string configPath)
    {
        var flags = new XmlDocument();
        var file = Path.Combine(configPath, "Profiles", "pics.xml");
        if (File.Exists(file))
        {
            flags.Load(file);
        }

        return flags;
    }
}
