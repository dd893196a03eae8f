/*
 * Buffers text log entries in a static blocking queue and has one long-running background task
 * append them to UTF-8 .txt files in a Logs folder under the documents path. It also posts
 * conversion usage records to a remote form endpoint. Callers only enqueue, so a slow or failing
 * disk never blocks them or throws back into them. The static constructor creates the folder and
 * starts the worker before any member runs. Shutdown marks the queue complete and waits until the
 * worker has written what is left.
 */
using Cyleto.MvvM.Models;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading.Tasks;

namespace Cyleto
{
    public class LogHelpBase
    {
        // 日志队列
        private static readonly BlockingCollection<LogItem> _logQueue = new BlockingCollection<LogItem>();
        // 日志文件基础路径
        private static readonly string _logBasePath = Path.Combine(AssemblyInfoHelpBase.MyDocuments, "Logs");
        // 后台写入任务
        private static readonly Task _logWorker;

        /// <summary>
        /// Runs once, before the type is first used. If creating the folder throws, type
        /// initialization fails and every later call into this class throws
        /// TypeInitializationException.
        /// </summary>
        static LogHelpBase()
        {
            // 确保日志目录存在
            if (!Directory.Exists(_logBasePath))
            {
                Directory.CreateDirectory(_logBasePath);
            }

            // 启动后台任务（长期运行）
            _logWorker = Task.Factory.StartNew(ProcessQueue, TaskCreationOptions.LongRunning);
        }

        /// <summary>
        /// 后台日志处理线程
        /// </summary>
        private static void ProcessQueue()
        {
            // GetConsumingEnumerable blocks while the queue is empty. It ends only after
            // CompleteAdding has been called and every queued item has been taken, so this loop is
            // the worker's whole lifetime.
            foreach (var item in _logQueue?.GetConsumingEnumerable())
            {
                // Each item has its own try, so a failed write loses only that entry and the loop
                // keeps consuming.
                try
                {
                    // Example: FileName "error_log" gives Logs\error_log.txt, and every entry with
                    // that name accumulates in the same file.
                    string fullPath = Path.Combine(_logBasePath, item.FileName + ".txt");

                    // 处理只读文件
                    if (File.Exists(fullPath))
                    {
                        var fileInfo = new FileInfo(fullPath);
                        if (fileInfo.IsReadOnly)
                        {
                            // Cleared because AppendAllText fails on a read-only file. The
                            // attribute is not restored afterwards.
                            fileInfo.IsReadOnly = false;
                        }
                    }
                    else
                    {
                        string directoryPath = Path.GetDirectoryName(fullPath);
                        if (!Directory.Exists(directoryPath))
                        {
                            Directory.CreateDirectory(directoryPath);
                        }
                    }

                    // Opens, appends and closes the file for every entry, so no file stays locked
                    // between writes.
                    File.AppendAllText(fullPath,item.Content + Environment.NewLine,Encoding.UTF8);
                }
                catch
                {
                    // 忽略日志写入错误（防止递归日志）
                }
            }
        }

        /// <summary>
        /// 写入异常日志
        /// </summary>
        public static void LogException(Exception ex, string errorName = "error_log")
        {
            try
            {
                // Three lines: time, message and stack trace. The trailing \n plus the NewLine the
                // worker adds leaves a blank line between entries. A null ex throws here, and the
                // catch drops the entry.
                string logEntry = $"时间: {DateTime.Now}\n" +$"异常信息: {ex.Message}\n" +$"堆栈跟踪: {ex.StackTrace}\n";

                EnqueueLog(errorName, logEntry);
            }
            catch
            {
                // 记录时异常直接吞掉
            }
        }

        /// <summary>
        /// 写入一条简单信息日志
        /// </summary>
        public static void LogException(string logText, string errorName = "operation_log")
        {
            try
            {
                // Despite sharing the name, this overload logs free text, with the time on its own
                // line above it, into operation_log by default.
                string logEntry = $"时间: {DateTime.Now}\n{logText}";
                EnqueueLog(errorName, logEntry);
            }
            catch
            {

            }
        }

        /// <summary>
        /// 写入一条调试信息日志
        /// </summary>
        [Conditional("DEBUG")]
        public static void LogDebugLog(string logmsg, string debugName = "debug_log")
        {
            // Calls to this method are removed at compile time unless the calling build defines
            // the symbol DEBUG.
            try
            {
                string logEntry = $"{DateTime.Now} -- {logmsg}";
                EnqueueLog(debugName, logEntry);
            }
            catch
            {

            }
        }

        /// <summary>
        /// 将日志条目加入队列
        /// </summary>
        private static void EnqueueLog(string fileName, string content)
        {
            // The only way into the queue. It does no I/O, so logging from UI code returns
            // immediately.
            try
            {
                _logQueue.Add(new LogItem
                {
                    FileName = fileName,
                    Content = content
                });
            }
            catch
            {
                // 如果已标记完成，则忽略
            }
        }

        /// <summary>
        /// 手动关闭日志服务
        /// </summary>
        public static void Shutdown()
        {
            // Call once at exit. After this, every log call is dropped silently, and Wait has no
            // timeout, so a large backlog delays exit until it is written.
            try
            {
                _logQueue?.CompleteAdding();
                _logWorker?.Wait();
            }
            catch
            {
            }
        }

