// 替身：Windows Script Host COM 库 IWshRuntimeLibrary（wshom.ocx，没有包源）。
// CreateShortcut 读取 .lnk 文件（Shell Link 二进制格式）里的本地目标路径。
using System;
using System.IO;
using System.Text;

namespace IWshRuntimeLibrary
{
    public interface IWshShortcut
    {
        string TargetPath { get; }
    }

    public class WshShell
    {
        /// <summary>
        /// Unlike the WSH shortcut object, which can be edited and saved, this gives only a
        /// read-only TargetPath, empty when the file is missing or holds no local path.
        /// </summary>
        public object CreateShortcut(string pathLink)
        {
            return new WshShortcut(ReadTargetPath(pathLink));
        }

        private static string ReadTargetPath(string pathLink)
        {
            if (!File.Exists(pathLink))
            {
                return "";
            }
            byte[] data = File.ReadAllBytes(pathLink);
            if (data.Length < 0x4C || BitConverter.ToInt32(data, 0) != 0x4C)
            {
                return "";
            }
            int flags = BitConverter.ToInt32(data, 0x14);
            int offset = 0x4C;
            if ((flags & 0x01) != 0)//HasLinkTargetIDList
            {
                offset += 2 + BitConverter.ToUInt16(data, offset);
            }
            if ((flags & 0x02) == 0 || offset + 0x14 > data.Length)//HasLinkInfo
            {
                return "";
            }
            int localBasePathOffset = BitConverter.ToInt32(data, offset + 0x10);
            int start = offset + localBasePathOffset;
            int end = start;
            while (end < data.Length && data[end] != 0)
            {
                end++;
            }
            return Encoding.Default.GetString(data, start, end - start);
        }

        private class WshShortcut : IWshShortcut
        {
            public WshShortcut(string targetPath)
            {
                TargetPath = targetPath;
            }

            public string TargetPath { get; }
        }
    }
}
