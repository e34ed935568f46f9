using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;

namespace Zalvavia.Workflow.Extension.Internal
{
    /// <summary>
    /// Finds the parent of a process: on Windows from the process's basic information, elsewhere from
    /// the fourth field of /proc/&lt;pid&gt;/stat. Returns null when the process has no parent id.
    /// </summary>
    public static class ProcessExtensions
    {
        public static Process? GetParent(this Process process)
        {
            long parentId;
            if (OperatingSystem.IsWindows())
            {
                var info = new ProcessBasicInformation();
                int status = NtQueryInformationProcess(process.Handle, 0, ref info, Marshal.SizeOf(info), out _);
                if (status != 0)
                    throw new InvalidOperationException($"NtQueryInformationProcess failed with status 0x{status:X8}");
                parentId = info.InheritedFromUniqueProcessId;
            }
            else
            {
                // The command name (field 2) stands in parentheses and may hold spaces and ')', so the
                // fields are counted from its last closing parenthesis: state, then parent id.
                string stat = File.ReadAllText($"/proc/{process.Id}/stat");
                parentId = long.Parse(stat[(stat.LastIndexOf(')') + 2)..].Split(' ')[1]);
            }
            return parentId > 0 ? Process.GetProcessById((int)parentId) : null;
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct ProcessBasicInformation
        {
            public nint ExitStatus, PebBaseAddress, AffinityMask, BasePriority, UniqueProcessId, InheritedFromUniqueProcessId;
        }

        [DllImport("ntdll.dll")]
        private static extern int NtQueryInformationProcess(nint processHandle, int processInformationClass,
            ref ProcessBasicInformation processInformation, int processInformationLength, out int returnLength);
    }
}
