using System;

using SelroLia.DOCs.Model.Parameters;

namespace SelroLia.DOCs.Model.References.Modifications
{
	/// <summary>
	/// Объект ссылки "Действия модификации".
	/// </summary>
	public class ModificationActionReferenceObject : SpecialReferenceObject<ModificationActionsReference>
	{
		/// <summary>
		/// Field keys hide the base FieldKeys; they name the stored parameters read by the indexer
		/// below.
		/// </summary>
		public new class FieldKeys
		{
			public static readonly Guid Content = new Guid("9eb21b48-f366-4c48-8ae4-c6748d1cccfe");

			public static readonly Guid IsAutoText = new Guid("af3c28df-85d6-4fdd-aab4-149a5e9847ec");
		}

		public new class RelationKeys
		{
			public static readonly Guid ModificationActionObjectsHierarchyLink = new Guid("00a01aac-b9aa-4b4a-8239-36f255ac7abd");
		}

		/// <summary>
		/// Создаёт объект ссылки "Действия модификации".
		/// </summary>
		/// <param name="reference">Ссылка "Действия модификации".</param>
		internal ModificationActionReferenceObject(ModificationActionsReference reference) : base(reference)
		{
		}

		/// <summary>
		/// Тип класса "Действие модификации".
		/// </summary>
		public new ModificationActionType Class
		{
			get
			{
				// Direct cast: throws if the object's class is not a ModificationActionType.
				return (ModificationActionType)base.Class;
			}
		}

		/// <summary>
		/// Содержимое (для типов "Добавление текста" и "Замена текста").
		/// </summary>
		public StringParameter Content
		{
			get
			{
				// The indexer result is cast, so the field must be of string type in the stored
				// class.
				return (StringParameter)this[FieldKeys.Content];
			}
		}

		/// <summary>
		/// Автотекст.
		/// </summary>
		public BooleanParameter IsAutoText
		{
			get
			{
				return (BooleanParameter)this[FieldKeys.IsAutoText];
			}
		}
	}
}
