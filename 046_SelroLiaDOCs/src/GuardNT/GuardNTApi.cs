/*
 * Reads the current access level from the native guard.dll export GuardGetCurrentGrif, bound at
 * runtime through GetModuleHandle and GetProcAddress, and returns 0 when that call reports
 * failure.
 */
using System;
using System.Runtime.InteropServices;

namespace SelroLia.DOCs.GuardNT
{
    internal static class GuardNTApi
	{
		[DllImport("kernel32.dll", CharSet = CharSet.Auto)]
		private static extern IntPtr GetModuleHandle(string lpModuleName);

		[DllImport("kernel32", CharSet = CharSet.Ansi, ExactSpelling = true, SetLastError = true)]
		private static extern IntPtr GetProcAddress(IntPtr hModule, string procName);

        public static uint GetCurrentAccessLevel()
		{
			GuardGetCurrentGrifDelegate guardGetCurrentGrifDelegate = 
				(GuardGetCurrentGrifDelegate)Marshal.GetDelegateForFunctionPointer(GetProcAddress(GetModuleHandle("guard.dll"), "GuardGetCurrentGrif"), typeof(GuardGetCurrentGrifDelegate));
			if (guardGetCurrentGrifDelegate(IntPtr.Zero, out uint currentGrif, out uint _))
			{
				return currentGrif;
			}
			return 0;
        }

        /// <summary>
        /// Must match the native export's signature exactly, because the delegate is built straight
        /// from a raw function pointer.
        /// </summary>
        private delegate bool GuardGetCurrentGrifDelegate(IntPtr handle, out uint currentGrif, out uint maxGrif);
    }
}
