/*
 * Tree view that gives itself the Explorer theme through uxtheme and turns on double buffering;
 * reading Handle in the constructor creates the native window at that point.
 */
using System.Runtime.InteropServices;

namespace Zalvavia.eValidator.SharedLib.CustomControls
{
    public class ProfileBrowserTreeView : TreeView
    {
        public ProfileBrowserTreeView()
        {
            SetWindowTheme(Handle, "explorer", null);

            DoubleBuffered = true;

        }

        [DllImport("uxtheme.dll", CharSet = CharSet.Unicode, ExactSpelling = true)]
        private static extern int SetWindowTheme(IntPtr hwnd, string pszSubAppName, string pszSubIdList);

    }
}
