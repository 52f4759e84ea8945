using System;
using System.Diagnostics.CodeAnalysis;


namespace SelroLia.DOCs.Common
{
	/// <summary>
	/// Идентификаторы полей параметров справочника "Типы структур".
	/// </summary>
	[SuppressMessage("ReSharper", "InconsistentNaming")]
	public static class SystemStructureTypesReferenceFields
	{
		/// <summary>
		/// Наименование.
		/// </summary>
		public static readonly Guid Name = new Guid("37C82AB5-28D2-451E-BC72-9E0C4238C246");

		/// <summary>
		/// По умолчанию.
		/// </summary>
		public static readonly Guid IsDefault = new Guid("0AA4505B-3B06-418C-A93F-5C3BA027D5DB");

		/// <summary>
		/// Глобально для всех типов контекста.
		/// </summary>
		public static readonly Guid ShareAccessForAllContexts = new Guid("E2B5255C-C02F-494D-97EB-A066CF48C44B");

		/// <summary>
		/// Guid parsing ignores case, so this lowercase literal matches the same id written in
		/// uppercase.
		/// </summary>
		public static readonly Guid ParentStructureGuid = new Guid("428b7ce6-80d1-4bbb-9fd9-b02646033574");
	}
}
