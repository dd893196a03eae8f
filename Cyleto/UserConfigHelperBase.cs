/*
 * Saves the user config text as user.config in the local application data folder and loads it
 * back. When a save fails with an IOException, the text goes to the documents folder instead.
 * GetUserData reads that fallback copy when the primary file is absent or older than it, so the
 * text saved last is found again. Loads return null instead of throwing.
 */
using Cyleto.MvvM.Models;
using System;
using System.IO;

namespace Cyleto
{
    public static class UserConfigHelperBase
    {
        public const string UserFileName = "user.config";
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
                FileHelpBase.ClearReadOnly(temps);

                var app_SettingFile = Path.Combine(temps, UserFileName);
                FileHelpBase.ClearReadOnlyFile(app_SettingFile);

                // Replaces the whole file with the given text, stored unchanged as UTF-8.
                File.WriteAllText(app_SettingFile, plainText, System.Text.Encoding.UTF8);
            }
            catch (IOException ex)
            {
                // 磁盘错误 → 改写到文档目录
                if (!Directory.Exists(AssemblyInfoHelpBase.MyDocuments))
                {
                    Directory.CreateDirectory(AssemblyInfoHelpBase.MyDocuments);
                }

                // If this fallback write also fails, the exception leaves the catch block and
                // reaches the caller. This is the only failure here that is not absorbed.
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
            try
            {
                var filePath = Path.Combine(temps, UserFileName);
                var docPath = Path.Combine(AssemblyInfoHelpBase.MyDocuments, UserFileName);
                // Switches to the documents copy when the primary file does not exist or was written
                // before it, not when the primary exists but is empty.
                if (!File.Exists(filePath) || (File.Exists(docPath) && File.GetLastWriteTimeUtc(docPath) > File.GetLastWriteTimeUtc(filePath)))
                {
                    filePath = docPath;
                }

                var readAllText = FileHelpBase.ReadFile(filePath);
                // Empty or whitespace-only content counts as no data, just like a read error.
                if (string.IsNullOrWhiteSpace(readAllText))
                {
                    return null;
                }

                return readAllText;
            }
            catch
            {
                return null;
            }
        }

    }
}
