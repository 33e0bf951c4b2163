using System.Reflection;

namespace SharedCS
{
    public static class AssemblyProperties
    {
        /// <summary>
        /// The running program's version as "major.minor.build" (this library's when there is no
        /// entry assembly).
        /// </summary>
        public static string GetVersion()
        {
            Assembly program = Assembly.GetEntryAssembly() ?? typeof(AssemblyProperties).Assembly;
            return program.GetName().Version.ToString(3);
        }
    }
}
