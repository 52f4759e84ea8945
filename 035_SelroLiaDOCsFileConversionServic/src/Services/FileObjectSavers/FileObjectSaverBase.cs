using System;
using System.IO;
using System.Linq;
using SelroLia.DOCs.FileConversionService.Properties;
using SelroLia.DOCs.Model.Desktop;
using SelroLia.DOCs.Model.References.Files;
using SelroLia.DOCs.RPC.Exceptions;

namespace SelroLia.DOCs.FileConversionService.Services.FileObjectSavers
{
    using Resources = SelroLia.DOCs.FileConversionService.Properties.Resources;
	/// <summary>
	///  базовый класс , содерармт основные методы сохранения файла приообразовании 
	/// </summary>
	internal abstract class FileObjectSaverBase
	{
		protected readonly ReferenceFactory ReferenceFactory;
		/// <summary>
		///  удалять ли файл, если он существует
		/// </summary>
		private readonly bool _deleteFileIfExists;

		/// <summary>
		///  действия перед возвратом файла в хранилище
		/// </summary>
		/// <param name="savedFileReferenceObject">приобразованный файл</param>
		protected abstract void ActionBeforeCheckIn(FileReferenceObject savedFileReferenceObject);
		
		/// <summary>
		///  число переподключений
		/// </summary>
		private readonly int _numberReconnections= 3;
		
		protected FileObjectSaverBase(ReferenceFactory referenceFactory, bool deleteFileIfExists)
		{
			ReferenceFactory = referenceFactory;
			_deleteFileIfExists = deleteFileIfExists;
		}

		/// <summary>
		///  сохроняем приобразованный файл
		/// </summary>
		/// <param name="sourceFileObject">исходные данные</param>
		/// <param name="convertedFile">местоположение приобразованного файла</param>
		/// <param name="saveFolder">папка для сохранения</param>
		/// <returns>сохранённый файл</returns>
		protected FileReferenceObject SaveCore(FileObject sourceFileObject, string convertedFile, FolderObject saveFolder)
		{
			if (!File.Exists(convertedFile))
			{
				throw new FileNotFoundException(
					string.Format(Resources.ConvertedFileNotFound, convertedFile));
			}

			var pathToSave = CreatePathToSave(sourceFileObject, convertedFile, saveFolder);

			// Заменить файл. Сначала нужно найти его по пути и взять на модификацию,
			// так как файл версии уже есть и при попытке сохранения на сервер в базу данных данные не добавятся, 
			// изменения сохранятся только на сервере.
			var savedFileReferenceObject = ReferenceFactory.FileReference.FindByPath(pathToSave);
			// With deletion enabled, the existing result is removed and a new file object is
			// imported instead of overwriting it.
			if (savedFileReferenceObject != null && _deleteFileIfExists)
			{
				if (!DeleteFile(savedFileReferenceObject))
				{
					throw new InvalidOperationException(
						string.Format(Resources.FileNotDeleted, savedFileReferenceObject));
				}

				savedFileReferenceObject = null;
			}
			else if (savedFileReferenceObject != null && !savedFileReferenceObject.IsCheckedOut)
			{
				if (!savedFileReferenceObject.CanCheckOut)
				{
					throw new InvalidOperationException(
						string.Format(Resources.ObjectCanNotCheckOut, savedFileReferenceObject));
				}

				// The existing file must be checked out before its content is overwritten by
				// File.Copy below.
				savedFileReferenceObject.CheckOut();
			}

			// Сохранить файл.
			if (savedFileReferenceObject == null)
			{
				var importParameters = new ImportParameters
				{
					DestinationFolder = saveFolder ?? sourceFileObject.Parent,
					// Нельзя ставить true — оно сбрасывает состояние взятия на модификацию. При этом блокировка не
					// снимается, но привязка к рабочему месту очищается — обошёл этот баг таким образом.
					AutoCheckIn = false,
				};
				// Import errors are rethrown from the handler so a failed import stops the save
				// instead of being ignored.
				importParameters.Error += AddFile_Error;

				savedFileReferenceObject = ReferenceFactory.FileReference
					.AddFiles(new[] { convertedFile }, importParameters)
					?.FirstOrDefault();
			}
			else
			{
				// An existing file object keeps its identity; only its local content is replaced
				// and then checked in.
				File.Copy(convertedFile, pathToSave, true);
			}

			if (savedFileReferenceObject == null)
			{
				throw new InvalidOperationException("fileObject was not added");
			}

			// Subclasses get the saved file while it is still checked out, so their changes go in
			// with the same check-in.
			ActionBeforeCheckIn(savedFileReferenceObject);

			CheckIn(savedFileReferenceObject);

			return savedFileReferenceObject;
		}

		/// <summary>
		///  возвращает файл в спровочник
		/// </summary>
		/// <param name="fileObject"></param>
		private void CheckIn(FileReferenceObject fileObject)
		{
			var reconnectionIndex = 0;
			// Up to three check-in attempts; lost connection or expired session are retried, but
			// on the last attempt the exception propagates.
			while (reconnectionIndex < _numberReconnections)
			{
				try
				{
					fileObject.CheckIn(Resources.Converted);
				}
				catch (ServiceConnectionLostException) when (reconnectionIndex < _numberReconnections - 1)
				{
					reconnectionIndex++;
					continue;
				}
				catch (SessionExpiredException) when (reconnectionIndex < _numberReconnections - 1)
				{
					reconnectionIndex++;
					continue;
				}

				// Reached after a successful check-in, ending the retry loop.
				break;
			}
		}

		/// <summary>
		///  выбрасывает ошибку
		/// </summary>
		private static void AddFile_Error(object sender, ImportFileErrorEventArgs e)
		{
			throw e.Error;
		}

		private static bool DeleteFile(FileReferenceObject fileReferenceObject)
		{
			if (fileReferenceObject.IsCheckedOut)
			{
				fileReferenceObject.UndoCheckOut();
			}

			// Checking out with true and then checking in removes the object; the recycle bin is
			// then emptied so the path is free for a new import.
			fileReferenceObject.CheckOut(true);

			fileReferenceObject.CheckIn(Resources.Removal);

			return Desktop.ClearRecycleBin(fileReferenceObject);
		}

		/// <summary>
		/// The result keeps the converted file's name and goes to the save folder, or beside the
		/// source when no folder is given, e.g. source dir\a.dwg with converted x\a.pdf gives
		/// dir\a.pdf.
		/// </summary>
		private static string CreatePathToSave(FileObject sourceFileObject, string convertedFile,
			FolderObject saveFolder)
		{
			var directory = saveFolder != null
				? saveFolder.LocalPath
				: Path.GetDirectoryName(sourceFileObject.LocalPath);
			if (directory == null)
			{
				throw new InvalidOperationException("directory is null");
			}

			var fileName = Path.GetFileName(convertedFile);
			var pathToSave = Path.Combine(directory, fileName);

			return pathToSave;
		}
	}
}
