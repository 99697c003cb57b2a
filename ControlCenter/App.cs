/*
 * Gives the program's folder with a trailing backslash, worked out on the first read of Path and
 * then cached in _path.
 */
using System;
using System.IO;
using System.Reflection;

namespace ControlCenter
{
    internal class App
    {
        public static string VersionDate = "Apr 27th, 2026";

        private static string _path = "";
        public static string Path
        {
            get
            {
                if (_path == "")
                {
                    // CodeBase is a file URI; its local path gives the program's folder.
                    string assemblyDir = System.IO.Path.GetDirectoryName(new Uri(
                        System.Reflection.Assembly.GetExecutingAssembly().GetName().CodeBase).LocalPath);
                    // The trailing backslash lets callers append a file name directly, as in
                    // App.Path + "Project.xml".
                    _path = assemblyDir.Replace("file:\\", "") + "\\";
                }
                return _path;
            }
        }
    }
}
