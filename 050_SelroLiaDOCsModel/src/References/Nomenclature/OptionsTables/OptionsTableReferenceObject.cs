using System;
using System.Collections.Generic;

using SelroLia.DOCs.Model.Parameters;

namespace SelroLia.DOCs.Model.References.Nomenclature.OptionsTables
{
	/// <summary>
	/// Объект таблицы опций.
	/// </summary>
	public class OptionsTableReferenceObject : SpecialReferenceObject<OptionsTableReference>
	{
		public class FieldKeys
		{
			/// <summary>
			/// Kind is stored as an integer field and is cast to and from OptionTableKind. The code
			/// is this build's own (version 5 UUID of the field's name).
			/// </summary>
			public static readonly Guid Kind = new Guid("16995f75-4044-53d0-b39f-9717d26fee17"); // Kind
		}

		public class RelationKeys
		{
			/// <summary>
			/// Same link as IncompleteConfiguration's OptionsTable, seen from the table's end.
			/// </summary>
			public static readonly Guid IncompleteConfigurations = new Guid("f8c0159d-c13a-4195-a7fa-d1ccc3ad3d2c"); // IncompleteConfigurations
			public static readonly Guid OptionsInRows = new Guid("f1f8444d-c0b8-51e4-8397-21d99e3be9e6"); // OptionsInRows
			public static readonly Guid OptionsInColumns = new Guid("26383280-11ef-5a97-8e44-0e9e988ef092"); // OptionsInColumns
		}

		internal OptionsTableReferenceObject(OptionsTableReference reference)
			: base(reference)
		{
		}

		/// <summary>Тип объекта</summary>
		public new OptionsTableType Class
		{
			get { return (OptionsTableType)base.Class; }
		}

		/// <summary>Вид таблицы: минорная, мажорная или таблица разнообразия.</summary>
		public OptionTableKind Kind
		{
			get { return (OptionTableKind)this[FieldKeys.Kind].Value; }
			set { this[FieldKeys.Kind].Value = (int)value; }
		}

		/// <summary>Опции в строках таблицы.</summary>
		public IList<ProjectOptionsReferenceObject> OptionsInRows => (IList<ProjectOptionsReferenceObject>)Links.ToMany[RelationKeys.OptionsInRows].Objects;

		/// <summary>Опции в столбцах таблицы.</summary>
		public IList<ProjectOptionsReferenceObject> OptionsInColumns => (IList<ProjectOptionsReferenceObject>)Links.ToMany[RelationKeys.OptionsInColumns].Objects;

		/// <summary>Неполные комплектации таблицы.</summary>
		public IList<IncompleteConfigurationReferenceObject> IncompleteConfigurations => (IList<IncompleteConfigurationReferenceObject>)Links.ToMany[RelationKeys.IncompleteConfigurations].Objects;

		/// <summary>Добавляет опцию в строки таблицы.</summary>
		public ReferenceObject AddOptionToRows(ProjectOptionsReferenceObject option)
		{
			return AddLinkedObject(RelationKeys.OptionsInRows, option);
		}

		/// <summary>Добавляет опцию в столбцы таблицы.</summary>
		public ReferenceObject AddOptionToColumns(ProjectOptionsReferenceObject option)
		{
			return AddLinkedObject(RelationKeys.OptionsInColumns, option);
		}

		/// <summary>Добавляет неполную комплектацию в таблицу.</summary>
		public ReferenceObject AddIncompleteConfiguration(IncompleteConfigurationReferenceObject configuration)
		{
			return AddLinkedObject(RelationKeys.IncompleteConfigurations, configuration);
		}
	}
}
