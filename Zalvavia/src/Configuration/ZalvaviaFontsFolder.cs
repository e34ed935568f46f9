using System;
using System.IO;

namespace Zalvavia.Configuration
{
    /// <summary>
    /// Static class that provides the system fonts or font from config folder.
    /// </summary>
    public static class ZalvaviaFontsFolder
    {
        /// <summary>
        /// Property to directly retrieve fonts folder path.
        /// </summary>
        public static string Path
        {
            get
            {
                // In a container, fonts come from the config folder, because there is no system
                // fonts folder to use.
                if (ZalvaviaEnvironment.IsContainer)
                {
                    return System.IO.Path.Combine(ZalvaviaConfigFolder.Path, "Foundation", "fonts" );
                }
                else
                {
                    return Environment.GetFolderPath(Environment.SpecialFolder.Fonts);
                }
            }
        }
        
    }
}
