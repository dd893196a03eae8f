/*
 * Returns identifier strings. The public method gives a fresh GUID as hex digits, and a private
 * helper makes a 16-bit value from the first IPv4 address of the host or, failing that, from a
 * random number.
 */
using System;
using System.Net;
using System.Net.Sockets;

namespace Cyleto
{
    public class UniqueIdGenerator
    {
        private static int _counter;

        private static ushort GetMachineIdentifier()
        {
            try
            {
                var host = Dns.GetHostEntry(Dns.GetHostName());
                foreach (var ip in host.AddressList)
                {
                    if (ip.AddressFamily == AddressFamily.InterNetwork)
                    {
                        // Masking keeps the low 16 bits so the hash fits a ushort, e.g. a hash of
                        // 0x12345678 gives 0x5678.
                        return (ushort)(ip.GetAddressBytes().GetHashCode() & 0xFFFF);
                    }
                }
            }
            catch
            {
                // A DNS failure returns a random value from 0 to 65534, since the upper bound of
                // Next is exclusive.
                return (ushort)new Random().Next(0, 65535);
            }

            return (ushort)new Random().Next(0, 65535);
        }

        /// <summary>
        /// 使用 GUID 的 N 格式生成唯一 ID
        /// </summary>
        public static string GenerateUniqueId()
        {
            try
            {
                var guid = Guid.NewGuid();
                // The N format writes 32 hex digits with no hyphens or braces, so the string is
                // always 32 characters long.
                return guid.ToString("N");
            }
            catch (Exception)
            {
                var guid = Guid.NewGuid();
                return guid.ToString("N");
            }
        }
    }
}
