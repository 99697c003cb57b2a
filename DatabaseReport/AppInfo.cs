using System;
using System.IO;
using System.Reflection;

namespace DatabaseReport
{
    /// <summary>The program's folder, version and build date.</summary>
    public static class AppInfo
    {
        /// <summary>The program's folder, without a trailing separator.</summary>
        public static string ExecutePath
        {
            get { return Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location); }
        }

        public static string AssemblyVersion
        {
            get { return Assembly.GetExecutingAssembly().GetName().Version.ToString(); }
        }

        /// <summary>The day the program file was built.</summary>
        public static string AssemblyBuildDate
        {
            get { return File.GetLastWriteTime(Assembly.GetExecutingAssembly().Location).ToString("yyyy/MM/dd"); }
        }
    }
}
