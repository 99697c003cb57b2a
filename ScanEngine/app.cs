/*
 * Gives the folder of the running assembly, converted from its CodeBase URI, ending with a
 * backslash.
 */
using System.Reflection;
using System.IO;

namespace ScanEngine
{
    class app
    {
        public static string path()
        {
            string path = Path.GetDirectoryName(new System.Uri(Assembly.GetExecutingAssembly().GetName().CodeBase).LocalPath);
            path += @"\";
            return path;
        }
    }   
}
