/*
 * Asks the Windows Restart Manager which processes hold a file open. It starts a session,
 * registers the one path, asks for the list size, fetches the list and turns each process id into
 * a Process. Every failed native call, and any platform but Windows NT, yields an empty list. The
 * session is closed in the finally block whenever it was started.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.InteropServices;

namespace SelroLia.DOCs.Model.Macros
{
    /// <summary>
    /// Находит процессы, которые удерживают файл (через диспетчер перезапуска Windows).
    /// </summary>
    internal static class FileLockInspector
    {
        /// <summary>
        /// Native result meaning the buffer given to RmGetList was too small; the sizing call is
        /// expected to return it when at least one process holds the file.
        /// </summary>
        private const int _errorMoreData = 234;
        /// <summary>
        /// Lengths of the fixed name buffers in RM_PROCESS_INFO; the marshalled sizes add one for
        /// the terminating null character.
        /// </summary>
        private const int _cchRmMaxAppName = 255;
        private const int _cchRmMaxSvcName = 63;

        /// <summary>
        /// Возвращает процессы, удерживающие файл. Вне Windows и при ошибке диспетчера перезапуска список пуст.
        /// </summary>
        public static List<Process> GetFileLockingProcesses(string path)
        {
            var processes = new List<Process>();

            if (Environment.OSVersion.Platform != PlatformID.Win32NT)
                return processes;

            // Each call uses a fresh Guid string as its session key; a nonzero result means no
            // session exists, so there is nothing to end.
            if (RmStartSession(out var handle, 0, Guid.NewGuid().ToString()) != 0)
                return processes;

            try
            {
                var resources = new[] { path };
                if (RmRegisterResources(handle, (uint)resources.Length, resources, 0, null, 0, null) != 0)
                    return processes;

                uint needed = 0;
                uint count = 0;
                uint rebootReasons = 0;
                // Sizing call with a null buffer and a count of zero: when nothing holds the file
                // it succeeds with needed 0, and the empty list is returned.
                var result = RmGetList(handle, out needed, ref count, null, ref rebootReasons);
                if (result != _errorMoreData || needed == 0)
                    return processes;

                var infos = new RM_PROCESS_INFO[needed];
                // The second call gets room for exactly the reported number; any nonzero result,
                // such as more processes appearing meanwhile, gives the empty list.
                count = needed;
                if (RmGetList(handle, out needed, ref count, infos, ref rebootReasons) != 0)
                    return processes;

                for (var i = 0; i < count; i++)
                {
                    try
                    {
                        // The Process objects are not disposed here, so the caller owns them.
                        processes.Add(Process.GetProcessById(infos[i].Process.dwProcessId));
                    }
                    catch (ArgumentException)
                    {
                        // The process has already exited.
                    }
                }
            }
            finally
            {
                RmEndSession(handle);
            }

            return processes;
        }

        /// <summary>
        /// Field order and types must match the native structs so the marshaller fills the array
        /// correctly.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct RM_UNIQUE_PROCESS
        {
            public int dwProcessId;
            public System.Runtime.InteropServices.ComTypes.FILETIME ProcessStartTime;
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct RM_PROCESS_INFO
        {
            public RM_UNIQUE_PROCESS Process;

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = _cchRmMaxAppName + 1)]
            public string strAppName;

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = _cchRmMaxSvcName + 1)]
            public string strServiceShortName;

            public int ApplicationType;
            public uint AppStatus;
            public uint TSSessionId;

            [MarshalAs(UnmanagedType.Bool)]
            public bool bRestartable;
        }

        [DllImport("rstrtmgr.dll", CharSet = CharSet.Unicode)]
        private static extern int RmStartSession(out uint pSessionHandle, int dwSessionFlags, string strSessionKey);

        [DllImport("rstrtmgr.dll")]
        private static extern int RmEndSession(uint pSessionHandle);

        [DllImport("rstrtmgr.dll", CharSet = CharSet.Unicode)]
        private static extern int RmRegisterResources(uint pSessionHandle, uint nFiles, string[] rgsFilenames,
            uint nApplications, RM_UNIQUE_PROCESS[] rgApplications, uint nServices, string[] rgsServiceNames);

        [DllImport("rstrtmgr.dll")]
        private static extern int RmGetList(uint dwSessionHandle, out uint pnProcInfoNeeded, ref uint pnProcInfo,
            [In, Out] RM_PROCESS_INFO[] rgAffectedApps, ref uint lpdwRebootReasons);
    }
}
