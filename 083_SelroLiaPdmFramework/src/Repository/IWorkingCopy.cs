using System;
using System.Collections.Generic;
using System.Windows.Forms;
using SelroLia;
using SelroLia.PdmFramework.FileRepresentations;
using SelroLia.PdmFramework.Nomenclature;
using SelroLia.PdmFramework.Structure;
using SelroLia.PdmFramework.TechnicalRequirements;

namespace SelroLia.PdmFramework.Repository
{
	/// <summary>
	/// Undefined is zero and is the default value; the other members are numbered implicitly in
	/// declaration order, so inserting a member shifts all later values.
	/// </summary>
	public enum WorkingCopyState
	{
		Undefined = 0,
		Lock, // Захвачен
		Edit, // Редактируется
		Free, // Свободен
		Delete // Удалён
	}

	/// <summary>
	/// A working copy of a repository document. It combines check-out and check-in operations,
	/// linked files, reference data, technical requirements and file representations.
	/// </summary>
	public interface IWorkingCopy : IRepositoryItem, IEquatable<IRepositoryItem>, IReferenceItem, ITechnicalRequirementSupport, IFileRepresentationSupport
	{
		void Copy(Boolean recursive, Boolean update);
		void CopyAsync(Boolean recursive, Boolean update, AsyncCallback callback);
		/// <summary>
		/// Returns a flag, unlike Copy, which has the same parameters but returns nothing.
		/// </summary>
		Boolean CopyIfNeed(Boolean recursive, Boolean update);

		/// <summary>
		/// The check flag also appears in Save, Submit, UndoCheckOut and Remove.
		/// </summary>
		void OpenForEdit(Boolean copy, Boolean recursive, Boolean update, Boolean check);
		void OpenForEditAsync(Boolean copy, Boolean recursive, Boolean update, Boolean check, AsyncCallback callback);
		
		/// <summary>
		/// The opening context is set from a reference item through SetOpenningContext.
		/// </summary>
		OpenningContext GetOpenningContext();
        void SetOpenningContext(IReferenceItem referenceItem);

        /// <summary>Ищет открывающий контекст от <code>nomenclatureItem</code>
        /// до верхнего уровня дерева структуры.
        /// </summary>
		/// <param name="nomenclatureItem">Элемент структуры с которого начинается
        /// поиск открывающего контекста вверх по дереву структуры.
        /// </param>
        /// <returns>Найденный открывающий контекст или <code>null</code>, если 
        /// он не найден или объект не открыт для редактирования.</returns>
		OpenningContext FindOpenningContext(INomenclatureItem nomenclatureItem);

        [Obsolete]
		Boolean Save(Boolean check, AbsolutePathDictionary pathMap, IFileLinkCollection fileLinks);

		/// <summary>
		/// Prefer this overload; the three-argument Save is marked Obsolete.
		/// </summary>
		Boolean Save(WorkingCopySaveParameters parameters);

		/// <summary>
		/// Check-in. The unlock, recursive and remove flags control what happens to the local copy
		/// after submission.
		/// </summary>
		void Submit(String comment, Boolean unlock, Boolean recursive, Boolean remove, Boolean check);
		void SubmitAsync(String comment, Boolean unlock, Boolean recursive, Boolean remove, Boolean check, AsyncCallback callback);
		void UndoCheckOut(Boolean remove, Boolean recursive, Boolean check);
		void UndoCheckOutAsync(Boolean remove, Boolean recursive, Boolean check, AsyncCallback callback);
		void Remove(Boolean recursive, Boolean check);
		void RemoveAsync(Boolean recursive, Boolean check, AsyncCallback callback);


		/// <summary>
		/// Reader has a setter, so the object that reads the file content can be replaced from
		/// outside.
		/// </summary>
		IFileReader Reader { get; set; }
		String FullFilePath { get; }
		/// <summary>
		/// Returns one of the WorkingCopyState values; Undefined is the default.
		/// </summary>
		WorkingCopyState GetState();

		// Именование версий.
		String ConverFragmentIds(Int32 id1, Int32 id2, Int32 id3, Int32 id4);

        /// <summary>
        /// Получает данные с сервера хранилища и если есть изменения возвращает false.
        /// </summary>
		Boolean IsActual();
		/// <summary>
		/// The reload flag is passed to the implementation; this contract gives it no further
		/// meaning.
		/// </summary>
		Boolean IsActual(Boolean reload);

		// Свойства рабочей копии
        /// <summary>
        /// Отображает диалоговое окно со свойствами объекта.
        /// </summary>
        /// <param name="parentWindow">Родительское окно.</param>
		void ShowPropertiesDialog(IWin32Window parentWindow);

        /// <summary>
        /// HasLinkedFiles lets a caller check for linked files without building the list
        /// GetLinkedFiles returns.
        /// </summary>
        bool HasLinkedFiles { get; }

        List<IWorkingCopy> GetLinkedFiles();

        /// <summary>
        /// SetLinkedFiles takes a whole set of paths, while AddLinkedFile and RemoveLinkedFile
        /// change one path at a time.
        /// </summary>
        void SetLinkedFiles(IEnumerable<AbsolutePath> files);

        IWorkingCopy AddLinkedFile(AbsolutePath file);

        /// <summary>
        /// Returns a flag instead of throwing, so a caller can see whether the file was removed.
        /// </summary>
        bool RemoveLinkedFile(AbsolutePath file);

        /// <summary>
        /// Returns a list of working copies.
        /// </summary>
        List<IWorkingCopy> SaveFileLinks();

        /// <summary>
        /// Возвращает список путей к локальным-файлам, содержащим tfr-пакеты.
        /// Tfr-пакеты должны быть предварительно подготовлены для документа с помощью методов интерфейса IFileRepresentationsGetter.
        /// </summary>
        ICollection<String> GetTfrFiles();
    }
}
