/*
 * Defines the classifier of the IncompleteConfigurationsRelation table:
 * IncompleteConfigurationsRelationTypes is the class tree that builds an
 * IncompleteConfigurationsRelationType for each class it is asked for and exposes the root type
 * through its fixed key, while each type can check whether it inherits from that root.
 */
using System;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.Model.References.Nomenclature.OptionsTables
{
	/// <summary>Класс для объекта классификатора IncompleteConfigurationsRelation</summary>
	public class IncompleteConfigurationsRelationType : SelroLia.DOCs.Model.Classes.ClassObject
	{
		internal IncompleteConfigurationsRelationType(IncompleteConfigurationsRelationTypes owner)
			: base(owner)
		{
		}

		/// <summary>Классификатор</summary>
		public new IncompleteConfigurationsRelationTypes Classes
		{
			get { return (IncompleteConfigurationsRelationTypes)base.Classes; }
		}

		/// <summary>Является ли тип типом IncompleteConfigurationsRelation</summary>
		public bool IsIncompleteConfigurationsRelation
		{
			// Delegates to IsInherit with the root key from
			// IncompleteConfigurationsRelationTypes.Keys.
			get { return IsInherit(IncompleteConfigurationsRelationTypes.Keys.IncompleteConfigurationsRelation); }
		}
	}

	/// <summary>Базовый класс для классификатора IncompleteConfigurationsRelation</summary>
	public class IncompleteConfigurationsRelationTypes : SelroLia.DOCs.Model.Classes.SpecialClassTree<IncompleteConfigurationsRelationType>
	{
		public class Keys
		{
			/// <summary>
			/// Root class key, read both by the IncompleteConfigurationsRelation property and by
			/// IsIncompleteConfigurationsRelation.
			/// </summary>
			public static readonly Guid IncompleteConfigurationsRelation = new Guid("c9fc7ab6-8e8c-46ee-b190-13b5884cae51"); // IncompleteConfigurationsRelation
		}

		internal IncompleteConfigurationsRelationTypes(ParameterGroup group)
			: base(group)
		{
		}

		/// <summary>Тип IncompleteConfigurationsRelation</summary>
		public IncompleteConfigurationsRelationType IncompleteConfigurationsRelation
		{
			// Looks the root type up through Find with the fixed key.
			get { return Find(Keys.IncompleteConfigurationsRelation); }
		}

		/// <summary>
		/// classGuid is ignored: every class in this tree becomes a plain
		/// IncompleteConfigurationsRelationType.
		/// </summary>
		protected override IncompleteConfigurationsRelationType CreateClassObject(Guid classGuid)
		{
			return new IncompleteConfigurationsRelationType(this);
		}
	}
}
