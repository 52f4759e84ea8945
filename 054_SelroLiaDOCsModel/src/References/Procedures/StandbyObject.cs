using System;

namespace SelroLia.DOCs.Model.References.Procedures
{
	/// <summary>
	/// Шаг "Ожидание": ждёт, пока метод макроса не разрешит выход, не дольше заданного времени.
	/// </summary>
	public class StandbyObject : StateObject
	{
		public static class Fields
		{
			public static readonly Guid MaxStandbyTime = new Guid( "d3525c4e-ab2c-57d4-88ec-8d6ce278eb90" );
		}

		public static class Relations
		{
			public static readonly Guid Macro = new Guid( "e6c43c4b-485d-5c35-80ab-58f143d5b56a" );
		}

		internal StandbyObject( StateReference reference )
			: base( reference )
		{
		}
	}
}
