namespace SelroLia.PdmFramework.Repository
{
	#region - ISupportFileType -

	/// <summary>
	/// Implemented by a repository that supports file types. AddFileType returns the collection
	/// after the new type has been added.
	/// </summary>
	public interface ISupportFileType
	{
		/// <summary>
		/// Возвращает или устанавливает список типов файлов.
		/// </summary>
		RepositoryFileTypeCollection FileTypeCollection { get; }

		/// <summary>
		/// Добавляет тип файла.
		/// </summary>
		RepositoryFileTypeCollection AddFileType(FileTypeDescription description);
	}

	#endregion
}
