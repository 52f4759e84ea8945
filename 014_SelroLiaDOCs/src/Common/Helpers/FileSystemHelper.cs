/*
 * Cleans file names and entity-encoded text, deletes files and directories with one retry, and
 * creates, detects or replaces Windows symbolic links. The static constructor fills two lookup
 * tables that the name and entity replacement methods read. The delete methods force a garbage
 * collection before a single retry. The link methods call kernel32: detection opens the link
 * itself and reads its reparse data, while creation clears any existing entry at the link path and
 * passes absolute paths.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using Microsoft.Win32.SafeHandles;

namespace SelroLia.DOCs.Common.Helpers
{
	public static class FileSystemHelper
	{
		static FileSystemHelper()
		{
			// The separators, colon, star and question mark are not in Path.GetInvalidPathChars,
			// so they are added here; that way a single name cannot add directories, a drive or
			// wildcards.
			var invalid = new List<char> { '/', '\\', ':', '*', '?' };
			invalid.AddRange(Path.GetInvalidPathChars());
			_invalidPathChars = invalid.ToArray();


			_xhtmlSpecialChars = new Dictionary<string, string>
			{
				{ "&nbsp;", " " },
				{ "&ndash;", "-" },
				{ "&mdash;", "—" },
				{ "&laquo;", "«" },
				{ "&raquo;", "»" },
				{ "&deg;", "°" },
				{ "&dollar;", "$" },
				{ "&commat;", "@" },
				{ "&lbbrk;", "❲" },
				{ "&rbbrk;", "❳" },

				{ "&excl;", "!" },
				{ "&num;", "#" },
				{ "&percnt;", "%" },
				{ "&amp;", "&" },
				{ "&lpar;", "(" },
				{ "&rpar;", ")" },
				{ "&ast;", "*" },
				{ "&comma;", "," },
				{ "&period;", "." },
				{ "&sol;", "/" },
				{ "&colon;", ":" },
				{ "&semi;", ";" },
				{ "&quest;", "?" },
				{ "&bsol;", "\\" },
				{ "&lbrack;", "[" },
				{ "&rbrack;", "]" },
				{ "&Hat;", "^" },
				{ "&lowbar;", "_" },
				{ "&grave;", "`" },
				{ "&vert;", "|" },
				{ "&lbrace;", "{" },
				{ "&rbrace;", "}" },
				{ "&tilde;", "~" },
				{ "&circ;", "ˆ" },
				{ "&quot;", "\"" },
				{ "&lsaquo;", "‹" },
				{ "&rsaquo;", "›" },

				{ "&plus;", "+" },
				{ "&minus;", "−" },
				{ "&times;", "×" },
				{ "&divide;", "÷" },
				{ "&equals;", "=" },
				{ "&ne;", "≠" },
				{ "&plusmn;", "±" },
				{ "&not;", "¬" },
				{ "&lt;", "<" },
				{ "&gt;", ">" },
				{ "&sup1;", "¹" },
				{ "&sup2;", "²" },
				{ "&sup3;", "³" },
				{ "&compfn;", "∘" },
				{ "&radic;", "√" },
			};
		}

		/// <summary>
		/// Each listed character becomes an underscore, e.g. "a/b:c?" gives "a_b_c_". With trimDot,
		/// dots go too, so "report.v2.docx" gives "report_v2_docx" and the extension is lost; pass
		/// false to keep it.
		/// </summary>
		public static string ReplaceInvalidChars(string fileName, bool trimDot = true)
		{
			foreach (var invalidChar in _invalidPathChars)
			{
				if (fileName.Contains(invalidChar))
					fileName = fileName.Replace(invalidChar, '_');
			}

			if (trimDot && fileName.Contains('.'))
				fileName = fileName.Replace('.', '_');

			return fileName;
		}

		/// <summary>
		/// Keys are replaced one at a time on the already updated string, so a result can match a
		/// later key: "&amp;amp;lt;" becomes "&amp;lt;" and then "&lt;" if "&amp;lt;" is visited
		/// afterwards. Numeric entities and names missing from the table stay unchanged.
		/// </summary>
		public static string ReplaceXhtmlSpecialChars(string content)
		{
			foreach (var kv in _xhtmlSpecialChars)
			{
				if (content.Contains(kv.Key))
					content = content.Replace(kv.Key, kv.Value);
			}

			return content;
		}

		private static readonly char[] _invalidPathChars;

		private static readonly Dictionary<string, string> _xhtmlSpecialChars;

		#region Для возможности удаления файлов, открытых другими процессами без ошибки
		public static void DeleteFile(FileInfo fileInfo)
		{
			try
			{
				fileInfo.Delete();
			}
			// Проверяем на IOException, тк файл может быть заблокирован другими службами, например Thumbs.db
			catch (IOException)
			{
				// Finalizing unreferenced objects in this process releases file handles they still
				// hold. The delete is retried only once, and a second IOException reaches the
				// caller.
				GC.Collect();
				GC.WaitForPendingFinalizers();
				fileInfo.Delete();
			}
		}
		public static void DeleteDirectoryRecursively(DirectoryInfo directoryInfo)
		{
			DeleteDirectory(directoryInfo, true);
		}

		public static void DeleteDirectory(DirectoryInfo directoryInfo)
		{
			DeleteDirectory(directoryInfo, false);
		}

		// Проверяем на IOException, тк директория может стать заблокированной другими процессами
		private static void DeleteDirectory(DirectoryInfo directoryInfo, bool recursive)
		{
			try
			{
				directoryInfo.Delete(recursive);
			}
			catch (IOException)
			{
				// This is the same single retry as DeleteFile. With recursive false, a non-empty
				// directory still fails on the retry.
				GC.Collect();
				GC.WaitForPendingFinalizers();
				directoryInfo.Delete(recursive); 
			}
		}
		#endregion

		#region Для поддержки символических ссылок

		private const int SYMBOLIC_LINK_FLAG_FILE = 0x0;
		private const int SYMBOLIC_LINK_FLAG_DIRECTORY = 0x1;
		private const int SYMBOLIC_LINK_FLAG_ALLOW_UNPRIVILEGED_CREATE = 0x2;

		private const int FSCTL_GET_REPARSE_POINT = 0x000900A8;
		private const int FILE_FLAG_OPEN_REPARSE_POINT = 0x00200000;
		private const int FILE_FLAG_BACKUP_SEMANTICS = 0x02000000;
		private const int IO_REPARSE_TAG_SYMLINK = unchecked((int)0xA000000C);
		private const int MAXIMUM_REPARSE_DATA_BUFFER_SIZE = 16384;

		/// <summary>
		/// File.Copy reads through the link, so the temporary file in the same directory holds the
		/// target's contents. Deleting the path then removes only the link, and the move puts the
		/// copy under the original name. If the copy fails, the link stays in place.
		/// </summary>
		public static void ReplaceSymbolicLinkWithFileCopy(string filePath)
		{
			var tempName = Path.Combine(Path.GetDirectoryName(filePath), Path.GetFileName(Path.GetRandomFileName()));
			File.Copy(filePath, tempName);
			File.Delete(filePath);
			File.Move(tempName, filePath);
		}

		/// <summary>
		/// Returns false for missing paths and for directories, since File.Exists is false for
		/// both, and also for reparse points of other kinds. The attribute test avoids opening a
		/// handle for ordinary files.
		/// </summary>
		public static bool IsSymbolicLink(string localPath)
		{
			if (string.IsNullOrEmpty(localPath) || !File.Exists(localPath))
				return false;

			if ((File.GetAttributes(localPath) & FileAttributes.ReparsePoint) != FileAttributes.ReparsePoint)
				return false;

			using (var fileHandle = CreateFileHandle(localPath))
			{
				var reparsePointBuffer = new byte[MAXIMUM_REPARSE_DATA_BUFFER_SIZE];
				if (!DeviceIoControl(fileHandle, FSCTL_GET_REPARSE_POINT,
					IntPtr.Zero, 0, reparsePointBuffer, reparsePointBuffer.Length, out _, IntPtr.Zero))
					return false;

				return BitConverter.ToInt32(reparsePointBuffer, 0) == IO_REPARSE_TAG_SYMLINK; // 0 = Symlink tag position in the reparse point buffer
			}
		}

		/// <summary>
		/// A directory target gives flags 0x1 | 0x2 = 0x3, and a file target gives 0x2. An existing
		/// file or empty directory at linkPath is removed first, while a non-empty directory makes
		/// DeleteExisting throw IOException.
		/// </summary>
		public static void CreateSymbolicLink(string linkPath, string targetPath)
		{
			if (!File.Exists(targetPath) && !Directory.Exists(targetPath))
				throw new FileNotFoundException("Target not found", targetPath);

			var flags = (Directory.Exists(targetPath) ? SYMBOLIC_LINK_FLAG_DIRECTORY : SYMBOLIC_LINK_FLAG_FILE);

			flags |= SYMBOLIC_LINK_FLAG_ALLOW_UNPRIVILEGED_CREATE;

			if (File.Exists(linkPath) || Directory.Exists(linkPath))
				DeleteExisting(linkPath);

			if (!CreateSymbolicLinkInternal(linkPath, targetPath, flags))
			{
				var error = Marshal.GetLastWin32Error();
				throw new Win32Exception(error, $"Failed to create symbolic link. Error code: {error}");
			}
		}

		/// <summary>
		/// The handle opens the reparse point itself rather than its target. An invalid handle is
		/// turned into an IOException, so callers only ever receive an open handle.
		/// </summary>
		private static SafeFileHandle CreateFileHandle(string localPath)
		{
			var result = CreateFile(localPath,
				FileAccess.Read,
				FileShare.Read,
				IntPtr.Zero,
				FileMode.Open,
				FILE_FLAG_BACKUP_SEMANTICS | FILE_FLAG_OPEN_REPARSE_POINT, // Flags for reading links
				IntPtr.Zero);

			if (result.IsInvalid)
			{
				result.Dispose();
				throw new IOException($"Failed to create file handle for path: {localPath}");
			}

			return result;
		}

		private static void DeleteExisting(string path)
		{
			try
			{
				if (File.Exists(path))
					File.Delete(path);
				else if (Directory.Exists(path))
					Directory.Delete(path);
			}
			catch (Exception ex)
			{
				throw new IOException("Could not delete existing file/directory", ex);
			}
		}

		/// <summary>
		/// Both paths are resolved against the current directory, not the link's folder, and the
		/// link stores the absolute target path.
		/// </summary>
		private static bool CreateSymbolicLinkInternal(string linkPath, string targetPath, int flags)
		{
			var fullLinkPath = Path.GetFullPath(linkPath);
			var fullTargetPath = Path.GetFullPath(targetPath);

			return CreateSymbolicLink(fullLinkPath, fullTargetPath, flags);
		}

		[DllImport("kernel32.dll", EntryPoint = "CreateSymbolicLink", CharSet = CharSet.Unicode)]
		private static extern bool CreateSymbolicLink(string lpSymlinkFileName, string lpTargetFileName, int dwFlags);

		[DllImport("kernel32.dll", EntryPoint = "CreateFile", CharSet = CharSet.Unicode, SetLastError = true)]
		private static extern SafeFileHandle CreateFile(string lpFileName, FileAccess dwDesiredAccess, FileShare dwShareMode, IntPtr lpSecurityAttributes, FileMode dwCreationDisposition, int dwFlagsAndAttributes, IntPtr hTemplateFile);

		[DllImport("kernel32.dll", EntryPoint = "DeviceIoControl", CharSet = CharSet.Unicode, SetLastError = true)]
		private static extern bool DeviceIoControl(
			SafeFileHandle hDevice,
			int dwIoControlCode,
			IntPtr lpInBuffer,
			int nInBufferSize,
			[Out] byte[] lpOutBuffer,
			int nOutBufferSize,
			out uint lpBytesReturned,
			IntPtr lpOverlapped);

		#endregion
	}
}
