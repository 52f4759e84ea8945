using System;
using System.Diagnostics.CodeAnalysis;


namespace SelroLia.DOCs.Common
{
	/// <summary>
	/// Идентификаторы полей параметров справочника "Файлы".
	/// </summary>
	[SuppressMessage("ReSharper", "InconsistentNaming")]
	public static class SystemFileReferenceFields
	{
		/// <summary>
		/// Псевдоним ("Имя версии").
		/// </summary>
		public static readonly Guid Name = new Guid("63aa0058-4a37-4754-8973-ffbc1b88f576");

		/// <summary>
		/// Файл.
		/// </summary>
		public static readonly Guid Path = new Guid("adda774c-dbdf-48ba-bcf6-87bb42a67e90");

		/// <summary>
		/// Файл-сервер.
		/// </summary>
		public static readonly Guid FileServerId = new Guid("d7e01480-b2c9-445d-886b-7582435a5dba");

		/// <summary>
		/// Размер.
		/// </summary>
		public static readonly Guid Size = new Guid("1cc37816-33dc-4de4-bcfd-645041795012");

		/// <summary>
		/// Последняя запись.
		/// </summary>
		public static readonly Guid LastChangeDate = new Guid("83db9fd5-6f2a-4e35-b296-9f7c3f163b02");

		/// <summary>
		/// Copy of.
		/// </summary>
		public static readonly Guid DuplicateAuthorID = new Guid("9bb0e161-3a1a-4676-978a-b2e52b1cf848");

		/// <summary>
		/// Based On.
		/// </summary>
		public static readonly Guid DuplicateSourceID = new Guid("b2c1d7bb-ed30-400d-a5eb-d9756870a163");

		/// <summary>
		/// Duplicated.
		/// </summary>
		public static readonly Guid DuplicateDate = new Guid("eec855ce-aafe-4232-98be-339816626cc0");
	}
}
