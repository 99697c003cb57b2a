/*
 * Appends lines of text to a file in the executable's folder, or under \ResidentFlash\ when that
 * folder is unknown. Writing is gated: Open(true) turns it on and Close turns it off, and while it
 * is off WriteLine, and so Head and Tail, return false and write nothing. Each written line opens
 * the file for appending, creating it if missing, and closes it again.
 */
using System;
using System.Text;
using System.IO;
using System.Runtime.InteropServices;//DLL call

namespace ScanEngine
{
    /// <summary>
    /// Summary description for TXT.
	/// 文本文件写入类
	/// 按行追加写入文本
    /// </summary>
    class TXT
    {
        private const string ERROR_FILE_EXIST = "文件不存在";
        private const string ERROR_FILE_NULL = "文件为空";

        [DllImport("coredll.dll")]
        private static extern uint GetModuleFileName(IntPtr hModule, StringBuilder lpFileName, int nSize);

        /// <summary>
        /// Same as IniConfig.GetCurrentDir: the executable's folder with a trailing '\', or empty
        /// if the OS call fails.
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

        public static string GetAppPath()
        {
            string strDLL = System.Reflection.Assembly.GetExecutingAssembly().GetName().CodeBase; 
            return System.IO.Path.GetDirectoryName(strDLL);
        }

        bool m_bExist = false;
        string m_strFile = null;
        StreamWriter sw;
        /// <summary>
        /// Always joins txtName to the folder; unlike in IniConfig, a leading '\' does not mark a
        /// full path. The existence check happens only here, so later writes or DeleteFile do not
        /// update m_bExist.
        /// </summary>
        public TXT(string txtName)
        {
            string strDir = TXT.GetCurrentDir();

            if (strDir == @"")
            {
                m_strFile = @"\ResidentFlash\" + txtName;
            }
            else
            {
                m_strFile = strDir + txtName;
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
			m_open = false;
        }

        public void DeleteFile()
        {
            File.Delete(m_strFile);
        }

		private bool m_open;
		private bool needWrite;

		/// <summary>
		/// With needAddressMap false nothing is written even while open.
		/// </summary>
		public void Open(bool needAddressMap)
		{
			needWrite = needAddressMap;
			m_open = true;
		}

		public void Close()
		{
			m_open = false;
		}

        public bool isExist()
        {
            return m_bExist;
        }

        /// <summary>
        /// 返回n个空格
        /// </summary>
        /// <returns></returns>
        public string space(int n)
        {
            // Zero or a negative n gives an empty string; space(3) gives three spaces.
            string spaceString = string.Empty;
            for (int i = 0; i < n; i++)
            {
                spaceString += " ";
            }
            return spaceString;
        }


        public void Head()
        {
            WriteLine("***********");
            // The column titles go through WriteLine, so like the banner lines they are written
            // only when writing is on.
            WriteLine(space(1) + "Name" + space(10) + "Value"+space(15)+"Memo");
            WriteLine("***********");
        }
        public void Tail()
        {
          
            WriteLine("***********");
        }

        /// <summary>
        /// Returns true only when the line was written. The using block releases the file after
        /// each line.
        /// </summary>
        public bool WriteLine(string newline)
        {
            try
            {                
                // Check for the file
                if (needWrite)
                {
                    if (m_open)
                    {
                        using (StreamWriter strWrite = File.AppendText(m_strFile))
                        {
                            // Add some information to the file.
                            strWrite.WriteLine(newline);
                        }
                        return true;
                    }
                }
            }
            catch (Exception e)
            {
                throw e;
            }
            return false;
        }
    }
}
