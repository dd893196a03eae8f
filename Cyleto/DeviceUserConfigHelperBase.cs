/*
 * Keeps the device user text in deviceuser.config in the shared local data folder and reads it
 * back. An IOException during a save redirects the write to the documents folder, and reads look
 * there whenever the primary file is missing or older than that copy. Reading never throws: errors and blank content both
 * give null.
 */
using Cyleto.MvvM.Models;
using System;
using System.IO;

namespace Cyleto
{
    public static class DeviceUserConfigHelperBase
    {
        public const string UserFileName = "deviceuser.config";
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

                // Overwrites any previous content completely. Nothing is merged with what was
                // stored before.
                File.WriteAllText(app_SettingFile, plainText, System.Text.Encoding.UTF8);
            }
            catch (IOException ex)
            {
                // 磁盘错误 → 改写到文档目录
                if (!Directory.Exists(AssemblyInfoHelpBase.MyDocuments))
                {
                    Directory.CreateDirectory(AssemblyInfoHelpBase.MyDocuments);
                }

                // An exception thrown by this fallback write escapes the catch and reaches the
                // caller, while any other failure in the save is only logged.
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
                // A missing primary file, or one written before the documents copy, triggers the
                // documents-folder lookup. An empty newer primary file still wins and yields null.
                if (!File.Exists(filePath) || (File.Exists(docPath) && File.GetLastWriteTimeUtc(docPath) > File.GetLastWriteTimeUtc(filePath)))
                {
                    filePath = docPath;
                }

                var readAllText = FileHelpBase.ReadFile(filePath);
                // Example: a file holding just a newline returns null, the same result as an
                // exception.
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
