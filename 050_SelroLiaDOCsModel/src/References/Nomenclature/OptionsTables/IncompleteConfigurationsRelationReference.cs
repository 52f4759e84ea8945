/*
 * Wraps the IncompleteConfigurationsRelation table, whose objects pair a column section with a row
 * section and record how compatible they are. The reference creates objects only for
 * IncompleteConfigurationsRelationType classes, and its Factory rebuilds the reference and its
 * class tree from a master parameter group. Each relation object keeps the compatibility as an int
 * field and reaches its two sections through link keys that equal the column and row relation keys
 * of IncompleteConfigurationReferenceObject.
 */
using System;
using SelroLia.DOCs.Model.Metadata;
using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.Model.Classes;

namespace SelroLia.DOCs.Model.References.Nomenclature.OptionsTables
{
	public class IncompleteConfigurationsRelationReference : SpecialReference<IncompleteConfigurationsRelationReferenceObject>
	{
		public static readonly Guid ReferenceId = new Guid("5db65b15-b8b2-44aa-bd2a-f4ac5bee9eae"); // IncompleteConfigurationsRelation

		public IncompleteConfigurationsRelationReference(ServerConnection connection)
			: base(connection, ReferenceId)
		{
		}

		private IncompleteConfigurationsRelationReference(ParameterGroup masterGroup)
			: base(masterGroup)
		{
		}

		/// <summary>Классификатор справочника IncompleteConfigurationsRelation</summary>
		public new IncompleteConfigurationsRelationTypes Classes
		{
			get { return (IncompleteConfigurationsRelationTypes)base.Classes; }
		}

		protected override IncompleteConfigurationsRelationReferenceObject CreateReferenceObjectForClass(ClassObject classObject)
		{
			// Any class object that is not IncompleteConfigurationsRelationType yields null
			// instead of an object.
			var type = classObject as IncompleteConfigurationsRelationType;
			if (type == null)
				return null;

			return new IncompleteConfigurationsRelationReferenceObject(this);
		}

		public class Factory : SpecialReferenceFactory<IncompleteConfigurationsRelationReference, IncompleteConfigurationsRelationTypes>
		{
			internal Factory()
			{
			}

			public override IncompleteConfigurationsRelationReference CreateReference(ParameterGroup masterGroup)
			{
				return new IncompleteConfigurationsRelationReference(masterGroup);
			}

			public override IncompleteConfigurationsRelationTypes CreateClassTree(ParameterGroup masterGroup)
			{
				return new IncompleteConfigurationsRelationTypes(masterGroup);
			}
		}
	}

	/// <summary>Базовый класс для объекта справочника IncompleteConfigurationsRelation</summary>
	public class IncompleteConfigurationsRelationReferenceObject : SpecialReferenceObject<IncompleteConfigurationsRelationReference>
	{
		public class FieldKeys
		{
			public static readonly Guid Type = new Guid("94769d3a-34ea-4d90-8122-8a63e67a6b27"); // Type
		}

		public class RelationKeys
		{
			/// <summary>
			/// Same GUIDs as RelationsForColumns and RelationsForRows in
			/// IncompleteConfigurationReferenceObject, so the Column and Row links here and that
			/// object's Relations list use the same link keys.
			/// </summary>
			public static readonly Guid IncompleteConfigurationInColumn = new Guid("96af7148-f491-4475-965e-b918ab477b4c"); // IncompleteConfigurationInColumn
			public static readonly Guid IncompleteConfigurationInRow = new Guid("5f387d19-d8e7-48d9-81da-0e63d3d08755"); // IncompleteConfigurationInRow
		}

		internal IncompleteConfigurationsRelationReferenceObject(IncompleteConfigurationsRelationReference reference)
			: base(reference)
		{
		}

		/// <summary>Тип объекта</summary>
		public new IncompleteConfigurationsRelationType Class
		{
			get { return (IncompleteConfigurationsRelationType)base.Class; }
		}

		/// <summary>Тип отношения:
		/// 0 - (=) Одинаково совместимые
		/// 1 - (&gt;) Совместимость справа
		/// 2 - (&lt;) Совместимость слева
		/// 
		/// </summary>
		public RelationType Type
		{
			// Stored as int: the getter casts it to RelationType and the setter writes the enum
			// back as int; per the summary, 0 is equal, 1 right and 2 left compatibility.
			get { return (RelationType)this[FieldKeys.Type].Value; }
			set { this[FieldKeys.Type].Value = (int)value; }
		}

		/// <summary>Раздел в столбце</summary>
		public IncompleteConfigurationReferenceObject Column
		{
			// The getter assumes the linked object is an IncompleteConfigurationReferenceObject;
			// the setter replaces the column link.
			get { return (IncompleteConfigurationReferenceObject)GetObject(RelationKeys.IncompleteConfigurationInColumn); }
			set { SetLinkedObject(RelationKeys.IncompleteConfigurationInColumn, value); }
		}

		/// <summary>Раздел в строке</summary>
		public IncompleteConfigurationReferenceObject Row
		{
			get { return (IncompleteConfigurationReferenceObject)GetObject(RelationKeys.IncompleteConfigurationInRow); }
			set { SetLinkedObject(RelationKeys.IncompleteConfigurationInRow, value); }
		}
	}
}
