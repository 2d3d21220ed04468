using System;
using System.IO;
using System.Reflection;

namespace item.Shared.OS
{
    /// <summary>
    /// Version and build time of an assembly (the entry assembly unless another is given), as shown
    /// in the splash screen and the system report.
    /// </summary>
    public class AssemblyHelper
    {
        private readonly Assembly Assembly;

        public AssemblyHelper(Assembly _Assembly = null)
        {
            Assembly = _Assembly ?? Assembly.GetEntryAssembly();
        }

        public string VersionString => Assembly.GetName().Version?.ToString();

        /// <summary>
        /// The last write time of the assembly file, which is when it was built.
        /// </summary>
        public string BuildTimestampString => File.GetLastWriteTime(Assembly.Location).ToString("yyyy-MM-dd HH:mm");
    }
}
