namespace SelroLia.PdmFramework.Repository

{
	#region - ISupportDocumentType -

	/// <summary>
	/// Implemented by a repository that supports document types.
	/// </summary>
	public interface ISupportDocumentType
	{
		/// <summary>
		/// Возвращает или устанавливает список типов документов.
		/// </summary>
		RepositoryDocumentTypeCollection DocumentTypeCollection { get; }
	}

	#endregion
}
