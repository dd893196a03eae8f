/*
 * Reports whether the current Windows identity belongs to the built-in Administrators role.
 */
#nullable enable
using System.Security.Principal;

namespace Cyleto;

/// <summary>
/// 提供了 运行权限 相关的 帮助类
/// </summary>
public class RunAsAdministratorHelpBase
{


    /// <summary>
    /// 返回正常 说明处于管理员状态
    /// </summary>
    /// <returns></returns>
    public static bool IsRunAsAdministrator()
    {
        WindowsIdentity windowsIdentity = WindowsIdentity.GetCurrent();
        WindowsPrincipal windowsPrincipal = new WindowsPrincipal(windowsIdentity);
        // The check uses the process token, so an administrator account running without elevation
        // returns false.
        return windowsPrincipal.IsInRole(WindowsBuiltInRole.Administrator);
    }
}
