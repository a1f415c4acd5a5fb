/*
 * Reads and writes string values in one INI file through the Win32 private profile functions. The
 * file path is fixed at construction.
 */
using System.Text;
using System.Runtime.InteropServices;

namespace MelleVio.Classes
{
    /// <summary>
    /// Iniファイルの読み書きを行うクラス
    /// </summary>
    public class IniFile
    {
        private string filePath;

        public IniFile(string filePath)
        {
            this.filePath = filePath;
        }

        /// <summary>
        /// KeyをiniFileから読み書きし取得/設定する
        /// </summary>
        public string this[string section, string key]
        {
            set
            {
                // Each assignment goes straight to the file, and nothing is cached in this object.
                WritePrivateProfileString(section, key, value, filePath);
            }
            get
            {
                StringBuilder s = new StringBuilder(256);
                // The buffer holds 256 characters, so longer values come back cut short. A missing
                // key yields an empty string.
                GetPrivateProfileString(section, key, string.Empty, s, s.Capacity, filePath);
                return s.ToString();
            }
        }

        public string GetValue(string section, string key, string defaultvalue)
        {
            StringBuilder s = new StringBuilder(256);
            // Same as the indexer's read, except that a missing key yields the caller's
            // defaultvalue.
            GetPrivateProfileString(section, key, defaultvalue, s, s.Capacity, filePath);
            return s.ToString();
        }

        [DllImport("kernel32.dll")]
        private static extern int GetPrivateProfileString(string lpApplicationName, string lpKeyName, string lpDefault, StringBuilder lpReturnedstring, int nSize, string lpFileName);

        [DllImport("kernel32.dll")]
        private static extern int WritePrivateProfileString(string lpApplicationName, string lpKeyName, string lpstring, string lpFileName);

    }

}
