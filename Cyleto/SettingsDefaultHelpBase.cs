/*
 * Holds a process-wide login flag and reads the stored open-VIP GUID once, at type initialization,
 * using an empty string when it is missing or cannot be read.
 */
using Cyleto.MvvM.Models;
using System;

namespace Cyleto
{
    public class SettingsDefaultHelpBase
    {
        public static bool IsLogin { get; set; }
        public static string OpenVipGuid = GetOpenVipGuid();
        private static string GetOpenVipGuid()
        {
            try
            {
                return (string) (OpenVipGuidHelperBase.GetOpenVipGuidData() ?? string.Empty);
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }
    }
}
