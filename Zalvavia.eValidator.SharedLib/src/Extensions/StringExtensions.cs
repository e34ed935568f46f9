/*
 * Opens a file or link with its associated application through the shell; disposing the Process
 * object does not close the launched program.
 */
using System.Diagnostics;

namespace Zalvavia.eValidator.SharedLib.Extensions
{
    public static class StringExtensions
    {
        public static void OpenWithDefaultApplication(this string path)
        {
            using Process fileopener = new Process();

            fileopener.StartInfo.FileName = path;
            fileopener.StartInfo.UseShellExecute = true;
            fileopener.Start();
        }
    }
}
