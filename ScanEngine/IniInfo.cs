using System.Collections;

namespace ScanEngine
{
    /// <summary>
    /// A section of an ini file as IniConfig stores it: its name, its memo and its keys
    /// (iniKeyInfo values). A struct, so IniConfig replaces an entry to change it.
    /// </summary>
    struct iniSectionInfo
    {
        public string m_strSection;
        public string m_strMemo;
        public ArrayList m_Keys;
    }

    /// <summary>
    /// A key line of an ini file: key, value and memo; a line with only a memo has no key.
    /// </summary>
    struct iniKeyInfo
    {
        public string m_strKey;
        public string m_strValue;
        public string m_strMemo;
    }
}
