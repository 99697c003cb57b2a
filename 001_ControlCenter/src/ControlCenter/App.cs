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
                    string assemblyDir = System.IO.Path.GetDirectoryName(
                        System.Reflection.Assembly.GetExecutingAssembly().GetName().CodeBase);
                    // CodeBase is a file URI, which GetDirectoryName turns into "file:\C:\dir";
                    // removing "file:\" leaves a plain folder path.
                    _path = assemblyDir.Replace("file:\\", "") + "\\";
                }
                return _path;
            }
        }
    }
}
