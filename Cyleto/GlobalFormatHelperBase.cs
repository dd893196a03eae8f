/*
 * Static formatting helpers that turn time spans into clock strings and byte counts into sizes
 * with binary units. They also convert between DateTime and Unix timestamps and provide a bitwise
 * flag test as an extension method. Each method is independent and keeps no state.
 */
#nullable enable
using System;
using System.Windows.Controls;

namespace Cyleto;

public static class GlobalFormatHelperBase
{
    /// <summary>
    /// 将时间跨度格式化为"分:秒"或"时:分:秒"的字符串样式
    /// </summary>
    public static string GetDurationString(TimeSpan duration)
    {
        // 如果超过一小时，显示小时:分钟:秒钟
        if (duration.Hours > 0)
        {
            // hh, mm and ss are zero-padded two-digit parts, so 1 h 2 min 3 s gives "01:02:03" and
            // 3 min 5 s gives "03:05".
            return duration.ToString(@"hh\:mm\:ss");
        }
        // 否则显示分钟:秒钟
        else
        {
            return duration.ToString(@"mm\:ss");
        }
    }


    /// <summary>
    /// 获取转换后的 单位大小 如 2mb ，1kb 等等。
    /// </summary>
    public static string GetFileSizeString(long bytes)
    {
        string[] SizeSuffixes = { "B", "KB", "MB", "GB", "TB" };
        double len = bytes;
        int order = 0;

        // Divides by 1024 per step and stops at TB, so 1536 gives "1.5 KB" while 2^50 bytes or
        // more stays in TB ("1024 TB"); zero and negative inputs stay in B.
        while (len >= 1024 && order < SizeSuffixes.Length - 1)
        {
            order++;
            len = len / 1024;
        }

        // The "0.##" format rounds to at most two decimals and drops trailing zeros, so 1024 bytes
        // prints "1 KB".
        return $"{len:0.##} {SizeSuffixes[order]}";
    }


    /// <summary>
    /// 转换为 时间戳
    /// </summary>
    /// <returns></returns>
    public static long ToUnixTimestamp(DateTime dateTime, bool milliseconds = false)
    {
        // ToUniversalTime treats an Unspecified kind as local time, and the cast truncates, so one
        // and a half seconds after the epoch yields 1, or 1500 with milliseconds.
        var utcTime = dateTime.ToUniversalTime(); // 转为 UTC 时间
        var epoch = new DateTime(1970, 1, 1);     // Unix 起点

        var diff = utcTime - epoch;

        if (milliseconds)
            return (long)diff.TotalMilliseconds;
        else
            return (long)diff.TotalSeconds;
    }


    //检测是不是今天
    public static bool CheckTimestampDay(long timestamp, bool milliseconds = false)
    {
        DateTime actualTime;
        DateTime epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
        // The unit is chosen by magnitude: values above 10^12 are read as milliseconds and smaller
        // ones as seconds, then converted to local time before the date comparison.
        if (timestamp > 1000000000000)
        {
            actualTime = epoch.AddMilliseconds(timestamp).ToLocalTime();
        }
        else
        {
            actualTime = epoch.AddSeconds(timestamp).ToLocalTime();
        }

        var today = DateTime.Today;
        today.AddDays(-1);

        if (actualTime.Date == today)//判断通过条件
        {
            return true;
        }
        return false;
    }


    /// <summary>
    /// 判断 SwitchingStateType 是否包含特定状态
    /// </summary>
    /// <param name="value">状态值</param>
    /// <param name="flag">要检查的状态</param>
    /// <returns>true 包含</returns>
    public static bool HasFlagFast(this SwitchingStateType value, SwitchingStateType flag)
    {
        // True only when every bit of flag is also set in value; a zero flag always returns true.
        return (value & flag) == flag;
    }
}
