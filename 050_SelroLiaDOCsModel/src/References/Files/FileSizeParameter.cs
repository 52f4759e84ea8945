/*
 * Computes a read-only size for an entry in the file reference. For a file checked out by the
 * current user, it is the length of the local copy on disk. For a folder, it is the sum of its
 * children's sizes. Otherwise it is the size last received from the server. SetServerValue stores
 * that server size in _size, and UpdateFromFile compares it with the freshly computed size,
 * marking the parameter modified when they differ.
 */
using System;
using System.IO;

using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.Model.References.Files
{
	public class FileSizeParameter : Parameter
	{
		#region Поля

		/// <summary>
		/// Size taken from the server or by the last UpdateFromFile; GetInt64 returns it when no
		/// local or folder size applies.
		/// </summary>
		private long _size;

		#endregion

		#region Конструкторы

		/// <summary>
		/// Конструктор параметра объекта справочника файлов
		/// </summary>
		/// <param name="owner">Коллекция параметров объекта справочника файлов</param>
		/// <param name="info">Информация о параметре из структуры объекта справочника файлов</param>
		internal FileSizeParameter(ParameterCollection owner, ParameterInfo info)
			: base(owner, info)
		{
		}

		#endregion

		public override bool IsNull
		{
			get
			{
				// Всегда не пустой. Так как размер всегда считается.
				return false;
			}
		}

		public override bool IsReadOnly
		{
			get
			{
				// Всегда только для чтения.
				return true;
			}
		}

		/// <summary>
		/// Возвращает признак изменения файла на диске.
		/// </summary>
		internal bool IsFileModified
		{
			get
			{
				return _size != GetInt64();
			}
		}

		private FileReferenceObject ReferenceObject
		{
			get
			{
				// The cast assumes the owner collection belongs to a FileReferenceObject; any
				// other owner throws InvalidCastException.
				return (FileReferenceObject)((ReferenceObjectParameters)Owner).Object;
			}
		}

		/// <summary>
		/// A file not checked out by the current user, or with an empty or missing local path,
		/// falls through to _size.
		/// </summary>
		public override long GetInt64()
		{
			if (this.ReferenceObject.IsFile)
			{
				if (this.ReferenceObject.IsCheckedOutByCurrentUser)
				{
					string localPath = this.ReferenceObject.LocalPath;

					if (!String.IsNullOrEmpty(localPath))
					{
						FileInfo fileInfo = new FileInfo(localPath);

						if (fileInfo.Exists)
						{
							return fileInfo.Length;
						}
					}
				}
			}
			else if (this.ReferenceObject.IsFolder)
			{
				if (!this.ReferenceObject.HasChildren)
				{
					return 0;
				}

				long result = 0;

				ReferenceObjectCollection<FileReferenceObject> children = this.ReferenceObject.Children;
				if (children.State != LoadState.Loaded)
				{
					children.RecursiveLoad();
				}

				foreach (FileReferenceObject fileObject in children)
				{
					// Each child folder sums its own children, so the result covers the whole
					// subtree.
					long fileSize = fileObject.SizeParameter.GetInt64();

					result += fileSize;
				}

				return result;
			}

			return _size;
		}

		protected override object GetValue()
		{
			return GetInt64();
		}

		protected override void SetValue(object value)
		{
			throw new NotSupportedException();
		}

		protected override object GetServerValue()
		{
			return GetInt64();
		}

		protected override void SetServerValue(object value)
		{
			// A null or a boxed value that is not a long, such as an int, becomes 0.
			_size = value as long? ?? 0;
		}

		protected override object GetEmptyValue()
		{
			return 0;
		}

		internal void UpdateFromFile()
		{
			long size = GetInt64();

			if (_size != size)
			{
				_size = size;
				SetModified(true);
			}
		}

		public override string ToString()
		{
			long size = GetInt64();

			// An empty folder, with size 0, shows as empty text rather than "0".
			if (size <= 0)
			{
				return String.Empty;
			}

			return size.ToString();
		}

		public override TypeCode GetTypeCode()
		{
			return TypeCode.Int64;
		}
	}
}
