/*
 * Defines the class type of option tables and the class tree that holds those types. The tree
 * creates an OptionsTableType for every class guid. Each type decides whether it is a diversity
 * table from its inheritance in the tree, not from a stored field.
 */
using System;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.Model.References.Nomenclature.OptionsTables
{
	public class OptionsTableType : SelroLia.DOCs.Model.Classes.ClassObject
	{
		internal OptionsTableType(OptionsTableTypes owner)
			: base(owner)
		{
		}

		public new OptionsTableTypes Classes
		{
			// A direct cast, so a Classes tree of any other type throws InvalidCastException.
			get { return (OptionsTableTypes)base.Classes; }
		}

		/// <summary>Является ли тип таблицей разнообразия</summary>
		public bool IsDiversityTable
		{
			// Asks IsInherit with the DiversityTable key, so the answer comes from the type's
			// place in the class tree.
			get { return IsInherit(OptionsTableTypes.Keys.DiversityTable); }
		}
	}

	public class OptionsTableTypes : SelroLia.DOCs.Model.Classes.SpecialClassTree<OptionsTableType>
	{
		/// <summary>
		/// Коды типов свои для этой сборки (UUID версии 5 от имени поля).
		/// </summary>
		public class Keys
		{
			public static readonly Guid DiversityTable = new Guid("05225364-fcad-536a-aa1d-4c63689947c7"); // DiversityTable
		}

		internal OptionsTableTypes(ParameterGroup group)
			: base(group)
		{
		}

		protected override OptionsTableType CreateClassObject(Guid classGuid)
		{
			// classGuid is not used: every class in this tree gets the same .NET type.
			return new OptionsTableType(this);
		}
	}
}
