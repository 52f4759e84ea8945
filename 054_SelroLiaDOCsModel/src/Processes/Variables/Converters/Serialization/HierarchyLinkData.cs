using System;

namespace SelroLia.DOCs.Model.Processes.Variables.Converters.Serialization
{
	/// <summary>
	/// Данные для сериализации иерархических связей.
	/// </summary>
	public class HierarchyLinkData
	{
		/// <summary>
		/// GUID объекта справочника.
		/// </summary>
		public Guid ObjectGuid { get; set; }

		/// <summary>
		/// GUID справочника.
		/// </summary>
		public Guid ReferenceGuid { get; set; }

		/// <summary>
		/// GUID иерархической связи.
		/// </summary>
		public Guid HierarchyLinkGuid { get; set; }
	}
}
