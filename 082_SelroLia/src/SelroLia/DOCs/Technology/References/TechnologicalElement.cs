using System;
using SelroLia.DOCs.Model.References;

namespace SelroLia.DOCs.Technology.References
{
	/// <summary>
	/// Технологический элемент.
	/// </summary>
	public class TechnologicalElement : SpecialReferenceObject<TechnologicalElementsReference>
	{
		internal TechnologicalElement(TechnologicalElementsReference reference)
			: base(reference)
		{ }

		/// <summary>
		/// Field of this build's own (no first-commit file names its id): a version 5 UUID (URL
		/// namespace) of the member's full name.
		/// </summary>
		public static class Fields
		{
			/// <summary>
			/// Системное имя типа технологического элемента.
			/// </summary>
			public static readonly Guid TypeSystemName = new Guid("f0995677-246b-5329-bc7b-dcd5400f3598");
		}

		/// <summary>
		/// Relation of this build's own (no first-commit file names its id): a version 5 UUID (URL
		/// namespace) of the member's full name.
		/// </summary>
		public static class RelationKeys
		{
			/// <summary>
			/// Список параметров технологического элемента.
			/// </summary>
			public static readonly Guid TEParameters = new Guid("c03d2768-e179-54b8-bc5d-36d3861be23a");
		}

		/// <summary>
		/// Системное имя типа технологического элемента.
		/// </summary>
		public string TypeSystemName => (string)this[Fields.TypeSystemName];
	}
}
