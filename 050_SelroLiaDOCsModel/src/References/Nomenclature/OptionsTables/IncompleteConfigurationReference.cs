/*
 * Wraps the IncompleteConfiguration table, whose objects are sections of an options table. The
 * reference creates an IncompleteConfigurationReferenceObject only for IncompleteConfigurationType
 * classes, and its Factory rebuilds the reference and its class tree from a master parameter
 * group. Each object stores its kind, row or column, as an int field and links to option values,
 * to its options table and to relation objects. Which relation link it uses depends on that kind,
 * so Relations, AddRelation and RemoveRelation all read Type first and switch between the row and
 * column relation keys.
 */
using System;
using System.Collections.Generic;
using SelroLia.DOCs.Model.Metadata;
using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.Model.References.Files;
using SelroLia.DOCs.Model.Classes;

namespace SelroLia.DOCs.Model.References.Nomenclature.OptionsTables
{
	public class IncompleteConfigurationReference : SpecialReference<IncompleteConfigurationReferenceObject>
	{
		/// <summary>
		/// Id of the table this wrapper binds to; the public constructor hands it to the base.
		/// </summary>
		public static readonly Guid ReferenceId = new Guid("6f595b10-4d56-4cdb-b3d2-346a03db9f7f"); // IncompleteConfiguration

		public IncompleteConfigurationReference(ServerConnection connection)
			: base(connection, ReferenceId)
		{
		}

		private IncompleteConfigurationReference(ParameterGroup masterGroup)
			: base(masterGroup)
		{
		}

		/// <summary>Классификатор справочника IncompleteConfiguration</summary>
		public new IncompleteConfigurationTypes Classes
		{
			get { return (IncompleteConfigurationTypes)base.Classes; }
		}

		/// <summary>
		/// Returns null for class objects that are not IncompleteConfigurationType, so only this
		/// classifier's classes yield objects.
		/// </summary>
		protected override IncompleteConfigurationReferenceObject CreateReferenceObjectForClass(ClassObject classObject)
		{
			var type = classObject as IncompleteConfigurationType;
			if (type == null)
				return null;

			return new IncompleteConfigurationReferenceObject(this);
		}

		public class Factory : SpecialReferenceFactory<IncompleteConfigurationReference, IncompleteConfigurationTypes>
		{
			internal Factory()
			{
			}

			public override IncompleteConfigurationReference CreateReference(ParameterGroup masterGroup)
			{
				return new IncompleteConfigurationReference(masterGroup);
			}

			public override IncompleteConfigurationTypes CreateClassTree(ParameterGroup masterGroup)
			{
				return new IncompleteConfigurationTypes(masterGroup);
			}
		}
	}

	/// <summary>Базовый класс для объекта справочника IncompleteConfiguration</summary>
	public class IncompleteConfigurationReferenceObject : SpecialReferenceObject<IncompleteConfigurationReference>
	{
		public class FieldKeys
		{
			public static readonly Guid Type = new Guid("ef38e6d0-45e4-46dd-b906-ab77766a7792"); // Type
		}

		public class RelationKeys
		{
			public static readonly Guid OptionValues = new Guid("a80f90c4-9a7b-488d-8806-36d246bfce3c"); // OptionValues
			/// <summary>
			/// These two GUIDs equal IncompleteConfigurationInColumn and
			/// IncompleteConfigurationInRow in IncompleteConfigurationsRelationReferenceObject, so
			/// both sides of a row or column relation go through the same link keys.
			/// </summary>
			public static readonly Guid RelationsForColumns = new Guid("96af7148-f491-4475-965e-b918ab477b4c"); // RelationsForColumns
			public static readonly Guid RelationsForRows = new Guid("5f387d19-d8e7-48d9-81da-0e63d3d08755"); // RelationsForRows
			public static readonly Guid OptionsTable = new Guid("f8c0159d-c13a-4195-a7fa-d1ccc3ad3d2c"); // OptionsTable
		}

		internal IncompleteConfigurationReferenceObject(IncompleteConfigurationReference reference)
			: base(reference)
		{
		}

		/// <summary>Тип объекта</summary>
		public new IncompleteConfigurationType Class
		{
			get { return (IncompleteConfigurationType)base.Class; }
		}

		/// <summary>Тип раздела
		/// 0 - Row
		/// 1 - Column
		/// 
		/// </summary>
		public IncompleteConfigurationKind Type
		{
			// The field holds an int: the getter casts it to IncompleteConfigurationKind and the
			// setter writes the enum back as int (per the summary, 0 is Row and 1 is Column).
			get { return (IncompleteConfigurationKind)this[FieldKeys.Type].Value; }
			set { this[FieldKeys.Type].Value = (int)value; }
		}

		/// <summary>Список отменяющих значений опций для записей в раздел.</summary>
		public IList<ProjectOptionValuesReferenceObject> OptionValues => (IList<ProjectOptionValuesReferenceObject>)Links.ToMany[RelationKeys.OptionValues].Objects;

		/// <summary>Список отношений записей и разделов.</summary>
		public IList<IncompleteConfigurationsRelationReferenceObject> Relations { get { var key = GetRelationLink(); return (IList<IncompleteConfigurationsRelationReferenceObject>)Links.ToMany[key].Objects; } }

		/// <summary>Таблица с вариантами сборок для проекта</summary>
		public OptionsTableReferenceObject Table { get { return (OptionsTableReferenceObject)GetObject(RelationKeys.OptionsTable); } set { SetLinkedObject(RelationKeys.OptionsTable, value); } }

		/// <summary>Добавляет отменяющее значение опции для записи.</summary>
		/// <param name="optionValue">Отменяющее значение опции.</param>
		public ReferenceObject AddOptionValue(ReferenceObject optionValue)
		{
			// Returns whatever AddLinkedObject returns for the option value link; nothing here
			// checks for duplicates.
			return AddLinkedObject(RelationKeys.OptionValues, optionValue);
		}

		/// <summary>Добавляет отношение между записями и разделами.</summary>
		public ReferenceObject AddRelation(IncompleteConfigurationsRelationReferenceObject relation)
		{
			// The link is chosen from the current Type, so changing Type after relations were
			// added makes Relations and RemoveRelation look at the other link.
			var key = GetRelationLink();
			return AddLinkedObject(key, relation);
		}

		/// <summary>
		/// Удаляет отменяющее значение опции для записи.
		/// </summary>
		/// <param name="optionValue">Удаляемое отменяющее значение опции.</param>
		public bool RemoveOptionValue(ReferenceObject optionValue)
		{
			return RemoveLinkedObject(RelationKeys.OptionValues, optionValue);
		}

		public bool RemoveRelation(IncompleteConfigurationsRelationReferenceObject relation)
		{
			var key = GetRelationLink();
			return RemoveLinkedObject(key, relation);
		}

		/// <summary>
		/// Only Row maps to RelationsForRows; Column and any other value map to
		/// RelationsForColumns. Example: Type = 1 (Column) gives RelationsForColumns.
		/// </summary>
		private Guid GetRelationLink()
		{
			return Type == IncompleteConfigurationKind.Row ? RelationKeys.RelationsForRows : RelationKeys.RelationsForColumns;
		}
	}
}
