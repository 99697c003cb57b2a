/*
 * Loads a settings text file of [section] headers and key = value lines, each with an optional ';'
 * note, into an in-memory list, then answers lookups and updates from that list. A constructor
 * resolves the file path and, only if the file exists, calls Prase to fill the list with sections,
 * each holding its own list of keys. GetProfileString searches the list and, on a miss, stores and
 * returns the given default through WriteProfileString. Every WriteProfileString call changes the
 * list and then has WriteFile rewrite the whole file from it. A missing file is handled on the
 * first lookup through CreateDefaultINI.
 */
using System;
using System.Text;
using System.Collections;
using System.IO;
using System.Runtime.InteropServices;//DLL call
namespace ScanEngine
{
    /// <summary>
    /// Summary description for IniConfig.
	/// 配置文件操作类
	/// 依据ini格式进行读写操作
    /// </summary>
    class IniConfig
    {
        private const string ERROR_FORMAT = "不是正确的文件格式";
        private const string ERROR_FILE_EXIST = "文件不存在";
        private const string ERROR_FILE_NULL = "文件为空";
        private const string ERROR_NOTFOUND_SECTION = "没有找到相匹配的组";
        private const string ERROR_NOTFOUND_KEY = "没有找到相匹配的键";

        [DllImport("coredll.dll")]
        private static extern uint GetModuleFileName(IntPtr hModule, StringBuilder lpFileName, int nSize);

        //保存ini文件是否存在的标志
        bool m_bExist = false;

        //保存ini文件的路径
        string m_strFile = null;

        //保存ini文件的arraylist集合
        ArrayList m_iniFile;

        /// <summary>
        /// 清空集合,主要是为了防止内存泄露
        /// </summary>
        ~IniConfig()
        {
            if (m_iniFile != null)
            {
                m_iniFile.Clear();
            }
        }

