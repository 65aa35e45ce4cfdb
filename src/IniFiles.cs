using System.Runtime.InteropServices;
using System.Text;

namespace AppCenter
{
    /// <summary>
    /// INI 文件读取。
    /// </summary>
    public class IniFiles
    {
        [DllImport("kernel32", CharSet = CharSet.Unicode)]
        private static extern int GetPrivateProfileString(string section, string key, string def, StringBuilder retVal, int size, string filePath);

        /// <summary>
        /// 读取 path 指向的 INI 文件中 section 节的 key；文件或键不存在时返回 def。
        /// </summary>
        public string Read(string section, string key, string def, string path)
        {
            StringBuilder temp = new StringBuilder(1024);
            GetPrivateProfileString(section, key, def, temp, temp.Capacity, path);
            return temp.ToString();
        }
    }
}
