// Stand-in for the program's hidden string table (App.Strings.StringTable). Its text is not in
// the project and is neither decoded nor rebuilt here: each string shows as its id, e.g. "[2356]".
namespace App.Strings
{
    public static class StringTable
    {
        public static string Get(int id)
        {
            return "[" + id + "]";
        }
    }
}
