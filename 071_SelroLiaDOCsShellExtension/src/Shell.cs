/*
 * Starts processes and asks the Windows shell for file icons and type names. The Execute overloads
 * and CreateProcess build the same ProcessStartInfo with shell execution off, apply optional
 * KEY|VALUE environment entries through SetVariables, and differ in whether they wait, capture
 * standard output or hand back the process. The icon methods call SHGetFileInfo, copy the returned
 * icon into a managed Icon and destroy the native handle, returning null when the call fails.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Security.Permissions;
using System.Text;
using SelroLia.DOCs.Common;

namespace SelroLia.DOCs.ShellExtension
{
	public static class Shell
	{
		[DllImport("shell32.dll", SetLastError = true)]
		private static extern IntPtr ShellExecute(IntPtr hwnd, string lpOperation, string lpFile,
												  string lpParameters, string lpDirectory, int nShowCmd);

		#region API

		[Flags]
		private enum FileAttribute : uint
		{
			FILE_ATTRIBUTE_DIRECTORY = 0x00000010,
			FILE_ATTRIBUTE_NORMAL = 0x00000080,
		}

		private struct SHFILEINFO
		{
			public IntPtr hIcon;
			public int iIcon;
			public uint dwAttributes;
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
			public string szDisplayName;
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 80)]
			public string szTypeName;
		}

		[Flags]
		private enum SHGFI : uint
		{
			SHGFI_ICON = 0x000000100,     // get icon
			SHGFI_DISPLAYNAME = 0x000000200,     // get display name
			SHGFI_TYPENAME = 0x000000400,     // get type name
			SHGFI_ATTRIBUTES = 0x000000800,     // get attributes
			SHGFI_ICONLOCATION = 0x000001000,     // get icon location
			SHGFI_EXETYPE = 0x000002000,     // return exe type
			SHGFI_SYSICONINDEX = 0x000004000,     // get system icon index
			SHGFI_LINKOVERLAY = 0x000008000,     // put a link overlay on icon
			SHGFI_SELECTED = 0x000010000,     // show icon in selected state
			SHGFI_ATTR_SPECIFIED = 0x000020000,     // get only specified attributes
			SHGFI_LARGEICON = 0x000000000,     // get large icon
			SHGFI_SMALLICON = 0x000000001,     // get small icon
			SHGFI_OPENICON = 0x000000002,     // get open icon
			SHGFI_SHELLICONSIZE = 0x000000004,     // get shell size icon
			SHGFI_PIdL = 0x000000008,     // pszPath is a pidl
			SHGFI_USEFILEATTRIBUTES = 0x000000010,     // use passed dwFileAttribute
			SHGFI_ADDOVERLAYS = 0x000000020,     // apply the appropriate overlays
			SHGFI_OVERLAYINDEX = 0x000000040      // Get the index of the overlay in the upper 8 bits of the iIcon 
		}
		#endregion

		#region SetVariables
		/// <summary>
		/// Each entry is split at the bar into key and value; entries with an empty key are skipped
		/// and a repeated key keeps its last value. A null start info or an empty list leaves the
		/// environment as it is.
		/// </summary>
		private static void SetVariables(this ProcessStartInfo startInfo, params string[] envVariables)
		{
			if (startInfo == null || envVariables == null || envVariables.Length == 0)
				return;

			for (var i = 0; i < envVariables.Length; i++)
			{
				// ключ
				var key = StringsHelper.ExtractFrom(envVariables[i], String.Empty, "|");

				// значение
				var value = StringsHelper.ExtractFrom(envVariables[i], "|", String.Empty);

				if (!String.IsNullOrEmpty(key))
					startInfo.EnvironmentVariables[key] = value;
			}
		}
		#endregion

		#region Execute
		/// <summary>
		/// Blocks until the process exits and returns true whatever the exit code; false means
		/// starting or waiting threw, for example when the file cannot be found.
		/// </summary>
		public static bool Execute(string filePath, string parameters, bool hidden = false,
			ProcessWindowStyle windowStyle = ProcessWindowStyle.Normal,
			params string[] envVariables)
		{
			try
			{
				var process = new Process
				{
					StartInfo =
					{
						FileName = filePath,
						Arguments = parameters,
						UseShellExecute = false,
						RedirectStandardOutput = false,
						CreateNoWindow = hidden,
						WindowStyle = windowStyle
					}
				};

				SetVariables(process.StartInfo, envVariables);
				process.Start();
				process.WaitForExit();
				process.Close();
				return true;
			}
			catch { return false; }
		}
		public static bool Execute(string filePath, string parameters, out StringBuilder output, bool hidden = false,
			ProcessWindowStyle windowStyle = ProcessWindowStyle.Normal,
			params string[] envVariables)
		{
			output = new StringBuilder();
			// The out parameter is copied to a local because anonymous methods cannot capture out
			// parameters; both refer to one builder, so on failure the caller still gets whatever
			// was read.
			var sb = output;
			try
			{
				var process = new Process
				{
					StartInfo =
					{
						FileName = filePath,
						Arguments = parameters,
						UseShellExecute = false,
						RedirectStandardOutput = true,
						CreateNoWindow = hidden,
						WindowStyle = windowStyle
					}
				};

				SetVariables(process.StartInfo, envVariables);
				process.OutputDataReceived += delegate(object s, DataReceivedEventArgs e)
											  {
												  // A null line marks the end of the stream, so only
												  // real lines are appended, each followed by a
												  // newline.
												  if (e.Data == null)
													  return;

												  sb.Append(e.Data);
												  sb.AppendLine();
											  };
				process.Start();
				// Asynchronous reading can only begin after Start, and it begins before
				// WaitForExit so the child cannot stall on a full output pipe.
				process.BeginOutputReadLine();
				process.WaitForExit();
				process.Close();
				return true;
			}
			catch { return false; }
		}
		/// <summary>
		/// Returns without waiting; with start false the process is only configured and the caller
		/// must start it. The caller owns and disposes the result, which is null if creating or
		/// starting threw.
		/// </summary>
		public static Process CreateProcess(string filePath, string parameters, bool hidden = false, bool start = true,
			ProcessWindowStyle windowStyle = ProcessWindowStyle.Normal,
			params string[] envVariables)
		{
			try
			{
				var process = new Process
				{
					StartInfo =
					{
						FileName = filePath,
						Arguments = parameters,
						UseShellExecute = false,
						RedirectStandardOutput = false,
						CreateNoWindow = hidden,
						WindowStyle = windowStyle
					}
				};

				SetVariables(process.StartInfo, envVariables);
				if (start)
					process.Start();

				return process;
			}
			catch { return null; }
		}
		#endregion

		[Obsolete("Use System.Diagnostics.Process.Start")]
		public static bool Execute(ShellExecuteOperation operation, string filePath, string parameters, ShellShowWindowState show)
		{
			// The enum member's name is passed as the verb; ShellExecute returns a value above 32
			// on success, so smaller values count as failure.
			return ShellExecute(IntPtr.Zero, operation.ToString(), filePath, parameters, null, (int)show).ToInt32() > 32;
		}

		[SecurityPermission(SecurityAction.LinkDemand, Flags = SecurityPermissionFlag.UnmanagedCode)]
		public static Icon ExtractSmallIconByExtension(string fileExtension)
		{
			var shinfo = new SHFILEINFO();
			// With USEFILEATTRIBUTES the shell does not touch the disk and picks the icon from the
			// pattern and the normal-file attribute alone.
			if (SHGetFileInfo(ValidateFileExtension(fileExtension), FileAttribute.FILE_ATTRIBUTE_NORMAL, ref shinfo,
							  (uint) Marshal.SizeOf(shinfo), SHGFI.SHGFI_ICON | SHGFI.SHGFI_SMALLICON | SHGFI.SHGFI_USEFILEATTRIBUTES)
				== IntPtr.Zero)
				return null;

			// Icon.FromHandle does not take ownership, so a clone is kept and the native handle is
			// destroyed explicitly.
			var icon = Icon.FromHandle(shinfo.hIcon);
			var bmp = icon.Clone() as Icon;

			DestroyIcon(shinfo.hIcon);
			icon.Dispose();
			return bmp;
		}

		[SecurityPermission(SecurityAction.LinkDemand, Flags = SecurityPermissionFlag.UnmanagedCode)]
		public static Icon ExtractLargeIconByExtension(string fileExtension)
		{
			var shinfo = new SHFILEINFO();
			// SHGFI_LARGEICON is zero, so leaving out SMALLICON requests the large icon.
			if (SHGetFileInfo(ValidateFileExtension(fileExtension), FileAttribute.FILE_ATTRIBUTE_NORMAL, ref shinfo,
							  (uint) Marshal.SizeOf(shinfo),
							  SHGFI.SHGFI_ICON | SHGFI.SHGFI_USEFILEATTRIBUTES) == IntPtr.Zero)
				return null;
			
			var icon = Icon.FromHandle(shinfo.hIcon);
			var bmp = icon.Clone() as Icon;

			DestroyIcon(shinfo.hIcon);
			icon.Dispose();
			return bmp;
		}

		[SecurityPermission(SecurityAction.LinkDemand, Flags = SecurityPermissionFlag.UnmanagedCode)]
		public static Icon ExtractSmallIconForDirectory()
		{
			var shinfo = new SHFILEINFO();
			// Only the directory attribute decides the icon here, because USEFILEATTRIBUTES keeps
			// the shell from looking up the name.
			if (SHGetFileInfo("folder", FileAttribute.FILE_ATTRIBUTE_DIRECTORY, ref shinfo, (uint) Marshal.SizeOf(shinfo),
							  SHGFI.SHGFI_ICON | SHGFI.SHGFI_SMALLICON | SHGFI.SHGFI_USEFILEATTRIBUTES) ==
				IntPtr.Zero)
				return null;

			var icon = Icon.FromHandle(shinfo.hIcon);
			var bmp = icon.Clone() as Icon;

			DestroyIcon(shinfo.hIcon);
			icon.Dispose();
			return bmp;
		}

		[SecurityPermission(SecurityAction.LinkDemand, Flags = SecurityPermissionFlag.UnmanagedCode)]
		public static Icon ExtractLargeIconForDirectory()
		{
			var shinfo = new SHFILEINFO();
			if (SHGetFileInfo("folder", FileAttribute.FILE_ATTRIBUTE_DIRECTORY, ref shinfo, (uint) Marshal.SizeOf(shinfo),
							  SHGFI.SHGFI_ICON | SHGFI.SHGFI_USEFILEATTRIBUTES) ==
				IntPtr.Zero)
				return null;
			
			var icon = Icon.FromHandle(shinfo.hIcon);
			var bmp = icon.Clone() as Icon;

			DestroyIcon(shinfo.hIcon);
			icon.Dispose();
			return bmp;
		}

		public static Icon ExtractSmallIconByFile(string path)
		{
			var shinfo = new SHFILEINFO();
			// Without USEFILEATTRIBUTES the shell inspects the actual path, so the file must exist
			// and may yield an icon specific to that file.
			if (SHGetFileInfo(path, 0, ref shinfo, (uint)Marshal.SizeOf(shinfo),
							  SHGFI.SHGFI_ICON | SHGFI.SHGFI_SMALLICON) ==
				IntPtr.Zero)
				return null;

			var icon = Icon.FromHandle(shinfo.hIcon);
			var bmp = icon.Clone() as Icon;

			DestroyIcon(shinfo.hIcon);
			icon.Dispose();
			return bmp;
		}
		public static string GetFileTypeName(string fileName)
		{
			var shinfo = new SHFILEINFO();
			// The type name is read from szTypeName after the call; with USEFILEATTRIBUTES the
			// file need not exist.
			SHGetFileInfo(fileName, 0, ref shinfo, (uint)Marshal.SizeOf(shinfo),
							 SHGFI.SHGFI_TYPENAME | SHGFI.SHGFI_USEFILEATTRIBUTES);
			return shinfo.szTypeName;
		}

		[DllImport("shell32.dll")]
		static extern IntPtr SHGetFileInfo(
			string pszPath, FileAttribute dwFileAttributes, ref SHFILEINFO psfi,
			uint cbSizeFileInfo, SHGFI uFlags);

		[DllImport("user32.dll")]
		static extern bool DestroyIcon(IntPtr hIcon);

		private static string ValidateFileExtension(string fileExtension)
		{
			if (fileExtension == null)
				throw new ArgumentNullException("fileExtension");

			// A bare extension is prefixed, so "txt" becomes "*.TXT", while input already
			// containing "*." is only upper-cased; null throws.
			return fileExtension.IndexOf("*.") < 0 ? string.Format("*.{0}", fileExtension.ToUpper()) : fileExtension.ToUpper();
		}
	}
}
