/*
 * Locates the desktop music player executable without starting it. OpenQQMusic first checks for a
 * running process with the given name, then a fixed list of install paths, then desktop shortcuts
 * resolved through the Windows Script Host COM object in TargetPathWeChat. The result is the
 * sentinel "1" when the process is already running, the first existing executable path otherwise,
 * or null when nothing matches or any step throws.
 */
#nullable enable
using IWshRuntimeLibrary;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Cyleto;

public static class PenguinFileFilterHelpBase
{
    /// <summary>
    /// 尝试启动桌面快捷方式，如果成功那么返回相关的信息。
    /// </summary>
    /// <param name="processName"></param>
    /// <returns></returns>
    public static string OpenQQMusic(string processName = "QQMusic")
    {
        bool isFound = false;
        string playerPath = null;

        try
        {
            var processes = Process.GetProcessesByName(processName);

            // Files are searched only when no process is running; a running instance
            // short-circuits to "1" without checking any path.
            if (!processes.Any())
            {
                var knownPaths = new[]
                {
                    @"C:\Program Files (x86)\Tencent\QQMusic\QQMusic.exe",
                    @"C:\Program Files\Tencent\QQMusic\QQMusic.exe",
                    @"D:\Program Files (x86)\Tencent\QQMusic\QQMusic.exe",
                    @"D:\Program Files\Tencent\QQMusic\QQMusic.exe",
                };

                // Paths are tried in listed order and the first that exists wins; per-path
                // exceptions are ignored so one unreadable drive does not stop the search.
                foreach (var kp in knownPaths)
                {
                    try
                    {
                        if (System.IO.File.Exists(kp))
                        {
                            isFound = true;
                            playerPath = kp;
                            break;
                        }
                    }
                    catch { }
                }

                if (!isFound)
                {
                    // 目标路径 绕过 微信那个 企鹅音乐下载器
                    // 使用该方法获取 线下 企鹅的 当前系统 路径
                    var TargetPath = TargetPathWeChat();

                    if (string.IsNullOrWhiteSpace(TargetPath))
                    {
                        isFound = false;
                    }
                    else
                    {
                        isFound = true;
                        playerPath = TargetPath;
                    }
                }


            }
            else
            {
                isFound = true;
                playerPath = "1";
            }

        }
        catch (Exception)
        {
            // Any exception, including one from the shortcut scan, ends the lookup before a path
            // is stored, so the method returns null.
            isFound = false;
        }

        return playerPath;
    }



    /// <summary>
    /// 获取某个路径 转换 指定的GUID 快捷方式
    /// 处理完成之后快速 返回相关的路径。
    /// 或者 null
    /// </summary>
    /// <returns></returns>
    private static string TargetPathWeChat()
    {
        LogHelpBase.LogException("进入桌面获取企鹅音乐路径", "企鹅音乐路径_log");

        // 设置验证文件存在的 桌面
        var desktops = new List<string>();

        // One WshShell instance is created here and reused to read every candidate shortcut.
        WshShell shell = new WshShell();

        // 获取常见桌面路径
        //解决问题 因为在线下和线上打开。
        var possibleDesktops = new List<string>
        {
            Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory),
            Environment.GetFolderPath(Environment.SpecialFolder.CommonDesktopDirectory)
        };

        // 检测是否使用了 OneDrive 同步的桌面（常见于 Win10/11）
        var userProfile = Environment.GetEnvironmentVariable("USERPROFILE");
        if (userProfile != null)
        {
            var oneDriveDesktop = Path.Combine(userProfile, "OneDrive", "Desktop");
            // The synced desktop under the user profile is added only if it exists; Distinct then
            // removes exact duplicate paths so no folder is scanned twice.
            if (Directory.Exists(oneDriveDesktop))
            {
                possibleDesktops.Add(oneDriveDesktop);
            }
        }

        // 验证文件存在的真实 桌面
        foreach (var desktop in possibleDesktops.Distinct())
        {
            if (Directory.Exists(desktop))
            {
                // Directory.GetFiles sits outside the per-file try, so an unreadable desktop
                // folder throws up to OpenQQMusic and the whole lookup returns null.
                var files = Directory.GetFiles(desktop, "*.lnk");
                foreach (var file in files)
                {
                    try
                    {
                        // Contains runs on the full path, so any shortcut whose path includes the
                        // fixed name matches, for example one with extra text before it.
                        if (file.Contains("QQ音乐.lnk"))
                        {
                            IWshShortcut shortcut = (IWshShortcut)shell.CreateShortcut(file);
                            Console.WriteLine(shortcut.TargetPath);

                            // A shortcut is accepted only if its target file still exists; broken
                            // shortcuts are skipped and the scan continues.
                            if (System.IO.File.Exists(shortcut.TargetPath))
                            {
                                return shortcut.TargetPath;
                            }
                        }
                    }
                    catch { }
                }
            }
        }

        return null;
    }

}
