using System;
using SelroLia.DOCs.Model;
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.Structure;

// ReSharper disable once CheckNamespace
namespace SelroLia.DOCs.References.ManufacturePositions
{
	/// <summary>
	/// Позиции производства: изделие, его технология и маршрут (узлы маршрута – таблица ManufactureRoute).
	/// </summary>
	public class ManufacturePositionsReference : SpecialReference<ManufacturePositionObject>
	{
		/// <summary>
		/// Фабрика, которая будет создавать ссылки на ManufacturePositionsReference.
		/// </summary>
		public class Factory : SpecialReferenceFactory<ManufacturePositionsReference, ManufacturePositionsTypes>
		{
			internal Factory()
			{
			}

			public override ManufacturePositionsReference CreateReference(ParameterGroup masterGroup)
			{
				return new ManufacturePositionsReference(masterGroup);
			}

			public override ManufacturePositionsTypes CreateClassTree(ParameterGroup masterGroup)
			{
				return new ManufacturePositionsTypes(masterGroup);
			}
		}

		/// <summary>
		/// Guid справочника ManufacturePositionsReference (идентификатор этой сборки, см. README).
		/// </summary>
		public static readonly Guid ReferenceId = new Guid("b3c8c65f-bced-5fc2-affa-bdb1b0b4c911");

		/// <summary>
		/// Справочник для указанного соединения.
		/// </summary>
		public ManufacturePositionsReference(ServerConnection connection) : base(connection, ReferenceId)
		{
		}

		private ManufacturePositionsReference(ParameterGroup masterGroup) : base(masterGroup)
		{
		}

		public new ManufacturePositionsTypes Classes => (ManufacturePositionsTypes)base.Classes;

		protected override ManufacturePositionObject CreateReferenceObjectForClass(ClassObject classObject)
		{
			return classObject is ManufacturePositionsType ? new ManufacturePositionObject(this) : null;
		}
	}
}
