using System.Diagnostics;
using System.IO;

/// <summary>
/// Facts about the processes around this one.
/// </summary>
public static class ProcessHelpers
{
    public static class ParentProcess
    {
        /// <summary>The executable path of the process that started this one; throws when the OS does not tell.</summary>
        public static string FullPath
        {
            get
            {
                // /proc/self/stat: "pid (name) state ppid ...", the name may hold spaces.
                string stat = File.ReadAllText("/proc/self/stat");
                string[] fields = stat.Substring(stat.LastIndexOf(')') + 2).Split(' ');
                int parentId = int.Parse(fields[1]);
                return Process.GetProcessById(parentId).MainModule.FileName;
            }
        }
    }
}
