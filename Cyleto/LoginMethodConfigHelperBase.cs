/*
 * Persists the login method text as loginmethod.config, with the same pattern as the user and
 * device helpers: local application data first, documents folder as the fallback for IOException
 * writes and for reads when the primary file is absent or older than that copy. Errors on save are logged, and errors on
 * load become null.
 */
using Cyleto.MvvM.Models;
using System;
using System.IO;

namespace Cyleto
{
    public static class LoginMethodConfigHelperBase
    {
        public const string UserFileName = "loginmethod.config";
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

                // Writes the complete text each time, replacing the previous login method.
                File.WriteAllText(app_SettingFile, plainText, System.Text.Encoding.UTF8);
            }
            catch (IOException ex)
            {
                // 磁盘错误 → 改写到文档目录
                if (!Directory.Exists(AssemblyInfoHelpBase.MyDocuments))
                {
                    Directory.CreateDirectory(AssemblyInfoHelpBase.MyDocuments);
                }

                // If the documents folder cannot be written either, this exception is not caught
                // and propagates to the caller.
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
                if (!File.Exists(filePath) || (File.Exists(docPath) && File.GetLastWriteTimeUtc(docPath) > File.GetLastWriteTimeUtc(filePath)))
                {
                    // The fallback path is used when the primary file is missing or older. If
                    // neither file exists, the read that follows decides the result.
                    filePath = docPath;
                }

                var readAllText = FileHelpBase.ReadFile(filePath);
                // Blank text means no login method is stored, so callers receive null rather than
                // an empty string.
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
