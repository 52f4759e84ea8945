namespace SelroLia.DOCs.Model.References.Events
{
	/// <summary>
	/// Имена значений контекста макроса, которые передаются обработчикам событий справочника.
	/// </summary>
	public static class MacroEvents
	{
		/// <summary>
		/// Исходный объект события (например, объект, ревизия которого создаётся).
		/// </summary>
		public const string SourceObject = nameof(SourceObject);

		/// <summary>
		/// Уровень создаваемой ревизии.
		/// </summary>
		public const string RevisionLevel = nameof(RevisionLevel);
	}
}
