/*
 * Object of the modifications reference. It exposes three string parameters found by GUID key. It
 * also has two relations, the modification notice and the design context, each readable and
 * writable through the base GetObject and SetLinkedObject. Class narrows the base class object to
 * ModificationType.
 */
using System;

using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.References.Nomenclature;

namespace SelroLia.DOCs.Model.References.Modifications
{
	/// <summary>
	/// Объект ссылки "Изменения".
	/// </summary>
	public class ModificationReferenceObject : SpecialReferenceObject<ModificationReference>
	{
		/// <summary>
		/// Parameter keys used with this[...]; `new` hides the base FieldKeys.
		/// </summary>
		public new class FieldKeys
		{
			public static readonly Guid Name = new Guid("91486563-d044-4045-814b-3432b67812f1");
			public static readonly Guid ModificationContent = new Guid("ca472f21-bdef-4c0d-b7e4-692668e2bec7");
			public static readonly Guid UsingAreaContent = new Guid("50e61619-020a-4e5a-ba2b-45dcbd367865");
		}

		/// <summary>
		/// Relation keys; only ModificationNotice and DesignContext are read or written by this
		/// class.
		/// </summary>
		public new class RelationKeys
		{
			public static readonly Guid ModificationNotice = new Guid("5e46670a-400c-4e36-bb37-d4d651bdf692");
			public static readonly Guid SourceRevisions = new Guid("9e64a5c0-9983-40a3-b866-c2d438543124");
			public static readonly Guid DesignContext = new Guid("85d954f6-86a7-44bd-9e4d-6096542b6447");
			public static readonly Guid PDMObject = new Guid("7898c148-6434-494a-bb27-f19f31a5baa2");
			public static readonly Guid ModificationActions = new Guid("062dce63-f78d-4f0c-bb9e-4089a5fefb49");
			public static readonly Guid UsingArea = new Guid("55c751c2-6fa7-4961-8f25-7596d4027049");
		}

		/// <summary>
		/// Id этапа "Хранение".
		/// </summary>
		public static readonly Guid StorageStageGuid = new Guid("9826e84a-a0a7-404b-bf0e-d61b902e346a");

		/// <summary>
		/// Id этапа аннулирования.
		/// </summary>
		public static readonly Guid CanceledStageGuid = new Guid("b04183e6-decb-47b3-8b46-b75a6548d573");

		/// <summary>
		/// Создаёт объект ссылки "Изменения".
		/// </summary>
		/// <param name="reference">Ссылка "Изменения".</param>
		internal ModificationReferenceObject(ModificationReference reference) : base(reference)
		{
		}

		/// <summary>
		/// Тип класса "Изменения".
		/// </summary>
		public new ModificationType Class
		{
			get
			{
				// The cast throws InvalidCastException if the base class object is not a
				// ModificationType.
				return (ModificationType)base.Class;
			}
		}

		/// <summary>
		/// Имя изменения.
		/// </summary>
		public StringParameter Name
		{
			get
			{
				return (StringParameter)this[FieldKeys.Name];
			}
		}

		/// <summary>
		/// Содержимое изменения.
		/// </summary>
		public StringParameter ModificationContent
		{
			get
			{
				return (StringParameter)this[FieldKeys.ModificationContent];
			}
		}

		/// <summary>
		/// Содержимое области применения.
		/// </summary>
		public StringParameter UsingAreaContent
		{
			get
			{
				return (StringParameter)this[FieldKeys.UsingAreaContent];
			}
		}

		/// <summary>
		/// Извещение об изменении.
		/// </summary>
		public ReferenceObject ModificationNotice
		{
			get
			{
				// Returns the linked object for this relation key as a plain ReferenceObject, with
				// no narrowing.
				return GetObject(RelationKeys.ModificationNotice);
			}
			set
			{
				// Writes the link for the same key that the getter reads, so a value set here is
				// what the getter resolves.
				SetLinkedObject(RelationKeys.ModificationNotice, value);
			}
		}

		/// <summary>
		/// Контекст проектирования.
		/// </summary>
		public DesignContextObject DesignContext
		{
			get
			{
				// `as` gives null when the linked object is not a DesignContextObject, as well as
				// when nothing is linked.
				return GetObject(RelationKeys.DesignContext) as DesignContextObject;
			}
			set
			{
				SetLinkedObject(RelationKeys.DesignContext, value);
			}
		}
	}
}
