/*
 * Stores the settings text as Setting.config in the same local data folder as the other config
 * helpers. An IOException on write sends it to the documents folder, and reads fall back there
 * when the primary file is absent or older than that copy.
 */
using Cyleto.MvvM.Models;
using System;
using System.IO;

namespace Cyleto
{
    public static class SettingHelperBase
    {
        public const string UserFileName = "Setting.config";
        public static string LocalApplicationData = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
        public static string temps = Path.Combine(LocalApplicationData, AssemblyInfoHelpBase.LocalData);
        // 保存数据
        public static void SetUserData(string plainText)
        {
            try
            {
                if (!Directory.Exists(temps))
                {
                    Directory.CreateDirectory(temps);
                }
                // Written directly, without the file attribute calls that the user, device and
                // login helpers make before writing.
                File.WriteAllText(Path.Combine(temps, UserFileName), plainText, System.Text.Encoding.UTF8);
            }
            catch (IOException ex)
            {
                // 磁盘错误 → 改写到文档目录
                if (!Directory.Exists(AssemblyInfoHelpBase.MyDocuments))
                {
                    Directory.CreateDirectory(AssemblyInfoHelpBase.MyDocuments);
                }

                // A failure of this fallback write is not caught, so it reaches the caller.
                File.WriteAllText(Path.Combine(AssemblyInfoHelpBase.MyDocuments, UserFileName), plainText, System.Text.Encoding.UTF8);
                LogHelpBase.LogException(ex);
            }
            catch (Exception ex)
            {
                LogHelpBase.LogException(ex);
                // 其他未知异常 
            }
        }

        public static object GetUserData()
        {
            // There is no try block here, so an exception while building the path or reading the
            // file reaches the caller instead of becoming null.
            var filePath = Path.Combine(temps, UserFileName);
            var docPath = Path.Combine(AssemblyInfoHelpBase.MyDocuments, UserFileName);
            if (!File.Exists(filePath) || (File.Exists(docPath) && File.GetLastWriteTimeUtc(docPath) > File.GetLastWriteTimeUtc(filePath)))
            {
                filePath = docPath;
            }

            var readAllText = FileHelpBase.ReadFile(filePath);
            // Blank content is reported as null, so callers can test for null alone.
            if (string.IsNullOrWhiteSpace(readAllText))
            {
                return null;
            }
            return readAllText;
        }

    }
}
