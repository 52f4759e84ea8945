/*
 * Declares the Windows shlwapi.dll StrCmpLogicalW import, which compares two Unicode strings with
 * runs of digits compared as numbers.
 */
using System;
using System.Runtime.InteropServices;

namespace SelroLia.DOCs.Common.Comparers
{
	// https://msdn.microsoft.com/en-us/library/windows/desktop/bb759919(v=vs.85).aspx
	internal static class SafeNativeMethods
	{
		[DllImport( "shlwapi.dll", CharSet = CharSet.Unicode )]
		public static extern Int32 StrCmpLogicalW( String psz1, String psz2 );
	}
}
