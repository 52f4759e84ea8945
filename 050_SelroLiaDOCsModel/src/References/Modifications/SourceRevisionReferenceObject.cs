using System;

using SelroLia.DOCs.Model.Parameters;

namespace SelroLia.DOCs.Model.References.Modifications
{
	/// <summary>
	/// Объект ссылки "Исходные версии".
	/// </summary>
	public class SourceRevisionReferenceObject : SpecialReferenceObject<SourceRevisionsReference>
	{
		/// <summary>
		/// Keys of the stored name and applying-stage fields and of the source revision link.
		/// </summary>
		public new class FieldKeys
		{
			public static readonly Guid Name = new Guid("ca7c0e42-019f-4ef8-820f-9fa82ed39fa5");

			public static readonly Guid ApplyingStage = new Guid("895675ef-e25f-449e-a589-2d6a3cf1026e");
		}

		public new class RelationKeys
		{
			public static readonly Guid SourceRevision = new Guid("49028ea0-3bc9-40d5-ae3c-a1e7b12c34e2");
		}

		/// <summary>
		/// Создаёт объект ссылки "Исходные версии".
		/// </summary>
		/// <param name="reference">Ссылка "Исходные версии".</param>
		internal SourceRevisionReferenceObject(SourceRevisionsReference reference) : base(reference)
		{
		}

		/// <summary>
		/// Тип класса "Исходные версии".
		/// </summary>
		public new SourceRevisionsType Class
		{
			get
			{
				return (SourceRevisionsType)base.Class;
			}
		}

		/// <summary>
		/// Имя исходной версии.
		/// </summary>
		public StringParameter Name
		{
			get
			{
				return (StringParameter)this[FieldKeys.Name];
			}
		}

		/// <summary>
		/// Этап применения.
		/// </summary>
		public GuidParameter ApplyingStage
		{
			get
			{
				// Holds a stage id, such as the storage or cancelled stage ids declared on
				// ModificationReferenceObject.
				return (GuidParameter)this[FieldKeys.ApplyingStage];
			}
		}

		/// <summary>
		/// Исходная версия.
		/// </summary>
		public ReferenceObject SourceRevision
		{
			get
			{
				// Returns the object linked through the source revision relation, or whatever
				// GetObject gives when nothing is linked.
				return GetObject(RelationKeys.SourceRevision);
			}
			set
			{
				SetLinkedObject(RelationKeys.SourceRevision, value);
			}
		}
	}
}
