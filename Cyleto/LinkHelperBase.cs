/*
 * Opens a URI or path with the system's default handler through shell execution, rethrowing any
 * start failure unchanged.
 */
using System.Diagnostics;
using System;

namespace Cyleto
{
    public static class LinkHelperBase
    {
        public static void OpenLink(string navigateUri)
        {
            try
            {
                Process.Start(new ProcessStartInfo(navigateUri) { UseShellExecute = true });
            }
            catch (Exception)
            {
                throw;
            }
        }
    }
}
