/*
 * Declares three structures laid out for exchange with native code: an order request, its
 * response, and environment details. Sequential layout with Pack = 1 keeps fields in declaration
 * order with no padding, and the Unicode character set makes each ByValTStr field an inline array
 * of SizeConst UTF-16 characters.
 */
using System.Runtime.InteropServices;
using System.Windows;
using Application = System.Windows.Application;

namespace uninstStay.MvvM.VM
{
    // 对应 C++ 中的 OderRequest
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode, Pack = 1)]
    public struct OderRequest
    {
        public uint dwSize;
        /// <summary>
        /// Inline fixed-width text: 40 characters take 80 bytes in the native layout, and a longer
        /// string is cut off when marshalled so that the last character can hold the terminator.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 40)]
        public string wszOrderId;
        public uint dwAmount;
        public long tOrderCreateTime;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 40)]
        public string wszUserId;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 40)]
        public string wszProductId;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 400)]
        public string wszProductDescription;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
        public string wszAttach;
        public uint dwDeductionType;
        public uint dwDeductionAmount;
        public uint dwDeductionPeriod;
        public long tFirstDeductionTime;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 1024)]
        public string wszContractNotify;
    };

    // 对应 C++ 中的 OderResponse
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode, Pack = 1)]
    public struct OderResponse
    {
        public uint dwSize;
        public uint dwTicket;
        public uint nErrno;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
        public string wszMsg;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 2048)]
        public string wszQrCode;
        public uint dwAmount;
        public long tExpireTime;
        public uint dwLive;
    };

    // 对应 C++ 中的 EnvInfo
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode, Pack = 1)]
    public struct EnvInfo
    {
        public uint dwSize;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
        public string wszAppId;
        /// <summary>
        /// With Pack = 1 this 64-bit value sits at offset 260, right after the 4-byte size and the
        /// 256-byte string, with no alignment gap.
        /// </summary>
        public ulong u64Qid;
    };
}
