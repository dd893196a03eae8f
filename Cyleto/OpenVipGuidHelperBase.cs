/*
 * Persists one GUID string as OpenVipGuid.config, reads it back and can delete the primary copy.
 * It uses the same documents-folder fallback as the config helpers. SettingsDefaultHelpBase reads
 * it once when that type initializes. Its base folder comes from
 * AssemblyInfoHelpBase.LocalApplicationData, not from Environment directly.
 */
using System;
using System.IO;

namespace Cyleto
{
    public class OpenVipGuidHelperBase
    {
        public const string OpenVipGuidFileName = "OpenVipGuid.config";
        public static string LocalApplicationData = AssemblyInfoHelpBase.LocalApplicationData;
        public static string temps = Path.Combine(LocalApplicationData, AssemblyInfoHelpBase.LocalData);
        // 保存数据
        public static void SetOpenVipGuidData(string plainText)
        {
            try
            {
                if (!Directory.Exists(temps))
                {
                    Directory.CreateDirectory(temps);
                }
                // Replaces any earlier GUID with the given text.
                File.WriteAllText(Path.Combine(temps, OpenVipGuidFileName), plainText, System.Text.Encoding.UTF8);
            }
            catch(IOException ex)
            {
                // 磁盘错误 → 改写到文档目录
                if (!Directory.Exists(AssemblyInfoHelpBase.MyDocuments))
                {
                    Directory.CreateDirectory(AssemblyInfoHelpBase.MyDocuments);
                }

                // If this fallback write fails too, the exception is not caught here and reaches
                // the caller.
                File.WriteAllText(Path.Combine(AssemblyInfoHelpBase.MyDocuments, OpenVipGuidFileName), plainText, System.Text.Encoding.UTF8);
                LogHelpBase.LogException(ex);
            }
            catch (Exception ex)
            {
                LogHelpBase.LogException(ex);
                // 其他未知异常 
            }
        }

        public static object GetOpenVipGuidData()
        {
            // No try block, so read errors propagate. SettingsDefaultHelpBase catches them and
            // uses an empty string.
            var filePath = Path.Combine(temps, OpenVipGuidFileName);
            if (!File.Exists(filePath))
            {
                filePath = Path.Combine(AssemblyInfoHelpBase.MyDocuments, OpenVipGuidFileName);
            }

            var readAllText = FileHelpBase.ReadFile(filePath);
            if (string.IsNullOrWhiteSpace(readAllText))
            {
                return null;
            }
            return readAllText;
        }

        /// <summary>
        /// 删除固定appguid文件
        /// </summary>
        public static void DELETEOpenVipGuid()
        {
            try
            {
                // Deletes only the local application data copy. A copy that the IOException
                // fallback wrote to the documents folder remains, and GetOpenVipGuidData then
                // returns that copy.
                var filePath = Path.Combine(temps, OpenVipGuidFileName);
                if (File.Exists(filePath))
                {
                    FileHelpBase.ClearReadOnlyFile(filePath);
                    File.Delete(filePath);
                }
            }
            catch
            {
                // ignored
            }

        }
    }
}
