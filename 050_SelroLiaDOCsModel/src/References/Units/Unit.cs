using System;

using SelroLia.DOCs.Model.Parameters;

namespace SelroLia.DOCs.Model.References.Units
{
	/// <summary>
	/// Единица измерения: наименование, обозначение и коэффициент пересчета в базовую единицу своего вида величины.
	/// </summary>
	public class Unit : SpecialReferenceObject<UnitReference>
	{
		/// <summary>
		/// Коды полей свои для этой сборки (UUID версии 5 от имени поля).
		/// </summary>
		public static class FieldKeys
		{
			/// <summary>
			/// Наименование.
			/// </summary>
			public static readonly Guid Name = new Guid("19d9056a-8a8b-5f2e-8773-10433dd5a983");

			/// <summary>
			/// Обозначение.
			/// </summary>
			public static readonly Guid ShortName = new Guid("ea6cd78b-b5e6-56c8-b8ca-0760401b9014");

			/// <summary>
			/// Коэффициент пересчета в базовую единицу.
			/// </summary>
			public static readonly Guid Coefficient = new Guid("013be21d-73f4-58c7-ab6f-bce900879193");
		}

		internal Unit(UnitReference reference)
			: base(reference)
		{
		}

		/// <summary>
		/// Вид величины.
		/// </summary>
		public new UnitType Class => (UnitType)base.Class;

		/// <summary>
		/// Наименование.
		/// </summary>
		public string Name => (string)this[FieldKeys.Name].Value;

		/// <summary>
		/// Обозначение.
		/// </summary>
		public string ShortName => (string)this[FieldKeys.ShortName].Value;

		/// <summary>
		/// Коэффициент пересчета в базовую единицу (у базовой единицы 1).
		/// </summary>
		public DoubleParameter Coefficient => (DoubleParameter)this[FieldKeys.Coefficient];

		/// <summary>
		/// Переводит значение из этой единицы в заданную.
		/// </summary>
		public double Convert(double value, Unit to)
		{
			return UnitReference.Convert(value, this, to);
		}
	}
}
