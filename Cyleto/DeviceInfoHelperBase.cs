/*
 * 机器码：由本机固定的信息（机器名、系统盘卷序列号、处理器数、系统版本）算出的32位十六进制字符串，同一台机器不变。
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;

namespace Cyleto
{
    /// <summary>
    /// Joins the machine name, the system drive's volume serial as eight hex digits, the processor
    /// count and the OS version into one line, then returns the MD5 of its UTF-8 bytes as 32
    /// uppercase hex characters.
    /// </summary>
    public static class DeviceInfoHelperBase
    {
        [DllImport("kernel32.dll", CharSet = CharSet.Unicode)]
        private static extern bool GetVolumeInformation(string rootPathName, StringBuilder volumeNameBuffer, int volumeNameSize, out uint volumeSerialNumber, out uint maximumComponentLength, out uint fileSystemFlags, StringBuilder fileSystemNameBuffer, int nFileSystemNameSize);

        /// <summary>
        /// 获取机器码
        /// </summary>
        public static string GetMNum()
        {
            uint serial = 0;
            try
            {
                // If this call throws, serial stays 0 and a hash is still produced, but it differs
                // from the one the machine normally gives.
                GetVolumeInformation(Path.GetPathRoot(Environment.SystemDirectory), null, 0, out serial, out _, out _, null, 0);
            }
            catch
            {
            }
            // A change to any part, such as a renamed machine or an OS version update, gives a
            // different code.
            string info = $"{Environment.MachineName}|{serial:X8}|{Environment.ProcessorCount}|{Environment.OSVersion.Version}";
            byte[] hash = MD5.HashData(Encoding.UTF8.GetBytes(info));
            return Convert.ToHexString(hash);
        }
    }
}
