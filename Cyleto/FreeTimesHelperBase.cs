/*
 * Counts the free conversions an unregistered user has used, as decimal text in FreeTimes.config.
 * Registered users (isreg == 1) bypass the counter entirely: writes are skipped and reads return
 * "-1". SetFreeTimesData either increments the stored count or overwrites it with a given number,
 * under a lock. GetFreeTimesData rewrites a missing, empty or non-numeric file as "0" before
 * answering.
 */
using System;
using System.IO;

namespace Cyleto
{
    public class FreeTimesHelperBase
    {
        public const string FreeTimesFileName = "FreeTimes.config";
        public static string LocalApplicationData = AssemblyInfoHelpBase.LocalApplicationData;
        public static string temps = Path.Combine(LocalApplicationData, AssemblyInfoHelpBase.LocalData);

        /// <summary>
        /// Serialises the read-increment-write sequence, so two concurrent increments cannot both
        /// read the same value. GetFreeTimesData does not take this lock.
        /// </summary>
        private static readonly object _lock = new object();
        // 保存数据
        public static void SetFreeTimesData(int? number = null)
        {
            if (AssemblyInfoHelpBase.UserConfig != null && AssemblyInfoHelpBase.UserConfig.isreg == 1)
            {
                return;
            }

            lock (_lock)
            {
                var readAllText = File.ReadAllText(Path.Combine(temps, FreeTimesFileName), System.Text.Encoding.UTF8);
                // Example: with number null, a file holding "3" becomes "4". With number 10, "10"
                // is written whatever the file held.
                if (number == null)
                {
                    if (string.IsNullOrWhiteSpace(readAllText))
                    {
                        readAllText = "0";
                    }
                    else
                    {
                        if (int.TryParse(readAllText, out int result))
                        {
                            result++;
                            readAllText = $"{result}";
                        }
                        else
                        {
                            // Text that is not an integer resets the count to "0" instead of being
                            // incremented.
                            readAllText = "0";
                        }
                    }
                }
                else
                {
                    readAllText = number.ToString();
                }

                SaveFreeTimes(readAllText);
            }
        }

        public static string GetFreeTimesData()
        {
            if (AssemblyInfoHelpBase.UserConfig != null && AssemblyInfoHelpBase.UserConfig.isreg == 1)
            {
                return "-1";
            }
            var filePath = Path.Combine(temps, FreeTimesFileName);
            if (!File.Exists(filePath))
            {
                SaveFreeTimes("0");
                return "0";
            }

            var readAllText = FileHelpBase.ReadFile(filePath);
            if (string.IsNullOrWhiteSpace(readAllText))
            {
                SaveFreeTimes("0");
                return "0";
            }
            // int.TryParse allows surrounding whitespace, so a file holding " 5\r\n" is returned
            // as "5".
            if (int.TryParse(readAllText, out var outv))
            {
                return outv.ToString();
            }
            SaveFreeTimes("0");
            return "0";
        }

        /// <summary>
        /// Write failures are only logged, so a repair that cannot be saved still lets the caller
        /// see "0".
        /// </summary>
        private static void SaveFreeTimes(string model)
        {
            try
            {
                var filePath = Path.Combine(temps, FreeTimesFileName);
                if (!Directory.Exists(temps))
                {
                    Directory.CreateDirectory(temps);
                }
                File.WriteAllText(filePath, model, System.Text.Encoding.UTF8);
            }
            catch (IOException ex)
            {
                LogHelpBase.LogException(ex);
            }
            catch (Exception ex)
            {
                LogHelpBase.LogException(ex);
                // 其他未知异常 
            }
        }

    }
}
