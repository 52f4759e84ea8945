/*
 * Defines the classifier of the Constraint table: ConstraintTypes is the class tree that creates a
 * ConstraintType for each class it is asked for and exposes the root Constraint type through its
 * fixed key, while each ConstraintType can tell whether it inherits from that root.
 */
using System;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.Model.References.Nomenclature.OptionsTables
{
	/// <summary>Класс для объекта классификатора Constraint</summary>
	public class ConstraintType : SelroLia.DOCs.Model.Classes.ClassObject
	{
		internal ConstraintType(ConstraintTypes owner)
			: base(owner)
		{
		}

		/// <summary>Классификатор</summary>
		public new ConstraintTypes Classes
		{
			get { return (ConstraintTypes)base.Classes; }
		}

		/// <summary>Является ли тип типом Constraint</summary>
		public bool IsConstraint
		{
			// Delegates to IsInherit with the root key from ConstraintTypes.Keys.
			get { return IsInherit(ConstraintTypes.Keys.Constraint); }
		}
	}

	/// <summary>Базовый класс для классификатора Constraint</summary>
	public class ConstraintTypes : SelroLia.DOCs.Model.Classes.SpecialClassTree<ConstraintType>
	{
		public class Keys
		{
			public static readonly Guid Constraint = new Guid("de5d1f65-e431-48f5-be90-d95ca5d233e2"); // Constraint
		}

		internal ConstraintTypes(ParameterGroup group)
			: base(group)
		{
		}

		/// <summary>Тип Constraint</summary>
		public ConstraintType Constraint
		{
			get { return Find(Keys.Constraint); }
		}

		/// <summary>
		/// classGuid is ignored: every class in this tree becomes a plain ConstraintType.
		/// </summary>
		protected override ConstraintType CreateClassObject(Guid classGuid)
		{
			return new ConstraintType(this);
		}
	}
}
