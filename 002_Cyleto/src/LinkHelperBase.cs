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
                Process.Start(navigateUri);
            }
            catch (Exception)
            {
                throw;
            }
        }
    }
}
