namespace SelroLia.Model.Technology.References
{
	public static class NumerationTypes
	{
		/// <summary>
		/// Тип нумерации
		/// </summary>
		public enum NumerationType
		{
			/// <summary>
			/// Авто
			/// </summary>
			Auto,
			/// <summary>
			/// Вручную
			/// </summary>
			Manually,
			/// <summary>
			/// Отключена
			/// </summary>
			Disabled
		}

		/// <summary>
		/// Accepts either the numeric code or the display text. Any other input, including null or
		/// empty, gives Auto.
		/// </summary>
		public static NumerationType ParseValue(string value)
		{
			switch (value)
			{
				case "1":
				case "Вручную":
					return NumerationType.Manually;
				case "2":
				case "Отключена":
					return NumerationType.Disabled;
				default:
					return NumerationType.Auto;
			}
		}
	}
}