        /// <summary>
        /// 清空集合,主要是为了防止内存泄露
        /// </summary>
        public void Dispose()
        {
            // After this the list is empty but not null, so a later GetProfileString finds nothing
            // and, through WriteProfileString, rewrites the file with only the default it was
            // given.
            if (m_iniFile != null)
            {
                m_iniFile.Clear();
            }
            // Keeps the finalizer from clearing the list a second time.
            System.GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Asks the OS for the full path of the process's executable (a null module handle selects
        /// it), then cuts characters off the end until a '\' is last, giving the folder with its
        /// trailing separator; for example "\App\Main.exe" becomes "\App\". If the call returns
        /// zero the result is empty, which callers take as the cue to use \ResidentFlash\.
        /// </summary>
        public static string GetCurrentDir()
        {
            string result = "";
            StringBuilder currDir = new StringBuilder(256);
            if (GetModuleFileName(IntPtr.Zero, currDir, currDir.Capacity) > 0)
            {
                result = currDir.ToString();
            }
            else
            {
                return System.String.Empty;
            }

            int iEnd = 0;
            while (!result.EndsWith(@"\"))
            {
                iEnd = result.Length - 1;
                result = result.Remove(iEnd, 1);
            }

            return result;     
        }

        /// <summary>
        /// Takes the folder from the executing assembly's CodeBase; unlike GetCurrentDir the result
        /// has no trailing '\', so the caller adds one before the file name.
        /// </summary>
        public static string GetAppPath()
        {
            string strDLL = System.Reflection.Assembly.GetExecutingAssembly().GetName().CodeBase; 
            return System.IO.Path.GetDirectoryName(strDLL);
        }

        /// <summary>
        /// 构造函数,读取一个配置文件，文件名需要路径，如果路径以'\'开头则为全路径，否则为相对路径
        /// </summary>
        /// <param name="strFile">配置文件名称，包含路径</param>
        public IniConfig(string strFile)
        {
            string strDir = IniConfig.GetCurrentDir();

            // Only a leading '\' marks a full path; anything else is joined to the executable's
            // folder, so "cfg.ini" under "\App\" becomes "\App\cfg.ini". An empty strFile makes
            // Substring(0, 1) throw.
            if (strFile.Substring(0, 1) != @"\")
            {
                // With no folder from the OS, relative names go under \ResidentFlash\ instead.
                if (strDir == @"")
                {
                    m_strFile = @"\ResidentFlash\" + strFile;
                }
                else
                {
                    m_strFile = strDir + strFile;
                }
            }
            else
            {
                m_strFile = strFile;
            }
            
            FileInfo info = new FileInfo(m_strFile);
            if (!info.Exists)
            {
                m_bExist = false;
            }
            else
            {
                m_bExist = true;
            }
            try
            {
                // A missing file leaves m_iniFile null and m_bExist false, so the first
                // GetProfileString goes through CreateDefaultINI; a format error from Prase passes
                // out of the constructor.
                if (m_bExist)
                {              
                    Prase();
                }
            }
            catch (Exception e)
            {
                throw e;
            }
        }


        /// <summary>
        /// 构造函数,读取程序目录下的默认配置文件
        /// </summary>
        public IniConfig()
        {
            string strDir = IniConfig.GetAppPath();

            // An empty folder from GetAppPath puts the file at the root.
            if (strDir == @"")
            {
                m_strFile = @"\SeuicAPP.ini";
            }
            else
            {
                m_strFile = strDir + @"\SeuicAPP.ini";
            }
            FileInfo info = new FileInfo(m_strFile);
            if (!info.Exists)
            {
                m_bExist = false;
            }
            else
            {
                m_bExist = true;
            }
           
            try
            {
                if (m_bExist)
                {
                    Prase();
                }
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Repoints m_strFile at a fixed file name in the executable's folder, or under
        /// \ResidentFlash\ with a different fixed name when the folder is unknown, so every later
        /// write goes to that path rather than the one given to the constructor. If that file
        /// exists it is parsed, replacing m_iniFile, and m_bExist becomes true.
        /// </summary>
        private void CreateDefaultINI()
        {
            string strDir = IniConfig.GetCurrentDir();

            if (strDir == @"")
            {
                m_strFile = @"\ResidentFlash\DornerixAPP.ini";
            }
            else
            {
                m_strFile = strDir + @"\SeuicAPP.ini";
            }
            FileInfo info = new FileInfo(m_strFile);
            if (!info.Exists)
            {
                m_bExist = false;
            }
            else
            {
                m_bExist = true;
            }
            try
            {
                if (m_bExist)
                {
                    Prase();
                }
            }
            catch (Exception e)
            {
                throw e;
            }

        }

        /// <summary>
        /// 确认文件是否存在
        /// </summary>
        /// <returns></returns>
        public bool isExist()
        {
            // Reflects the last check made by a constructor or CreateDefaultINI; a file created
            // later by WriteFile does not change it.
            return m_bExist;
        }

        /// <summary>
        /// 解析一个ini配置文件
        /// </summary>
        private void Prase()
        {
            // Reads the file line by line into a list of sections in file order, each key line
            // joining the section opened most recently. The list is new on each call, so a second
            // parse replaces what was loaded. Blank lines are skipped and not counted, so the line
            // number in an error message counts only non-blank lines.
            m_iniFile = new ArrayList();

            FileInfo fileInfo = new FileInfo(m_strFile);

            TextReader tr = fileInfo.OpenText();

            string strLine;
            string strMemo = null;
            strLine = tr.ReadLine();

            //是否已经有组(组可以归纳一些键,组需要保存在数组集合中)
            bool bAddSection = false;
            int iLineNumber = 0;
            while (true)
            {
                if (strLine == null)
                {
                    break;
                }
                strLine = strLine.Trim();
                if (strLine != "")
                {
                    iLineNumber++;//ini行数加1 
                    strMemo = null;
                    //解析一行命令
                    // 组的开始符
                    if (strLine.Substring(0, 1) == "[")
                    {
                        // For "[Net] ; port" the memo is "port"; a ';' as the last character, as
                        // in the "[Net] ;" that WriteFile writes for a null memo, leaves the memo
                        // null.
                        int iMemoBegin = strLine.IndexOf(";");

                        //如果;在字符串的最后，则不取memo
                        // The memo is the text after the ';', which WriteFile puts back after "; ".
                        if ((iMemoBegin < strLine.Length - 1) && (iMemoBegin != -1))
                        {
                            strMemo = strLine.Substring(iMemoBegin + 1, strLine.Length - iMemoBegin - 1).Trim();
                        }

                        // []如果需要添加一个组，第一步添加一个组，归纳一下后续的键
                        int iColumn = strLine.IndexOf("]");
                        //如果] 从0开始的长度小于2，例如[]，配置文件格式异常
                        if (iColumn < 2)
                        {
                            // Also reached when the line has no ']', since IndexOf then gives -1.
                            string strError = string.Format("{0}! In {1} line, the ini content is:{2}", ERROR_FORMAT, iLineNumber, strLine);
                            Exception exp = new Exception(strError);
                            throw exp;
                        }

                        //设置这个组的名称
                        iniSectionInfo iniSection = new iniSectionInfo();
                        // The text between '[' and the first ']' is trimmed, so "[ Net ]" gives
                        // "Net".
                        iniSection.m_strSection = strLine.Substring(1, iColumn - 1).Trim();
                        // 如果在]号之前存在[的话，则本行不能作为组,这是一个有效的检查容错的机制
                        if (iniSection.m_strSection.IndexOf("[") != -1)
                        {
                            string strError = string.Format("{0}! In {1} line, the ini content is:{2}", ERROR_FORMAT, iLineNumber, strLine);
                            Exception exp = new Exception(strError);
                            throw exp;
                        }

                        // From here on, key lines are accepted and go to this section.
                        bAddSection = true;
                        iniSection.m_Keys = new ArrayList();
                        iniSection.m_strMemo = strMemo;
                        m_iniFile.Add(iniSection);
                    }
                    else
                    {
                        iniKeyInfo iniKey = new iniKeyInfo();
                        //取去除注释符后面的所有的数据
                        int iMemoBegin = strLine.IndexOf(";");

                        //如果;在字符串的最后，则不取memo
                        if ((iMemoBegin < strLine.Length - 1) && (iMemoBegin != -1))
                        {
                            strMemo = strLine.Substring(iMemoBegin + 1, strLine.Length - iMemoBegin - 1).Trim();
                        }

                        //将正常的ini记录数据存储起来：取line里面没有分号的数据
                        //如果有';'则substring(0,';')中的；对应的是iMemoBegin，为-1则是substring(0,-1)，此时取所有的
                        string strNormalLine;
                        if (iMemoBegin != -1)
                        {
                            strNormalLine = strLine.Substring(0, iMemoBegin).Trim();
                        }
                        else
                        {
                            strNormalLine = strLine;
                        }

                        // Key and value split at the first '=' before any ';', so "a = b = c"
                        // gives key "a" and value "b = c". A line with no '=' there keeps a null
                        // key and only its memo, as a comment-only line "; note" does.
                        int iEqual = strNormalLine.IndexOf("=");

                        // 获取文件中的数据:例如name=value;则name为strKey,value为strValue
                        if (iEqual >= 0 || ((iMemoBegin!=-1) && (iEqual>=iMemoBegin)))
                        {
                            iniKey.m_strKey = strNormalLine.Substring(0, iEqual).Trim();
                            iniKey.m_strValue = strNormalLine.Substring(iEqual + 1, strNormalLine.Length - iEqual - 1).Trim();
                        }
                        iniKey.m_strMemo = strMemo;

                        //是否有组(如果有组，才可以归纳键)
                        if (bAddSection == true || iniKey.m_strKey != null)
                        {
                            // Before the first section a line with a key throws, while a line with
                            // a null key is dropped; after a section both kinds are stored.
                            if (bAddSection == false)
                            {
                                string strError = string.Format("{0}! In {1} line, the ini content is:{2}", ERROR_FORMAT, iLineNumber, strLine);
                                Exception exp = new Exception(strError);
                                throw exp;
                            }
                            else
                            {
                                // 将最后一个section取出,原因是section['key'].add这个操作无法执行，应该Hashtable添加的时候，取不到对应的i的数据
                                iniSectionInfo iniSection = (iniSectionInfo)m_iniFile[m_iniFile.Count - 1];
                                m_iniFile.RemoveAt(m_iniFile.Count - 1);
                                iniSection.m_Keys.Add(iniKey);
                                m_iniFile.Add(iniSection);
                            }
                        }
                    }
                }
                string nextLine = tr.ReadLine();

                //修改成下述代码，避免因为EOF没有输出，而导致非法循环
                strLine = nextLine;
                if (nextLine == null)
                {
                    break;
                }
            }
            fileInfo = null;
            tr.Close();
        }



        /// <summary>
        /// 获得配置文件中，一个section中的一个key
        ///                找不到时向配置文件中写入默认值
        /// </summary>
        /// <param name="strSection">组(节)</param>
        /// <param name="strKey">组中的键</param>
        /// <param name="defaultStr">找不到时使用的默认值</param>
        public string GetProfileString(string strSection, string strKey, string defaultStr)
        {
            // Returns the value of the first key named strKey in the first section named
            // strSection that has it, comparing names exactly and case-sensitively. On a miss it
            // stores the default through WriteProfileString, which rewrites the whole file, and
            // returns it, so a read can change the file; a null default is first replaced by fixed
            // text.
            string strResult = null;

            //如果文件不存在，需要创建一个File文件 
            if (!m_bExist)
            {
                // If CreateDefaultINI finds its file, the call starts over and now takes the path
                // for an existing file with the list just parsed.
                CreateDefaultINI();
                // A default file that exists is read like the given one.
                if (m_bExist)
                {
                    return GetProfileString(strSection, strKey, defaultStr);
                }
                // Otherwise the default is written, so WriteFile creates the file at the
                // CreateDefaultINI path; m_bExist stays false, so the next call runs
                // CreateDefaultINI again, finds that file and reads it.
                if (defaultStr == null)
                {
                    defaultStr = "NoDefaultStrError:N";
                }
                WriteProfileString(strSection, strKey, defaultStr);
                return defaultStr;
            }

            // Here the file exists but no list was parsed; CreateDefaultINI parses its own file if
            // present, and the default is written and returned without a lookup.
            if (m_iniFile == null)
            {
                CreateDefaultINI();
                if (defaultStr == null)
                {
                    defaultStr = "DefaultStrEmptyError";
                }

                WriteProfileString(strSection, strKey, defaultStr);
                return defaultStr;
            }

            foreach (iniSectionInfo iniSe in m_iniFile)
            {
                // 查找属性:注意的时，我们是根据组来查找配置文件中的信息，所以要配置文件中的组名要与函数写的一样，例如[index-1]则应调用index-1这个组
                if (iniSe.m_strSection == strSection)
                {
                    // 在组中查找Key
                    foreach (iniKeyInfo iniKe in iniSe.m_Keys)
                    {
                        // The null check skips entries for comment-only lines, which Prase stores
                        // without a key.
                        if (iniKe.m_strKey != null && iniKe.m_strKey == strKey)
                        {
                            strResult = iniKe.m_strValue;
                            return strResult;
                        }
                    }
                }
            }          
            if (defaultStr == null)
            {
                defaultStr = "DefaultStrEmptyError";
            }
            WriteProfileString(strSection, strKey, defaultStr);
            return defaultStr;
        }

        /// <summary>
        /// 向一个组中添加一个键值对,如果键值对已经存在，则修改;
        /// 如果键值对不存在则新建;
        /// 如果组不存在则新建组
        /// </summary>
        /// <param name="strSection">组名字</param>
        /// <param name="strKey">键</param>
        /// <param name="strValue">值</param>
        public void WriteProfileString(string strSection, string strKey, string strValue)
        {
            // Updates the first section named strSection, or appends a new section at the end of
            // the list, then rewrites the whole file, so each call costs a full file write. An
            // existing key is removed and re-added, which moves it to the end of its section and
            // drops its memo, since the new entry has none.
            try
            {
                if (m_iniFile == null)
                {
                    m_iniFile = new ArrayList();
                }

                // 查找section节点是否存在，遍历==============1
                foreach (iniSectionInfo iniSe in m_iniFile)
                {
                    // 查找属性
                    if (iniSe.m_strSection == strSection)
                    {
                        // 如果存在相匹配section,则遍历所有的Key==============2
                        foreach (iniKeyInfo iniKe in iniSe.m_Keys)
                        {
                            if (iniKe.m_strKey == strKey)
                            {
                                //不能修改structure列表中的值，所有将原来的数据删除,然后重新创建一个写入ini文件
                                iniSe.m_Keys.Remove(iniKe);

                                iniKeyInfo newIniKe = new iniKeyInfo();
                                newIniKe.m_strKey = strKey;
                                newIniKe.m_strValue = strValue;

                                iniSe.m_Keys.Add(newIniKe);

                                WriteFile();                              
                                return;
                            }
                        }

                        //如果找不到结构，则在该section里添加一个新的结构
                        iniKeyInfo newIniKe2 = new iniKeyInfo();
                        newIniKe2.m_strKey = strKey;
                        newIniKe2.m_strValue = strValue;

                        iniSe.m_Keys.Add(newIniKe2);

                        WriteFile();

                        return;
                    }
                }

                //如果找不到对应的section,则新创建一个section和key
                iniSectionInfo newIniSe = new iniSectionInfo();
                // A new section gets no memo, so WriteFile writes its header as "[name] ;".
                newIniSe.m_strSection = strSection;
                newIniSe.m_Keys = new ArrayList();

                iniKeyInfo strNewIniKe = new iniKeyInfo();
                strNewIniKe.m_strKey = strKey;
                strNewIniKe.m_strValue = strValue;

                newIniSe.m_Keys.Add(strNewIniKe);
                m_iniFile.Add(newIniSe);
                WriteFile();

            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// 向一个组中添加一个键值对,如果键值对已经存在，则修改;
        /// 如果键值对不存在则新建;
        /// 如果组不存在则新建组;
        /// 写入备注信息
        /// </summary>
        /// <param name="strSection">组名字</param>
        /// <param name="strKey">键</param>
        /// <param name="strValue">值</param>
        /// <param name="strMemo">备注</param>
        public void WriteProfileString(string strSection, string strKey, string strValue,string strMemo)
        {
            // Works like the three-argument overload, except that every key it creates or replaces
            // carries strMemo, which WriteFile writes after the ';'; a new section still gets no
            // memo.
            try
            {
                if (m_iniFile == null)
                {
                    m_iniFile = new ArrayList();
                }

                // 查找section节点是否存在，遍历==============1
                foreach (iniSectionInfo iniSe in m_iniFile)
                {
                    // 查找属性
                    if (iniSe.m_strSection == strSection)
                    {
                        // 如果存在相匹配section,则遍历所有的Key==============2
                        foreach (iniKeyInfo iniKe in iniSe.m_Keys)
                        {
                            if (iniKe.m_strKey == strKey)
                            {
                                //不能修改structure列表中的值，所有将原来的数据删除,然后重新创建一个写入ini文件
                                iniSe.m_Keys.Remove(iniKe);

                                iniKeyInfo newIniKe = new iniKeyInfo();
                                newIniKe.m_strKey = strKey;
                                newIniKe.m_strValue = strValue;
                                newIniKe.m_strMemo = strMemo;

                                iniSe.m_Keys.Add(newIniKe);

                                WriteFile();
                                return;
                            }
                        }

                        //如果找不到结构，则在该section里添加一个新的结构

                        iniKeyInfo newIniKe2 = new iniKeyInfo();
                        newIniKe2.m_strKey = strKey;
                        newIniKe2.m_strValue = strValue;
                        newIniKe2.m_strMemo = strMemo;

                        iniSe.m_Keys.Add(newIniKe2);

                        WriteFile();
                        return;
                    }
                }

                //如果找不到对应的section,则新创建一个section和key
                iniSectionInfo newIniSe = new iniSectionInfo();
                newIniSe.m_strSection = strSection;
                newIniSe.m_Keys = new ArrayList();

                iniKeyInfo strNewIniKe = new iniKeyInfo();
                strNewIniKe.m_strKey = strKey;
                strNewIniKe.m_strValue = strValue;
                strNewIniKe.m_strMemo = strMemo;
                newIniSe.m_Keys.Add(strNewIniKe);

                m_iniFile.Add(newIniSe);

                WriteFile();

            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// 重新写文件
        /// </summary>
        private void WriteFile()
        {
            // Writes every section in list order as UTF-16 text: a "[name] ;memo" header, then its
            // entries. A null memo leaves a bare ';' at the end of the line, which Prase reads
            // back as no memo, so files written here parse again; entries without a key become ";
            // memo" comment lines.
            try
            {
                // Passing false for append truncates the file, so the list must hold the whole
                // content, not only the change.
                StreamWriter sw = new StreamWriter(m_strFile, false, System.Text.Encoding.Unicode);
                string strValue;
                // 先从文件里把所有的节点的信息搞出来==============1
                foreach (iniSectionInfo iniSe in this.m_iniFile)
                {
                    // 写入节点============2
                    string strS = string.Format("[{0}] ;{1}",
                                                  iniSe.m_strSection,
                                                  iniSe.m_strMemo);

                    sw.WriteLine(strS);

                    // 写入每一个节点中的数据============3         
                    foreach (iniKeyInfo iniKe in iniSe.m_Keys)
                    {
                        if (iniKe.m_strKey == null)
                        {
                            strValue = string.Format("; {0}",
                                                iniKe.m_strMemo);
                        }
                        else
                        {
                            // For example key A, value 1 and memo "x" give "A = 1  ; x".
                            strValue = string.Format("{0} = {1}  ; {2}",
                                                   iniKe.m_strKey,
                                                   iniKe.m_strValue,
                                                   iniKe.m_strMemo);
                        }
                        sw.WriteLine(strValue);
                    }
                }

                sw.Close();
            }
            catch (Exception e)
            {
                throw e;
            }
        }
    }
}
