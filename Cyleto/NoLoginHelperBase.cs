/*
 * Keeps an anonymous 32-character device identifier in GlobaOpenVipGuid.config. It creates the
 * identifier on first use and replaces it whenever the stored text is empty or shorter than 32
 * characters. Both methods hold AssemblyInfoHelpBase.ObjFilelock, so one check-then-write sequence
 * cannot interleave with another. The lock is re-entrant for the same thread, which lets
 * GetGlobaOpenVipGuidData call SetGlobaOpenVipGuidData while holding it.
 */
using System;
using System.IO;

namespace Cyleto
{
    public class NoLoginHelperBase
    {
        public static string LocalApplicationData = AssemblyInfoHelpBase.LocalApplicationData;
        public static string temps = Path.Combine(LocalApplicationData, AssemblyInfoHelpBase.LocalData);
        public const string FreeTimesFileName = "GlobaOpenVipGuid.config";

        public static string GlobaOpenVipGuidFilePath = Path.Combine(temps, FreeTimesFileName);

        public static void SetGlobaOpenVipGuidData()
        {
            try
            {
                lock (AssemblyInfoHelpBase.ObjFilelock)
                {
                    if (File.Exists(GlobaOpenVipGuidFilePath))
                    {
                        FileHelpBase.ClearReadOnlyFile(GlobaOpenVipGuidFilePath);
                        var readAllText = File.ReadAllText(GlobaOpenVipGuidFilePath);
                        // Text of 32 or more characters is kept unchanged, so a valid identifier
                        // survives every call.
                        if (string.IsNullOrWhiteSpace(readAllText) || readAllText.Length < 32)
                        {
                            // The "N" format gives 32 hex digits without hyphens, so PadRight adds
                            // nothing here.
                            File.WriteAllText(GlobaOpenVipGuidFilePath, Guid.NewGuid().ToString("N").PadRight(32, '0'));
                        }
                    }
                    else
                    {
                        if (!Directory.Exists(temps))
                        {
                            Directory.CreateDirectory(temps);
                        }
                        File.WriteAllText(GlobaOpenVipGuidFilePath, Guid.NewGuid().ToString("N").PadRight(32, '0'));
                    }
                }

            }
            catch
            {
                //ignored
            }

        }

        public static string GetGlobaOpenVipGuidData()
        {
            string readAllText = null;
            try
            {
                lock (AssemblyInfoHelpBase.ObjFilelock)
                {
                    if (File.Exists(GlobaOpenVipGuidFilePath))
                    {
                       // An existing, long-enough identifier is returned as read, so the device
                       // keeps the same ID across runs.
                       readAllText = File.ReadAllText(GlobaOpenVipGuidFilePath);
                        if (string.IsNullOrWhiteSpace(readAllText) || readAllText.Length < 32)
                        {
                            readAllText = Guid.NewGuid().ToString("N").PadRight(32, '0');
                            File.WriteAllText(GlobaOpenVipGuidFilePath, readAllText);
                        }
                        return readAllText;
                    }

                    // Reached only when the file is missing. The same thread re-enters ObjFilelock
                    // inside this call.
                    SetGlobaOpenVipGuidData();
                    readAllText = File.ReadAllText(GlobaOpenVipGuidFilePath);
                    return readAllText;
                }

            }
            catch (Exception)
            {
                // Any failure, including a file that could not be created, gives null, so callers
                // must handle a missing identifier.
                return null;
            }
        }
    }
}
