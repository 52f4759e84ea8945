using System.Runtime.InteropServices;
using System.Security.AccessControl;
using System.IO;

namespace SelroLia.DOCs.FileServerClient
{
	abstract class FileCopier
    {
		/// <summary>
		/// Tells callers whether copies from this copier may share data with the source.
		/// </summary>
		public abstract bool HardLinkSupported { get; }
		public FileInfo CopyFile(string sourceFileName, string destFileName)
		{
			return CopyFile(sourceFileName, destFileName, false);
		}

		/// <summary>
		/// force skips the hard link and always makes an independent copy; the copy keeps the
		/// source's UTC creation and write times.
		/// </summary>
		public FileInfo CopyFile(string sourceFileName, string destFileName, bool force)
		{
			FileInfo sourceFile = new FileInfo(sourceFileName);
			bool sourceFileReadOnly = sourceFile.IsReadOnly;

			FileInfo destFile = new FileInfo(destFileName);
			if (destFile.Exists)
			{
                // A read-only file cannot be deleted, and neither the hard link nor File.Copy
                // without overwrite will replace an existing file.
                destFile.IsReadOnly = false;
                destFile.Delete();
			}

			Copy(sourceFileName, destFileName, force);

            // The FileInfo cached its state before the copy, when the file was deleted or absent,
            // so it must be reread.
            destFile.Refresh();
			// For a hard link this flag is the source's own, since both names share the same
			// attributes.
			bool destFileReadOnly = destFile.IsReadOnly;

			// Временно делаем её НЕтолько-для-чтения, чтобы установить требуемую дату.
			destFile.IsReadOnly = false;
			
			// Дата создания и изменения новой копии файла должны соответствовать таковым
			// исходного файла.
			destFile.CreationTimeUtc = sourceFile.CreationTimeUtc;
			destFile.LastWriteTimeUtc = sourceFile.LastWriteTimeUtc;

			// Возвращаем флаг "только для чтения" соответственно исходным состояниям файлов.
			destFile.IsReadOnly = destFileReadOnly;
			// With a hard link both names share one file, so clearing the copy's read-only flag
			// above also cleared the source's; this puts the source's flag back.
			sourceFile.IsReadOnly = sourceFileReadOnly;

			return destFile;
		}

        abstract protected void Copy(string sourceFileName, string destFileName, bool force);
    }

	class FAT32FileCopier : FileCopier
	{
		public FAT32FileCopier()
		{
		}
		override protected void Copy(string sourceFileName, string destFileName, bool force)
		{
			File.Copy(sourceFileName, destFileName);
		}

		public override bool HardLinkSupported { get { return false; } }

	}

	class NTFSFileCopier : FileCopier
	{
		/// <summary>
		/// Метод, вызывающий встроенный в ОС механизм создания жесткой ссылки для копирования неизменяемых
		/// файлов справочников.
		/// </summary>
		/// <param name="fileName">Новый файл</param>
		/// <param name="existingFileName">Имя исходного файла </param>
		/// <param name="reserved">Зарезервировано, передаётся 0</param>
		/// <returns>Если отлично от нуля - выполнено успешно, иначе - провал (например, на недостаточность прав на директорию
		/// и т.п.)</returns>
		[DllImport("Kernel32.dll", EntryPoint = "CreateHardLink")]
		static extern int CreateHardLink(
			string fileName,
			string existingFileName,
			int reserved
			);

		public NTFSFileCopier()
		{
		}

		/// <summary>
		/// Копирование на NTFS. Предварительно производится попытка осуществить копирование с использованием
		/// встроенного в ОС механизма создания жесткой ссылки, и если наличие такой исключено (например, из-за прав доступа,
		/// переключения пользователя на свою сессию), используется копирование стандартными средствами .NET Framework.
		/// </summary>
		/// <param name="sourceFileName">Имя файла для копирования</param>
		/// <param name="destFileName">Имя файла, в который происходит копирование</param>
		override protected void Copy(string sourceFileName, string destFileName, bool force)
		{
            // Копирование выбранных файлов средствами файловой системы (для экономии времени и памяти).
			// Файл, создаваемый по ссылке, не может иметь атрибут "только-чтение"; если этот атрибут
			// уже установлен, то Windows сообщит об ошибке доступа к директории (попытка записи файла) 
			// и скопирует файл обычным способом.
			if (force || CreateHardLink(destFileName, sourceFileName, 0) == 0)
			{
				// Reached when force is set or CreateHardLink returned zero, meaning it failed.
				File.Copy(sourceFileName, destFileName);
			}
		}

		public override bool HardLinkSupported { get { return true; } }

	}
}