        /// <summary>
        /// 日志队列条目
        /// </summary>
        private class LogItem
        {
            /// <summary>
            /// 日志文件名（不含扩展名）
            /// </summary>
            public string FileName { get; set; }
            /// <summary>
            /// 日志内容
            /// </summary>
            public string Content { get; set; }
        }

        /// <summary>
        /// One usage record. PostLog sends each property as a form field with the same name, and
        /// fills in UserID and UserName when they are left empty.
        /// </summary>
        public class PostLogModel
        {
            public PostLogModel(string module, string userID, string userName, int isVIP, string orderNo, string price,
                string ptype, string softBy, string version, string encoding, string fileName, string fileSize,
                string fileTime, string fileOutPath, string switchStates)
            {
                Module = module;
                UserID = userID;
                UserName = userName;
                IsVIP = isVIP;
                OrderNo = orderNo;
                Price = price;
                Ptype = ptype;
                SoftBy = softBy;
                Version = version;
                Encoding = encoding;
                FileName = fileName;
                FileSize = fileSize;
                FileTime = fileTime;
                FileOutPath = fileOutPath;
                SwitchStates = switchStates;
            }
            /// <summary>
            /// 模块名称
            /// </summary>
            public string Module { get; set; }
            /// <summary>
            /// 用户ID
            /// </summary>
            public string UserID { get; set; }
            /// <summary>
            /// 用户名称
            /// </summary>
            public string UserName { get; set; }
            /// <summary>
            /// 是否VIP
            /// </summary>
            public int IsVIP { get; set; }
            /// <summary>
            /// 订单号
            /// </summary>
            public string OrderNo { get; set; }
            /// <summary>
            /// 价格
            /// </summary>
            public string Price { get; set; }
            /// <summary>
            /// 包名
            /// </summary>
            public string Ptype { get; set; }
            /// <summary>
            /// 软件
            /// </summary>
            public string SoftBy { get; set; }
            /// <summary>
            /// 软件版本
            /// </summary>
            public string Version { get; set; }
            /// <summary>
            /// 转换编码
            /// </summary>
            public string Encoding { get; set; }
            /// <summary>
            /// 文件名称
            /// </summary>
            public string FileName { get; set; }
            /// <summary>
            /// 文件大小
            /// </summary>
            public string FileSize { get; set; }
            /// <summary>
            /// 文件时长
            /// </summary>
            public string FileTime { get; set; }
            /// <summary>
            /// 文件输出路径
            /// </summary>
            public string FileOutPath { get; set; }
            /// <summary>
            /// 转换开关状态
            /// </summary>
            public string SwitchStates { get; set; }
        }

        /// <summary>
        /// Fire-and-forget: returns at once and builds and sends the record on a thread-pool task.
        /// That task swallows every error, so callers never learn whether the post succeeded.
        /// </summary>
        public static void PostLog(PostLogModel postLog)
        {
            Task.Factory.StartNew(() =>
            {
                try
                {
                    // Registered users (isreg == 1) are never reported. A null UserConfig counts
                    // as unregistered, so the post goes ahead.
                    if (AssemblyInfoHelpBase.UserConfig?.isreg == 1)
                    {
                        return;
                    }
                    // An empty UserID is replaced by the stored openid when there is one,
                    // otherwise by GlobaOpenVipGuid. This writes into the caller's model instance.
                    if (string.IsNullOrWhiteSpace(postLog.UserID))
                    {
                        var openvipguid = AssemblyInfoHelpBase.GlobaOpenVipGuid;
                        if (AssemblyInfoHelpBase.UserConfig != null)
                        {
                            if (!string.IsNullOrWhiteSpace(AssemblyInfoHelpBase.UserConfig?.openid))
                            {
                                openvipguid = AssemblyInfoHelpBase.UserConfig.openid;
                            }
                        }
                        postLog.UserID = openvipguid;
                    }
                    // Falls back to the config's username, which may itself be null, or to an
                    // empty string when there is no config.
                    if (string.IsNullOrWhiteSpace(postLog.UserName))
                    {
                        if (AssemblyInfoHelpBase.UserConfig != null)
                        {
                            postLog.UserName = AssemblyInfoHelpBase.UserConfig?.username;
                        }
                        else
                        {
                            postLog.UserName = "";
                        }
                    }
                    // Keys are sent exactly as written, including the lowercase softBy, version
                    // and encoding.
                    var parameters = new Dictionary<string, string>
                    {
                        {"key","YOUR_LOG_KEY"},
                        {"Module",postLog.Module},
                        {"UserID",postLog.UserID},
                        {"UserName",postLog.UserName},
                        {"IsVIP",postLog.IsVIP.ToString()},
                        {"OrderNo",postLog.OrderNo},
                        {"Price",postLog.Price},
                        {"Ptype",postLog.Ptype},
                        {"softBy",postLog.SoftBy},
                        {"version",postLog.Version},
                        {"encoding",postLog.Encoding},
                        {"FileName",postLog.FileName},
                        {"FileSize",postLog.FileSize},
                        {"FileTime",postLog.FileTime},
                        {"FileOutPath",postLog.FileOutPath},
                        {"SwitchStates",postLog.SwitchStates}
                    };
                    string formData = HttpHelper.ToFormUrlEncodedString(parameters);
                    // The post runs synchronously inside this task, so a slow server delays only
                    // this task.
                    HttpHelper.PostFormUrlEncoded("http://www.logs.example/newproject/setlogdata.ashx", formData, null);
                }
                catch
                {
                    // 上传数据失败可以忽略
                }
            });
        }
    }
}
