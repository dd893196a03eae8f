/*
 * Holds process-wide paths, settings and account state as static members, and posts login and
 * membership requests to the server. Static initializers run top to bottom on first use. Title and
 * LocalData come from AppConfig. MyDocuments must be set before ConfigurationIniPath,
 * SaveSpeechTempPath and SaveFilePath, and SaveFilePath before SaveFilePathArray. Moving a field
 * above one it reads would build it from null. UserConfig is loaded from stored encrypted JSON at
 * start, then updated and written back by GetUserVIPAndSetUserData under ObjFilelock. Many helpers
 * catch errors and return null, empty or false instead of throwing.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using Cyleto.MvvM.Models;

namespace uninstStay
{
    public static class AssemblyInfoHelpBase
    {
        [DllImport("kernel32.dll", EntryPoint = "TerminateProcess", SetLastError = true)]
        public static extern bool TerminateProcess(IntPtr hProcess, uint uExitCode);

        /// <summary>
        /// 基本文档路径
        /// </summary>
        public static string BaseDirectory = Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
        /// <summary>
        /// 程序集文件名
        /// </summary>
        public static string AppExeName = Path.GetFileName(System.Reflection.Assembly.GetExecutingAssembly().Location);
        /// <summary>
        /// 版本号
        /// </summary>
        public static string Version
        {
            get { return System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString(); }
        }

        /// <summary>
        /// 本地应用数据路径
        /// </summary>
        public static string LocalApplicationData = System.Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);

        /// <summary>
        /// 我的文档路径
        /// </summary>
        public static string MyDocuments = SetMyDocuments();
        /// <summary>
        /// 获取程序的漫游用户路径
        /// </summary>
        public static string RoamingPath = SetRoamingPath();

        private static string SetMyDocuments()
        {
            try
            {
                // With Title "Demo" this gives the Documents folder plus "Demo", created if
                // missing. A null Title or an IO error is logged and yields an empty string, and
                // later Path.Combine calls then give paths relative to the working directory, for
                // example just "Temp".
                string myDocumentsPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), Title);

                // 检查目录是否存在
                if (!Directory.Exists(myDocumentsPath))
                {
                    // 如果不存在则创建
                    Directory.CreateDirectory(myDocumentsPath);
                }

                return myDocumentsPath;
            }
            catch (System.Exception ex)
            {
                LogHelpBase.LogException(ex, "error_log");
                return string.Empty;
            }
        }
        /// <summary>
        /// 产品标题
        /// </summary>
        public static string Title { get { return AppConfig.Title; } }
        /// <summary>
        /// 漫游用户目录文件夹路径
        /// </summary>
        public static string LocalData { get { return AppConfig.LocalData; } }

        /// <summary>
        /// 判断是否是64位系统
        /// </summary>
        /// <returns></returns>
        public static bool Is64BitOperatingSystem { get; set; } = Environment.Is64BitOperatingSystem;

        /// <summary>
        /// 产品类型
        /// </summary>
        public static string Ptype = AppConfig.Ptype;

        //用户配置文件路径
        public static string ConfigurationIniPath = SetConfigurationIniPath();
        /// <summary>
        /// Null when Configuration.ini exists neither in Documents nor beside the program;
        /// GetUserInfo reads from it directly, so it must be non-null there.
        /// </summary>
        public static Ini_ConfigHelperBase ConfigurationIni = GetConfigHelperIni();

        public static string SaveSpeechTempPath = Path.Combine(MyDocuments, "Temp");

        /// <summary>
        /// Computed once during initialization; GetUserInfo computes it again if it came back
        /// blank.
        /// </summary>
        public static string DeviceCode = DeviceInfoHelperBase.GetMNum();

        /// <summary>
        /// 获取漫游用户目录路径
        /// </summary>
        /// <returns></returns>
        private static string SetRoamingPath()
        {
            //获取漫游用户路径
            string roamingPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), LocalData);
            // Precondition: LocalData must be non-null. Path.Combine throws on null, and nothing
            // here catches it, so the whole class would fail to initialize.
            if (!Directory.Exists(roamingPath)) Directory.CreateDirectory(roamingPath);
            return roamingPath;
        }

        /// <summary>
        /// 官网地址
        /// </summary>
        public static string OfficialWebsite { get { return @"http://www.vendor-site.example"; } }

        /// <summary>
        /// 在我的文档的目录去放置配置文件
        /// </summary>
        /// <returns></returns>
        private static string SetConfigurationIniPath()
        {
            try
            {
                string filePath = Path.Combine(MyDocuments, "Configuration.ini");
                // Copies the program-folder file only when Documents has none, so an existing user
                // file is never overwritten. The path is returned whether or not a file ends up
                // there.
                if (!File.Exists(filePath) && File.Exists(Path.Combine(AssemblyInfoHelpBase.BaseDirectory, "Configuration.ini")))
                {
                    File.Copy(Path.Combine(BaseDirectory, "Configuration.ini"), filePath);
                }
                return filePath;
            }
            catch (Exception ex)
            {
                LogHelpBase.LogException(ex, "error_log");
            }
            return string.Empty;
        }
        /// <summary>
        /// 获取Ini配置文件类
        /// </summary>
        /// <returns></returns>
        private static Ini_ConfigHelperBase GetConfigHelperIni()
        {
            Ini_ConfigHelperBase ini_ConfigHelper = null;
            try
            {
                // Repeats the copy in case SetConfigurationIniPath could not make it.
                if (!File.Exists(ConfigurationIniPath))
                {
                    //兼容老版本写入我的文档，从exe路径复盖过去
                    if (File.Exists(Path.Combine(AssemblyInfoHelpBase.BaseDirectory, "Configuration.ini")))
                    {
                        File.Copy(Path.Combine(AssemblyInfoHelpBase.BaseDirectory, "Configuration.ini"), ConfigurationIniPath);
                        return (new Ini_ConfigHelperBase(ConfigurationIniPath));
                    }
                    // Thrown only to reach the empty catch below, so the result is null.
                    throw new ArgumentNullException();
                }
                return (new Ini_ConfigHelperBase(ConfigurationIniPath));
            }
            catch (Exception)
            {
            }
            return ini_ConfigHelper;
        }
        /// <summary>
        /// 获取用户认证文件
        /// </summary>
        /// <returns></returns>
        public static UserConfingModel GetUserInfigText()
        {
            try
            {
                // The stored text is decrypted with Cyleto.EncryptionHelperBase, not the class in
                // this namespace. Missing data, blank text, or any decryption or JSON error gives
                // null.
                object objuser = UserConfigHelperBase.GetUserData();
                if (objuser != null)
                {
                    //json解密后返回json
                    string text = Cyleto.EncryptionHelperBase.Decrypt(objuser.ToString());
                    if (!string.IsNullOrWhiteSpace(text)) return JsonConvert.DeserializeObject<UserConfingModel>(text);
                }
                return null;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// 因为如果用户退款需要更新用户
        /// </summary>
        public static UserConfingModel UserConfig = GetUserInfigText();
        /// <summary>
        /// 获取人员信息
        /// </summary>
        /// <param name="openid"></param>
        /// <param name="username"></param>
        /// <param name="logintype"></param>
        public static LoginStateModel GetUserInfo(string openid, string username, string logintype)
        {
            // Reads key Node from section by of Configuration.ini and sends it as the by form
            // field.
            string node = ConfigurationIni.Read_ini("by", "Node");
            if (string.IsNullOrWhiteSpace(DeviceCode))
            {
                DeviceCode = DeviceInfoHelperBase.GetMNum();
            }

            Dictionary<string, string> valuePairs = new Dictionary<string, string>()
            {
                { "openid",openid},
                { "code",DeviceCode},
                { "username",username },
                { "logintype",logintype},
                { "key","YOUR_USERS_KEY"},
                { "by",node},
                { "ptype",Ptype}
            };
            // 将键值对编码成URL参数
            string postData = HttpHelper.ToFormUrlEncodedString(valuePairs);

            // Network and JSON errors are not caught here and reach the caller.
            string sResult = HttpHelper.PostFormUrlEncoded("http://www.vendor-site.example/newproject/users.ashx", postData, null);

            return JsonConvert.DeserializeObject<LoginStateModel>(sResult);
        }

        /// <summary>
        /// 判断进程是否存在
        /// </summary>
        /// <param name="processName"></param>
        /// <param name="processPath"></param>
        /// <returns></returns>
        public static bool IsProcessRunning(string processName, string processPath)
        {
            // Filters by process name first, then by full executable path ignoring case. Reading
            // MainModule throws for processes this one cannot inspect; those are skipped and count
            // as not matching.
            foreach (var process in Process.GetProcessesByName(processName))
            {
                try
                {
                    if (string.Equals(process.MainModule.FileName, processPath, StringComparison.OrdinalIgnoreCase))
                    {
                        return true;
                    }
                }
                catch (Exception)
                {
                    // Ignore
                }
            }

            return false;
        }

        /// <summary>
        /// 判断操作系统是否为 Windows XP
        /// </summary>
        /// <returns></returns>
        public static bool IsWindowsXP()
        {
            OperatingSystem os = Environment.OSVersion;
            if(os.Platform == PlatformID.Win32NT)
            {
                // Version 5.0 and 5.1 give true; 5.2 and later give false.
                if(os.Version.Major == 5 && os.Version.Minor <= 1)
                {
                    return true;
                }
            }
            return false;
        }

        //XP模式下判断 .NET 版本是2.0还是4.5
        public static bool IsXPWindow = IsWindowsXP() || !Is64BitOperatingSystem;

        //保存的PDF路径
        public static string SaveFilePath = Path.Combine(MyDocuments, "SaveFilePath.txt");
        //服务Exe保存路径
        public static string ServiceExEPath = SetServiceExePath();
        /// <summary>
        /// 获取服务Exe路径
        /// </summary>
        /// <returns></returns>
        public static string SetServiceExePath()
        {
            // Runs during static initialization after BaseDirectory is set, giving
            // BaseDirectory\Tool\ServiceExE.exe.
            return Path.Combine(BaseDirectory, "Tool", "ServiceExE.exe");
        }

        /// <summary>
        /// 免费次数
        /// </summary>
        public static int FreeTimesNumBer { set; get; } = GetFreeTimesNumBer();

        //全局多线程操作锁定对象
        public static object ObjFilelock { set; get; } = new object();
        private static int GetFreeTimesNumBer()
        {
            object json = FreeTimesHelperBase.GetFreeTimesData();
            // "-1" is mapped to 0 before parsing; other values parse as given, so "5" gives 5 and
            // "abc" gives 0. A null from GetFreeTimesData would throw here, inside the type
            // initializer.
            if (!(json.ToString() == "-1"))
            {
                if (int.TryParse(json.ToString(), out int result)) return result;
            }
            return 0;
        }
        //获取全局OpenVipGuid
        public static string GlobaOpenVipGuid = NoLoginHelperBase.GetGlobaOpenVipGuidData();
        /// <summary>
        /// 获取用户VIP状态
        /// </summary>
        /// <param name="openid"></param>
        public static LoginStateModel GetIsVIP(string openid)
        {
            Dictionary<string, string> valuePairs = new Dictionary<string, string>()
            {
                { "openid",openid},
                { "key","YOUR_VIP_KEY"},
                { "ptype",Ptype}
            };
            // 将键值对编码成URL参数
            string postData = HttpHelper.ToFormUrlEncodedString(valuePairs);

            // The post itself is not guarded, so network errors reach the caller; only a
            // deserialization error is caught and gives null.
            string sResult = HttpHelper.PostFormUrlEncoded("http://www.vendor-site.example/newproject/vip.ashx", postData, null);

            LoginStateModel loginState = null;
            try
            {
                loginState = JsonConvert.DeserializeObject<LoginStateModel>(sResult);
            }
            catch { }
            return loginState;
        }
        public static bool GetUserVIPAndSetUserData()
        {
            bool result = false;
            // Serializes reading, updating and saving UserConfig across threads that share
            // ObjFilelock.
            lock (ObjFilelock)
            {
                //正常走认证流程 
                if (AssemblyInfoHelpBase.UserConfig != null)
                {
                    try
                    {
                        //AssemblyInfoHelpBase.UserConfig GetUserInfigText()方法中赋值
                        string openidGuid = AssemblyInfoHelpBase.UserConfig.openid;
                        // A blank stored openid falls back to GlobaOpenVipGuid for the membership
                        // query.
                        if (string.IsNullOrWhiteSpace(openidGuid)) openidGuid = AssemblyInfoHelpBase.GlobaOpenVipGuid;
                        LoginStateModel state = AssemblyInfoHelpBase.GetIsVIP(openidGuid);
                        // Only isreg 1 counts. Any other reply, a null reply or an early exception
                        // leaves UserConfig unsaved and result false. An exception thrown after
                        // result is set still returns true.
                        if (state != null && state?.isreg == 1)
                        {
                            result = true;
                            if (string.IsNullOrWhiteSpace(AssemblyInfoHelpBase.UserConfig.openid))
                            {
                                // With no stored openid, the config is replaced by a new one keyed
                                // on the fallback id, with logintype "4". Otherwise only isreg and
                                // expiretime change.
                                AssemblyInfoHelpBase.UserConfig = new UserConfingModel() { code = DeviceCode, isreg = 1, expiretime = state.expiretime, username = openidGuid, openid = openidGuid, logintype = "4", ptype = AssemblyInfoHelpBase.Ptype };
                            }
                            else
                            {
                                AssemblyInfoHelpBase.UserConfig.isreg = 1;
                                AssemblyInfoHelpBase.UserConfig.expiretime = state.expiretime;
                            }
                            SettingsDefaultHelpBase.IsLogin = true;

                            // Saved as encrypted JSON so GetUserInfigText reads the updated state
                            // on the next start.
                            UserConfigHelperBase.SetUserData(Cyleto.EncryptionHelperBase.Encrypt(JsonConvert.SerializeObject(UserConfig)));
                        }
                    }
                    catch
                    {
                    }
                }
                else
                {
                    //收费走离线模式流程
                    if (AssemblyInfoHelpBase.UserConfig?.isreg == 1)
                    {
                        result = true;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// ffmpeg.exe 和 ffprobe.exe 所在的文件夹（程序旁边）
        /// </summary>
        public static string FfmpegToolPath = Path.Combine(BaseDirectory, "ffmpeg");
        /// <summary>
        /// 片头片尾音频（非会员的输出前后各加一段）
        /// </summary>
        public static string SloganDefaultPath = Path.Combine(BaseDirectory, "Tool", "Slogan.aiff");
        /// <summary>
        /// 临时文件夹：转换中间的aiff文件、分割片段、silk解码
        /// </summary>
        public static string AiffFilePath = Path.Combine(Path.GetTempPath(), Title, "Aiff");
        /// <summary>
        /// These temp paths need a non-null Title when the class initializes; DeleteFolderPath
        /// removes them.
        /// </summary>
        public static string Segmentation_Path = Path.Combine(Path.GetTempPath(), Title, "Segmentation");
        public static string Silk_Path = Path.Combine(Path.GetTempPath(), Title, "Silk");
        /// <summary>
        /// 保存路径不可用时的默认输出文件夹
        /// </summary>
        public static string OutDefaultPath = Path.Combine(MyDocuments, "输出文件");
        /// <summary>
        /// 保存路径选项：Id 0 原文件夹，Id 1 选择文件夹，Id -1 已选择的文件夹（保存在SaveFilePath）
        /// </summary>
        public static List<GlobalComboBox> SaveFilePathArray = GetSaveFilePathArray();

        private static List<GlobalComboBox> GetSaveFilePathArray()
        {
            List<GlobalComboBox> list = new List<GlobalComboBox>()
            {
                new GlobalComboBox(0, "原文件夹", ""),
                new GlobalComboBox(1, "自定义文件夹", "")
            };
            try
            {
                if (File.Exists(SaveFilePath))
                {
                    // A file holding " D:\Out " becomes slot 0 with Id -1 and "D:\Out" as both its
                    // text and path. A missing or blank file keeps the original-folder entry.
                    string path = File.ReadAllText(SaveFilePath).Trim();
                    if (!string.IsNullOrWhiteSpace(path))
                    {
                        list[0] = new GlobalComboBox(-1, path, path);
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelpBase.LogException(ex, "error_log");
            }
            return list;
        }

        /// <summary>
        /// 已选择的保存文件夹不存在时询问用户：true 继续使用，false 改回原文件夹，null 取消
        /// </summary>
        public static bool? NoFileSaveWindow(string path)
        {
            // An existing directory returns true without showing the dialog. Once the dialog is
            // shown, the result is false if OnSaveFileChanged fired and null otherwise.
            if (Directory.Exists(path))
            {
                return true;
            }
            bool? result = null;
            Cyleto.StaticForm.NoFileSavePathWindow window = new Cyleto.StaticForm.NoFileSavePathWindow();
            window.OnSaveFileChanged += () =>
            {
                // Resets slot 0 and deletes the stored path, so GetSaveFilePathArray does not
                // restore it on the next start.
                SaveFilePathArray[0] = new GlobalComboBox(0, "原文件夹", "");
                File.Delete(SaveFilePath);
                result = false;
            };
            // Owner is null when no Application is running.
            window.Owner = System.Windows.Application.Current?.MainWindow;
            window.ShowDialog();
            return result;
        }

        /// <summary>
        /// 设备绑定的账户（deviceuser.config）
        /// </summary>
        public static UserConfingModel GetDeviceuser()
        {
            try
            {
                // Same decrypt-and-deserialize steps as GetUserInfigText, on the device-user
                // store; any failure gives null.
                object objuser = DeviceUserConfigHelperBase.GetUserData();
                if (objuser != null)
                {
                    string text = Cyleto.EncryptionHelperBase.Decrypt(objuser.ToString());
                    if (!string.IsNullOrWhiteSpace(text)) return JsonConvert.DeserializeObject<UserConfingModel>(text);
                }
            }
            catch
            {
            }
            return null;
        }

        /// <summary>
        /// 上次的登录方式（loginmethod.config）：2 微信，3 手机
        /// </summary>
        public static int? GetLoginMethod()
        {
            object method = LoginMethodConfigHelperBase.GetUserData();
            // Text such as " 3 " is trimmed and parsed to 3; no data or non-numeric text gives
            // null.
            if (method != null && int.TryParse(method.ToString().Trim(), out int result))
            {
                return result;
            }
            return null;
        }

        /// <summary>
        /// 删除临时文件夹
        /// </summary>
        public static void DeleteFolderPath()
        {
            foreach (string path in new[] { AiffFilePath, Segmentation_Path, Silk_Path })
            {
                // Each folder has its own try, so a locked file in one folder does not stop
                // deletion of the others.
                try
                {
                    if (Directory.Exists(path)) Directory.Delete(path, true);
                }
                catch (Exception ex)
                {
                    LogHelpBase.LogException(ex, "error_log");
                }
            }
        }
    }
}
