using System;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.Model.References.Units
{
	using Messages = SelroLia.DOCs.Resources.Strings.Messages;

	/// <summary>
	/// Справочник "Единицы измерения".
	/// </summary>
	public class UnitReference : SpecialReference<Unit>
	{
		public UnitReference(ServerConnection connection)
			: base(connection, SystemParameterGroups.Units)
		{
		}

		private UnitReference(ParameterGroup masterGroup)
			: base(masterGroup)
		{
		}

		/// <summary>
		/// Дерево видов величин (только для чтения).
		/// </summary>
		public new UnitTypes Classes => (UnitTypes)base.Classes;

		/// <summary>
		/// Переводит значение из одной единицы измерения в другую через коэффициенты пересчета в базовую единицу вида.
		/// Без единицы или при одинаковых единицах значение не меняется.
		/// </summary>
		/// <exception cref="InvalidOperationException">Единицы относятся к разным видам величин.</exception>
		public static double Convert(double value, Unit from, Unit to)
		{
			if (from == null || to == null || from == to)
				return value;

			if (from.Class != to.Class)
				throw new InvalidOperationException(Messages.CannotConvertUnits);

			return value * from.Coefficient.Value / to.Coefficient.Value;
		}

		protected override Unit CreateReferenceObjectForClass(ClassObject classObject)
		{
			if (!(classObject is UnitType))
				return null;

			return new Unit(this);
		}

		public class Factory : SpecialReferenceFactory<UnitReference, UnitTypes>
		{
			internal Factory()
			{
			}

			public override UnitReference CreateReference(ParameterGroup masterGroup)
			{
				return new UnitReference(masterGroup);
			}

			public override UnitTypes CreateClassTree(ParameterGroup masterGroup)
			{
				return new UnitTypes(masterGroup);
			}
		}
	}
}
