using System;
using System.Diagnostics;

namespace SelroLia.DOCs.Model.FilePreview.DocumentSharing
{
	/// <summary>
	/// Контекст файла
	/// </summary>
	public class FileContext
	{
		public DateTime LastModificationTime { get; set; } = DateTime.MaxValue;
		/// <summary>
		/// Путь к файлу, который нужно открыть
		/// </summary>
		public string PathName { get; set; }
		/// <summary>
		/// Имя виртуальной сборки
		/// </summary>
		public Guid VirtualAssembly { get; set; }
		/// <summary>
		/// Контекст для перехвата в команде OpenFile (PreviewHelper.OpenFileSharing)
		/// </summary>
		public object Context { get; set; }
		/// <summary>
		/// Если файл открывают только для просмотра
		/// </summary>
		public bool ReadOnly { get; set; }
		/// <summary>
		/// Инстанс, к которому привязан файл
		/// </summary>
		public Guid LinkedInstanceGuid { get; set; }

		/// <summary>
		/// A description with a non-empty LinkedInstanceGuid on either side never equals another,
		/// not even itself through Equals.
		/// </summary>
		public override bool Equals(object obj)
		{
			var item = obj as FileContext;

			if (ReferenceEquals(null, item) || LinkedInstanceGuid != Guid.Empty || item.LinkedInstanceGuid != Guid.Empty)
			{
				return false;
			}
			else
			{
				var result = ReadOnly == item.ReadOnly;
				result = result && LastModificationTime == item.LastModificationTime;
				result = result && ((Context == item.Context) || ((Context != null) && Context.Equals(item.Context)));

				if (!result)
					return result;

				// Without a virtual assembly the path identifies the file, case-insensitively;
				// with one, the assembly id alone decides and the path is ignored.
				if (VirtualAssembly == Guid.Empty)
				{
					result = result && item.VirtualAssembly == Guid.Empty;
					result = result && string.Compare(PathName, item.PathName, StringComparison.OrdinalIgnoreCase) == 0;
				}
				else
				{
					result = result && VirtualAssembly == item.VirtualAssembly;
				}

				Debug.WriteLineIf(result, "EQUAL CONTEXT " + PathName);
				return result;
			}
		}

		public override int GetHashCode()
		{
			// Hashes the same key Equals compares, so equal descriptions share a hash.
			return VirtualAssembly == Guid.Empty
				? StringComparer.OrdinalIgnoreCase.GetHashCode(PathName ?? string.Empty)
				: VirtualAssembly.GetHashCode();
		}

		public static bool operator ==(FileContext x, FileContext y)
		{
			// object.Equals returns true for the same reference or two nulls before calling
			// Equals, so x == x holds even when linked.
			return Equals(x, y);
		}

		public static bool operator !=(FileContext x, FileContext y)
		{
			return !Equals(x, y);
		}
	}
}
