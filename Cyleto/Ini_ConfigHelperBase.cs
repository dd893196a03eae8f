/*
 * Reads and writes string keys in an INI file under AssemblyInfoHelpBase.MyDocuments through the
 * Win32 profile functions. Both public calls resolve the full path and then make sure the section
 * exists before touching the key, so a section created by this class always starts with the key
 * by=5. The existence check first re-encodes the whole file to Encoding.Default when the detected
 * encoding differs, so a read can rewrite the file on disk just as a write can.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

namespace Cyleto
{
    /// <summary>
    /// 提供对INI配置文件进行读写操作的功能
    /// </summary>
    public class Ini_ConfigHelperBase
    {
        /// <summary>
        /// 定义写串缓冲区大小
        /// </summary>
        private const int BufferSize = 32767;

        /// <summary>
        /// INI文件的文件名
        /// </summary>
        private readonly string iniFileName;

        /// <summary>
        /// 导入Win32 API函数，用于写INI文件
        /// </summary>
        /// <param name="section">INI文件中的段落名称</param>
        /// <param name="key">要写入的键</param>
        /// <param name="value">要写入的值</param>
        /// <param name="filePath">INI文件的完整路径</param>
        /// <returns>成功写入返回true，否则返回false</returns>
        [DllImport("kernel32", CharSet = CharSet.Auto)]
        private static extern bool WritePrivateProfileString(string section, string key, string value, string filePath);

        /// <summary>
        /// 导入Win32 API函数，用于读取INI文件
        /// </summary>
        /// <param name="section">INI文件中的段落名称</param>
        /// <param name="key">要读取的键</param>
        /// <param name="defaultValue">如果键不存在时的默认值</param>
        /// <param name="returnValue">返回的值，使用StringBuilder包装</param>
        /// <param name="size">返回值的大小</param>
        /// <param name="filePath">INI文件的完整路径</param>
        /// <returns>成功读取的字符数</returns>
        [DllImport("kernel32", CharSet = CharSet.Auto)]
        private static extern int GetPrivateProfileString(string section, string key, string defaultValue, StringBuilder returnValue, int size, string filePath);

        /// <summary>
        /// 导入Win32 API函数，用于读取INI文件中的整个段落
        /// </summary>
        /// <param name="section">INI文件中的段落名称</param>
        /// <param name="returnedString">返回的字符串指针</param>
        /// <param name="size">返回字符串的大小</param>
        /// <param name="filePath">INI文件的完整路径</param>
        /// <returns>成功读取的字符数</returns>
        [DllImport("kernel32", CharSet = CharSet.Auto)]
        private static extern int GetPrivateProfileSection(string section, IntPtr returnedString, int size, string filePath);

        /// <summary>
        /// 构造函数，初始化操作INI文件的实例
        /// </summary>
        /// <param name="fileName">INI文件的文件名</param>
        public Ini_ConfigHelperBase(string fileName)
        {
            // Only the name is kept; it is joined to the documents folder on every call, and by
            // Path.Combine's rules a rooted name replaces that folder entirely.
            this.iniFileName = fileName ?? throw new ArgumentNullException("fileName");
        }

        /// <summary>
        /// 写入INI文件中的指定键值对
        /// </summary>
        /// <param name="key">要写入的键</param>
        /// <param name="value">要写入的值</param>
        /// <param name="section">段落名称，默认为"Node"</param>
        /// <returns>成功写入返回true，否则返回false</returns>
        public bool Write_ini(string key, string value, string section = "Node")
        {
            string fullIniPath = GetFullIniPath();
            // Ensuring the section first means a write of key "a" to a new section "S" leaves two
            // keys there: by=5 and a.
            EnsureSectionExists(section, fullIniPath);
            // The Win32 result is returned as is; false means the key write failed, even if the
            // section was already created by the step above.
            return WritePrivateProfileString(section, key, value, fullIniPath);
        }

        /// <summary>
        /// 读取INI文件中指定键的值
        /// </summary>
        /// <param name="key">要读取的键</param>
        /// <param name="section">段落名称，默认为"Node"</param>
        /// <returns>读取到的值，如果键不存在则返回空字符串</returns>
        public string Read_ini(string key, string section = "Node")
        {
            string fullIniPath = GetFullIniPath();
            // Reading also ensures the section, so reading any key from a missing section creates
            // that section with by=5; reading "by" from it then returns "5".
            EnsureSectionExists(section, fullIniPath);
            StringBuilder value = new StringBuilder(BufferSize);
            // A missing key yields the empty default; the API fills at most BufferSize characters
            // including the terminator, so longer values come back shortened.
            GetPrivateProfileString(section, key, string.Empty, value, BufferSize, fullIniPath);
            return value.ToString();
        }

        /// <summary>
        /// 获取INI文件的完整路径
        /// </summary>
        /// <returns>INI文件的完整路径</returns>
        private string GetFullIniPath()
        {
            return Path.Combine(GetApplicationDirectory(), this.iniFileName);
        }

        /// <summary>
        /// 获取INI文件所在目录
        /// </summary>
        /// <returns>INI文件所在目录的路径</returns>
        private string GetApplicationDirectory()
        {
            // The property is read on every call, so the folder used follows whatever MyDocuments
            // returns at that moment.
            return AssemblyInfoHelpBase.MyDocuments;
        }

        /// <summary>
        /// 确保指定的段落存在，不存在则创建
        /// </summary>
        /// <param name="section">段落名称</param>
        /// <param name="filePath">INI文件的完整路径</param>
        private void EnsureSectionExists(string section, string filePath)
        {
            if (!DoesSectionExist(section, filePath))
            {
                // 只有在段落不存在时才创建新的段落和默认值
                WritePrivateProfileString(section, "by", "5", filePath);
            }
        }

        /// <summary>
        /// 检查INI文件中是否存在指定的段落
        /// </summary>
        /// <param name="section">段落名称</param>
        /// <param name="filePath">INI文件的完整路径</param>
        /// <returns>如果段落存在则返回true，否则返回false</returns>
        private bool DoesSectionExist(string section, string filePath)
        {
            // The encoding is checked only for an existing file; for a missing file the section
            // lookup below simply finds nothing.
            if (File.Exists(filePath))
            {
                Encoding fileEncoding = DetectEncoding(filePath);
                Encoding ansiEncoding = Encoding.Default;

                // Detection looks only for a byte-order mark, so a UTF-8 file with a BOM is
                // rewritten as Encoding.Default here, while a file without a BOM is reported as
                // Encoding.Default and left alone.
                if (!fileEncoding.Equals(ansiEncoding))
                {
                    ConvertToAnsi(filePath, fileEncoding, ansiEncoding);
                }
            }
            // The size is BufferSize characters times the platform character width, matching the
            // character count passed to GetPrivateProfileSection.
            IntPtr buffer = Marshal.AllocCoTaskMem(BufferSize * Marshal.SystemDefaultCharSize);
            try
            {
                // Only the returned count matters: a section holding at least one key gives a
                // positive count, while a missing or empty section gives 0, so an existing but
                // empty section is treated as absent and gets by=5.
                return GetPrivateProfileSection(section, buffer, BufferSize, filePath) > 0;
            }
            finally
            {
                // Freed in finally so the unmanaged buffer is released even if the call throws.
                Marshal.FreeCoTaskMem(buffer);
            }
        }
        private static Encoding DetectEncoding(string filePath)
        {
            using (StreamReader reader = new StreamReader(filePath, Encoding.Default, true))
            {
                char[] buffer = new char[1024];
                // The StreamReader settles on its encoding only after a first read; before one,
                // CurrentEncoding would still report the default passed in.
                reader.Read(buffer, 0, buffer.Length);
                return reader.CurrentEncoding;
            }
        }
        private static void ConvertToAnsi(string filePath, Encoding sourceEncoding, Encoding targetEncoding)
        {
            string content = File.ReadAllText(filePath, sourceEncoding);
            // The file is replaced in a single write; an I/O exception here propagates out of
            // Read_ini or Write_ini.
            File.WriteAllText(filePath, content, targetEncoding);
        }
    }
}
