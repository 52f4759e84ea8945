/*
 * Kills a process that is still running and disposes it, ignoring the InvalidOperationException
 * raised when no operating-system process is associated with it any more; a null process is
 * skipped.
 */
using System;
using System.Diagnostics;

namespace SelroLia.DOCs.Model.FilePreview.Service.Viewer.Extensions
{
    internal static class ProcessExtension
    {
        public static void CloseWithoutException(this Process process)
        {
            try
            {
                using (process)
                {
                    if (process != null && !process.HasExited)
                        process.Kill();
                }
            }
            catch (InvalidOperationException)
            {
            }
        }
    }
}
