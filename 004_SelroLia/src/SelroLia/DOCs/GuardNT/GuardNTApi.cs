using System;
using System.Runtime.InteropServices;

namespace SelroLia.DOCs.GuardNT;

internal static class GuardNTApi
{
    [DllImport("kernel32.dll", CharSet = CharSet.Auto)]
    private static extern nint GetModuleHandle(string lpModuleName);

    [DllImport("kernel32", CharSet = CharSet.Ansi, ExactSpelling = true, SetLastError = true)]
    private static extern nint GetProcAddress(nint hModule, string procName);

    public static uint GetCurrentAccessLevel()
    {
        // guard.dll must already be loaded in this process, because GetModuleHandle only finds
        // modules that are loaded and never loads one.
        if (Marshal.GetDelegateForFunctionPointer<GuardGetCurrentGrifDelegate>(
                GetProcAddress(GetModuleHandle("guard.dll"), "GuardGetCurrentGrif")).Invoke(IntPtr.Zero,
                out uint currentGrif, out uint maxGrif))
        {
            return currentGrif;
        }

        // A driver failure returns 0, the same value the caller sees for a reported level of zero.
        return 0;
    }

    /// <summary>
    /// This must match the native export's signature. maxGrif is filled in but never used.
    /// </summary>
    private delegate bool GuardGetCurrentGrifDelegate(nint handle, out uint currentGrif,
        out uint maxGrif);
}
