/*
 * Static helpers for paths, folders and files: checking path strings, showing WinForms file and
 * folder pickers, testing write rights from a folder's ACL, opening files or Explorer windows,
 * choosing a free name with a numbered suffix, copying folders, clearing read-only flags, listing
 * files and reading text with retries. Only a few call each other: ReFileName and ReFolderName
 * loop on FileExists and DirectoryExists, CreateFile uses GetFileInfo, and
 * OpenFolderAndSelectFiles falls back to OpenFolderProcessStart. Several catch exceptions and
 * answer false, null or nothing, while the copy, listing and create helpers let IO errors reach
 * the caller.
 */
namespace Cyleto
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using System.Runtime.InteropServices;
    using System.Security.AccessControl;
    using System.Security.Principal;
    using System.Threading;
    using System.Windows.Forms;

    /// <summary>
    /// Not declared static, but every member is static, so it is used without an instance.
    /// </summary>
    public class FileHelpBase
    {
        /// <summary>
        /// 检查文件路径是否有效
        /// </summary>
        public static bool IsPathValid(string path)
        {
            // 验证路径是否为空或空白
            if (string.IsNullOrWhiteSpace(path))
            {
                return false;
            }
            try
            {
                // 检查路径中是否包含非法字符
                string invalidPathChars = new string(Path.GetInvalidPathChars());
                // The whole path is checked against invalid path characters. The stricter invalid
                // file name set, which includes separators such as '\' and ':', is checked only on
                // the last segment below, because the folder part legitimately contains them.
                if (path.IndexOfAny(invalidPathChars.ToCharArray()) >= 0)
                {
                    return false;
                }
                // 验证路径是否为完整且有效的路径
                Path.GetFullPath(path);
                // 提取文件名
                string fileName = Path.GetFileName(path);
                // GetFileName is empty when the path ends in a separator, such as "C:\temp\", so
                // such a path skips the file name check.
                if (!string.IsNullOrEmpty(fileName))
                {
                    string invalidFileNameChars = new string(Path.GetInvalidFileNameChars());
                    if (fileName.IndexOfAny(invalidFileNameChars.ToCharArray()) >= 0)
                    {
                        return false;
                    }
                }
                // Reaching here means only that the string is well formed; nothing checks that the
                // file or folder exists.
                return true;
            }
            catch (Exception) // 捕获所有可能的异常
            {
                // Any exception from GetFullPath, such as an unsupported format or an overlong
                // path, counts as invalid.
                return false;
            }
        }

        /// <summary>
        /// 打开文件选择对话框，用于选择文件
        /// </summary>
        /// <param name="title">对话框的标题，默认为"选择文件"</param>
        /// <param name="filter">文件过滤器，默认为"All Files|*.*"</param>
        /// <returns>选择的文件路径数组，如果未选择任何文件则返回null</returns>
        public static string[] OpenFile(string title = "选择文件", string filter = "All Files|*.*")
        {
            // Errors while creating or showing the dialog are logged and end in the same null a
            // cancel gives.
            try
            {
                using OpenFileDialog openFileDialog = new OpenFileDialog();
                openFileDialog.Title = title;
                openFileDialog.Filter = filter;
                // With Multiselect on, FileNames returns every picked file in one array.
                openFileDialog.Multiselect = true;
                // 显示文件选择对话框，如果用户点击了确定按钮
                if (openFileDialog.ShowDialog() == DialogResult.OK)
                {
                    // 返回选择的文件路径数组
                    return openFileDialog.FileNames;
                }
            }
            catch (Exception ex)
            {
                // 记录打开文件选择对话框时发生的异常
                LogHelpBase.LogException(ex, "OpenFile_log");
            }
            // 如果未选择任何文件或发生异常，则返回null
            return null;
        }

        /// <summary>
        /// 打开文件夹选择对话框，允许用户选择一个文件夹
        /// </summary>
        /// <param name="description">对话框的描述文本，默认为"选择文件夹"</param>
        /// <returns>选择的文件夹路径，如果未选择则返回null</returns>
        public static string OpenFolder(string description = "选择文件夹")
        {
            // Unlike OpenFile, nothing here is caught, so a dialog failure reaches the caller.
            using (FolderBrowserDialog folderBrowserDialog = new FolderBrowserDialog())
            {
                // 设置文件夹选择对话框的描述文本
                folderBrowserDialog.Description = description;
                // 显示文件夹选择对话框，如果用户选择了文件夹并点击了确定
                if (folderBrowserDialog.ShowDialog() == DialogResult.OK)
                {
                    // 返回选择的文件夹路径
                    return folderBrowserDialog.SelectedPath;
                }
                // 如果用户取消了选择或没有选择任何文件夹，则返回null
                return null;
            }
        }

        /// <summary>
        /// 检查指定文件夹是否具有写权限
        /// </summary>
        /// <param name="folderPath">要检查的文件夹路径</param>
        /// <returns>如果文件夹具有写权限，则返回true；否则返回false</returns>
        public static bool CheckFolderAccess(string folderPath)
        {
            try
            {
                DirectoryInfo directoryInfo = new DirectoryInfo(folderPath);
                // Reads the folder's ACL; a caller not allowed to read it lands in the
                // UnauthorizedAccessException catch and gets false.
                DirectorySecurity directorySecurity = directoryInfo.GetAccessControl();
                bool canWrite = false;
                // Group membership is tested against the current process user's token.
                WindowsPrincipal principal = new WindowsPrincipal(WindowsIdentity.GetCurrent());
                // Inherited and explicit rules are both read, with identities turned into account
                // names so they can be passed to IsInRole.
                foreach (FileSystemAccessRule rule in directorySecurity.GetAccessRules(true, true, typeof(NTAccount)))
                {
                    // Only rules for an account that the current user is, or is a member of, are
                    // considered.
                    if (principal.IsInRole(rule.IdentityReference.Value))
                    {
                        // A rule counts here when its rights include WriteData; rules granting
                        // only other rights, such as read, are ignored.
                        if ((rule.FileSystemRights & FileSystemRights.WriteData) == FileSystemRights.WriteData || (rule.FileSystemRights & FileSystemRights.Write) == FileSystemRights.Write)
                        {
                            // A matching Deny returns false at once, even if an Allow was seen
                            // earlier, so a deny anywhere in the list wins.
                            if (rule.AccessControlType == AccessControlType.Deny) return false;
                            canWrite = true;
                        }
                    }
                }
                // False when no matching Allow rule was found, for example when the user's groups
                // hold only read rules.
                return canWrite;
            }
            catch (UnauthorizedAccessException)
            {
                // 捕获未授权访问异常，返回false
                return false;
            }
            catch (Exception ex)
            {
                // 捕获其他异常，输出异常信息，返回false
                Console.WriteLine("发生异常: " + ex.Message);
                // Other failures, such as a missing folder, are written to the console and also
                // give false.
                return false;
            }
        }
        /// <summary>
        /// 验证给定的路径是否有效
        /// </summary>
        /// <param name="path">要验证的路径字符串</param>
        /// <returns>如果路径有效，则返回true；否则返回false</returns>
        public static bool IsValidPath(string path)
        {
            // Unlike IsPathValid, this checks only that GetFullPath accepts the string; exceptions
            // other than the three filtered types are not caught and reach the caller.
            try
            {
                // 检查路径是否为null或仅包含空白字符
                if (string.IsNullOrWhiteSpace(path))
                {
                    return false;
                }
                // 获取路径的完整限定名，如果路径无效，会抛出异常
                Path.GetFullPath(path);
                // 如果未抛出异常，则路径有效
                return true;
            }
            catch (Exception ex) when (ex is ArgumentException || ex is NotSupportedException || ex is PathTooLongException)
            {
                // 捕获可能的异常类型，如果路径无效，返回false
                return false;
            }
        }

        /// <summary>
        /// 检查指定路径中的盘符是否存在
        /// </summary>
        /// <param name="fullPath">完整路径</param>
        /// <returns>如果盘符存在则返回true，否则返回false</returns>
        public static bool CheckDriveExists(string fullPath)
        {
            // For "D:\music\a.mp3" the root is "D:\", which matches the DriveInfo name "D:\" in
            // any case. A relative path gives an empty root and so false, and a root such as "D:"
            // with no backslash matches no drive.
            string driveLetter = Path.GetPathRoot(fullPath);
            foreach (DriveInfo drive in DriveInfo.GetDrives())
            {
                if (drive.Name.Equals(driveLetter, StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// 启动一个进程来打开指定的文件
        /// </summary>
        /// <param name="filePath">要打开的文件的完整路径</param>
        public static void OpenFileProcessStart(string filePath)
        {
            // A missing file does nothing, and start failures, such as no program registered for
            // the extension, are swallowed. UseShellExecute lets Windows choose the program
            // associated with the file.
            try
            {
                // 检查文件是否存在
                if (File.Exists(filePath))
                {
                    // 使用文件关联程序打开文件
                    Process.Start(new ProcessStartInfo
                    {
                        FileName = filePath,
                        UseShellExecute = true,
                        Verb = "open"
                    });
                }

            }
            catch
            {
                // 忽略异常，避免程序崩溃
            }
        }


        /// <summary>
        /// 根据路径类型(是文件路径打开所在文件夹并选中文件,是文件夹路径,打开该文件夹)
        /// </summary>
        /// <param name="filePath"></param>
        public static void OpenFolderProcessStart(string filePath)
        {
            try
            {
                // Relative paths are ignored, so nothing opens for them.
                if (Path.IsPathRooted(filePath))
                {
                    if (File.Exists(filePath))
                    {
                        // 使用 /select 选项选中文件
                        string arguments = $"/select,\"{filePath}\"";
                        // The quotes after /select keep paths with spaces in one argument, so the
                        // right file is selected.
                        Process.Start("explorer.exe", arguments);
                    }
                    else if (Directory.Exists(filePath))
                    {
                        // 打开文件夹
                        Process.Start("explorer.exe", $"\"{filePath}\"");
                    }
                    else
                    {
                        // 尝试打开父目录
                        string directoryPath = Path.GetDirectoryName(filePath);
                        // When neither a file nor a folder exists, only the direct parent is
                        // tried, and only if it exists; higher levels are not tried.
                        if (!string.IsNullOrWhiteSpace(directoryPath) && Directory.Exists(directoryPath))
                        {
                            Process.Start("explorer.exe", $"\"{directoryPath}\"");
                        }
                    }
                }
            }
            catch (Exception)
            {
                // 捕获异常以避免程序崩溃
            }
        }


        /// <summary>
        /// Shell calls that turn a path into an item ID list; each list they hand back must be
        /// freed with CoTaskMemFree.
        /// </summary>
        [DllImport("shell32.dll", CharSet = CharSet.Unicode)]
        private static extern int SHParseDisplayName(string pszName, IntPtr pbc, out IntPtr ppidl, uint sfgaoIn, out uint psfgaoOut);
        [DllImport("shell32.dll")]
        private static extern int SHOpenFolderAndSelectItems(IntPtr pidlFolder, uint cidl, IntPtr[] apidl, uint dwFlags);
        [DllImport("ole32.dll")]
        private static extern void CoTaskMemFree(IntPtr pv);

        /// <summary>
        /// 打开文件夹并选中其中的多个文件
        /// </summary>
        /// <param name="folderPath"></param>
        /// <param name="filePaths"></param>
        public static void OpenFolderAndSelectFiles(string folderPath, string[] filePaths)
        {
            // If the folder cannot be parsed, a plain Explorer open of folderPath is used instead
            // and no files are selected.
            if (SHParseDisplayName(folderPath, IntPtr.Zero, out IntPtr folder, 0, out _) != 0)
            {
                OpenFolderProcessStart(folderPath);
                return;
            }
            List<IntPtr> items = new List<IntPtr>();
            try
            {
                foreach (string file in filePaths)
                {
                    // Files the shell cannot parse are skipped rather than failing the whole call.
                    if (SHParseDisplayName(file, IntPtr.Zero, out IntPtr item, 0, out _) == 0) items.Add(item);
                }
                // The shell opens the folder from its ID list and selects every parsed item inside
                // it.
                SHOpenFolderAndSelectItems(folder, (uint)items.Count, items.ToArray(), 0);
            }
            finally
            {
                // Every item list and the folder list are freed in finally, so they are released
                // even if the shell call throws.
                items.ForEach(CoTaskMemFree);
                CoTaskMemFree(folder);
            }
        }

        /// <summary>
        /// 重命名方法:如果path='C:\\path\\abc.txt'，操作如下
        /// 1.如果abc.txt存在就会重命名为abc (1).txt
        /// 2.如果abc (1).txt存在就会重命名为abc (2).txt
        /// 重复上面操作直至不存在为止
        /// </summary>
        /// <param name="filePath"></param>
        /// <returns>重新命名后的路径</returns>
        public static string ReFileName(string filePath)
        {
            string formattedFilePath = filePath;
            string folderPath = Path.GetDirectoryName(formattedFilePath);
            string fileNameWithoutExtension = Path.GetFileNameWithoutExtension(formattedFilePath);
            string fileExtension = Path.GetExtension(formattedFilePath);
            // Numbers start at 1 and only go up, so if abc (1).txt is free while abc (2).txt
            // exists, abc (1).txt is returned.
            int count = 1;
            // Only files are tested, so a folder that has the candidate name does not stop it
            // being returned.
            while (FileExists(formattedFilePath))
            {
                // Each candidate is rebuilt from the original name, so suffixes never stack:
                // abc.txt, then abc (1).txt, then abc (2).txt, never abc (1) (1).txt.
                formattedFilePath = Path.Combine(folderPath, string.Format("{0} ({1}){2}", fileNameWithoutExtension, count++, fileExtension));
            }
            return formattedFilePath;
        }

        /// <summary>
        /// 重命名方法:如果path='C:\\path\\abc',操作如下
        /// 1.如果abc存在就会重命名为abc (1)
        /// 2.如果abc (1)存在就会重命名为abc (2)
        /// 重复上面操作直至不存在为止
        /// </summary>
        /// <param name="directoryPath"></param>
        /// <returns>重新命名后的路径</returns>
        public static string ReFolderName(string directoryPath)
        {
            string formattedDirectoryPath = directoryPath;
            string folderPath = Path.GetDirectoryName(formattedDirectoryPath);
            string folderName = Path.GetFileName(formattedDirectoryPath);
            int count = 1;
            // Like ReFileName, only folders are tested, so an existing file with the candidate
            // name does not block it.
            while (DirectoryExists(formattedDirectoryPath))
            {
                formattedDirectoryPath = Path.Combine(folderPath, string.Format("{0} ({1})", folderName, count++));
            }
            return formattedDirectoryPath;
        }

        /// <summary>
        /// 判断文件是否存在
        /// </summary>
        /// <param name="filePath"></param>
        /// <returns>存在是是真不存在是假</returns>
        public static bool FileExists(string filePath)
        {
            return File.Exists(filePath);
        }

        /// <summary>
        /// 判断文件夹是否存在
        /// </summary>
        /// <param name="folderPath"></param>
        /// <returns>存在是是真不存在是假</returns>
        public static bool DirectoryExists(string folderPath)
        {
            return Directory.Exists(folderPath);
        }

        /// <summary>
        /// 复制目录：将源文件夹顶层的所有文件复制到目标文件夹内
        /// </summary>
        /// <param name="sourceFolder"></param>
        /// <param name="destinationFolder"></param>
        public static void CopyFolder(string sourceFolder, string destinationFolder)
        {
            if (!Directory.Exists(destinationFolder))
            {
                Directory.CreateDirectory(destinationFolder);
            }
            // Only top-level files are copied; subfolders and their contents are left out.
            string[] files = Directory.GetFiles(sourceFolder, "*.*", SearchOption.TopDirectoryOnly);
            foreach (string file in files)
            {
                // Cutting sourceFolder's length off each path leaves the part below it, and the
                // trim removes the leading separator: "C:\src\a.mp3" with sourceFolder "C:\src"
                // gives "a.mp3". This depends on each returned path starting with sourceFolder
                // exactly as passed.
                string fileName = file.Substring(sourceFolder.Length).TrimStart(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
                string destinationFile = Path.Combine(destinationFolder, fileName);
                string destinationDirectory = Path.GetDirectoryName(destinationFile);
                if (!Directory.Exists(destinationDirectory))
                {
                    Directory.CreateDirectory(destinationDirectory);
                }
                // Overwrite is true, so a destination file with the same name is replaced.
                File.Copy(file, destinationFile, true);
            }
        }

        /// <summary>
        /// 将一个文件夹中的所有文件复制到另一个文件夹中。
        /// </summary>
        /// <param name="sourceDir">源文件夹路径。</param>
        /// <param name="destDir">目标文件夹路径。</param>
        /// <param name="copySubDirs">是否复制子文件夹。</param>
        public static void CopyDirectory(string sourceDir, string destDir, bool copySubDirs = true)
        {
            // 检查源文件夹是否存在
            if (!Directory.Exists(sourceDir))
            {
                // A missing source throws before anything is created at the destination.
                throw new DirectoryNotFoundException("源目录不存在: " + sourceDir);
            }


            // 如果目标文件夹不存在，则创建
            if (!Directory.Exists(destDir))
            {
                Directory.CreateDirectory(destDir);
            }

            // 复制文件
            foreach (string filePath in Directory.GetFiles(sourceDir))
            {
                string fileName = Path.GetFileName(filePath);
                string destFilePath = Path.Combine(destDir, fileName);
                // Existing destination files with the same name are overwritten.
                File.Copy(filePath, destFilePath, true);
            }

            // 如果需要复制子文件夹，则递归调用
            if (copySubDirs)
            {
                foreach (string subDirPath in Directory.GetDirectories(sourceDir))
                {
                    string subDirName = Path.GetFileName(subDirPath);
                    string destSubDirPath = Path.Combine(destDir, subDirName);
                    // copySubDirs is passed on, so the whole tree is copied, one call level per
                    // folder level.
                    CopyDirectory(subDirPath, destSubDirPath, copySubDirs);
                }
            }
        }


        public static void ClearReadOnly(string rootFolderPath)
        {
            try
            {

                // Enumeration is lazy, so a folder that fails while being listed throws out of the
                // loop into the outer catch and the remaining files are skipped; a failure on one
                // file is caught inside and the loop goes on.
                IEnumerable<string> files = Directory.EnumerateFiles(rootFolderPath, "*.*", SearchOption.AllDirectories);
                foreach (string file in files)
                {
                    try
                    {
                        FileAttributes attributes = File.GetAttributes(file);
                        if ((attributes & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
                        {
                            // Only the ReadOnly bit is cleared; hidden, system and other bits are
                            // kept.
                            attributes &= ~FileAttributes.ReadOnly;
                            File.SetAttributes(file, attributes);
                        }
                    }
                    catch
                    {

                    }
                }
            }
            catch
            {

            }
        }

        public static List<string> GetFiles(string directoryPath, List<string> searchPatterns = null)
        {
            // 检查文件夹是否存在
            if (!Directory.Exists(directoryPath))
            {
                // A missing folder throws instead of returning an empty list.
                throw new DirectoryNotFoundException("文件夹未找到: " + directoryPath);
            }

            // 初始化文件列表
            List<string> files = new List<string>();

            // 如果没有提供搜索模式，默认查找所有文件
            if (searchPatterns != null && searchPatterns.Count > 0)
            {
                foreach (var pattern in searchPatterns)
                {
                    // A '*' is put before each pattern, so ".mp3" searches "*.mp3". Overlapping
                    // patterns can list a file twice, which the Distinct below removes, and errors
                    // such as an unreadable subfolder are not caught.
                    files.AddRange(Directory.GetFiles(directoryPath, "*" + pattern, SearchOption.AllDirectories));
                }
            }
            else
            {
                files.AddRange(Directory.GetFiles(directoryPath, "*.*", SearchOption.AllDirectories));
            }

            // 去重
            files = files.Distinct().ToList();



            return files;
        }

        /// <summary>
        /// 创建文件夹，如果文件夹不存在则创建并重置其属性
        /// </summary>
        /// <param name="folderPath">文件夹路径</param>
        public static void CreateDirectory(string folderPath)
        {
            if (!Directory.Exists(folderPath))
            {
                Directory.CreateDirectory(folderPath);
                var folderInfo = new DirectoryInfo(folderPath);
                // Attributes are reset only on a folder created here; a folder that already exists
                // keeps its own.
                folderInfo.Attributes = 0;
            }
        }

        /// <summary>
        /// 创建文件，如果存在，且属性为只读则重置属性
        /// </summary>
        /// <param name="filePath">文件路径</param>
        /// <param name="content">文件内容</param>
        public static void CreateFile(string filePath, string content)
        {
            // GetFileInfo gives null for a missing file, which skips the read-only step and lets
            // WriteAllText create the file.
            FileInfo fileInfo = GetFileInfo(filePath);
            if (fileInfo != null)
            {
                if (fileInfo.IsReadOnly)
                    fileInfo.IsReadOnly = false;
            }
            // Any existing content is replaced, and errors such as a missing parent folder reach
            // the caller.
            File.WriteAllText(filePath, content);
        }

        /// <summary>
        /// 获取文件的信息
        /// </summary>
        /// <param name="filePath">文件路径</param>
        /// <returns>成功返回FileInfo对象,失败返回null</returns>
        public static FileInfo GetFileInfo(string filePath)
        {
            try
            {
                // Null covers both a missing file and an exception from File.Exists or the
                // FileInfo constructor.
                if (File.Exists(filePath))
                    return new FileInfo(filePath);
            }
            catch (Exception)
            {
                return null;
            }
            return null;
        }

        /// <summary>
        /// 读取文件：最多重试5次，读取成功则返回，遇到IO异常等待150毫秒后重试，其他异常返回当前结果
        /// </summary>
        /// <param name="filePath">文件路径</param>
        /// <returns>成功返回读取结果,失败返回null</returns>
        public static string ReadFile(string filePath)
        {
            // Five tries with a 150 ms sleep after each IOException, so a locked file is waited on
            // for at most about 750 ms.
            int retryCount = 5;//最大重试次数
            int waitTimeMilliseconds = 150;//等待时间
            string message = null;
            try
            {
                for (int i = 0; i < retryCount; i++)
                {
                    try
                    {
                        if (System.IO.File.Exists(filePath))
                            message = File.ReadAllText(filePath);
                        // The loop ends after any try that did not throw, including when the file
                        // is missing, in which case message is still null.
                        break;
                        //文件不存在则message = null
                    }
                    catch (IOException)
                    {
                        // Only IOException, such as a sharing violation while another process
                        // writes the file, is retried; after the fifth failure the loop ends and
                        // null is returned.
                        Thread.Sleep(waitTimeMilliseconds);
                    }
                    catch (Exception)
                    {
                        // Any other exception returns at once with null, since a successful read
                        // would already have left the loop.
                        return message;
                    }
                }
            }
            catch (Exception)
            {
                message = null;
            }
            return message;

        }

        internal static void ClearReadOnlyFile(string filePath)
        {
            try
            {

                // Clears only the ReadOnly bit of one file; a missing file or any other error is
                // ignored.
                FileAttributes attributes = File.GetAttributes(filePath);
                if ((attributes & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
                {
                    attributes &= ~FileAttributes.ReadOnly;
                    File.SetAttributes(filePath, attributes);
                }
            }
            catch
            {

            }
        }
    }
}
