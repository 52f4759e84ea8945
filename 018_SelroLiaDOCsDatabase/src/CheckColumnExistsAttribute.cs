using System;

namespace SelroLia.DOCs.Database
{
	/// <summary>
	/// Indicates whether to check for the existence of the column.
	/// </summary>
	[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property, AllowMultiple = true)]
	public class CheckColumnExistsAttribute : Attribute
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="CheckColumnExistsAttribute"/> class.
		/// <br>Инициализирует новый экземпляр класса <see cref="CheckColumnExistsAttribute"/>.</br>
		/// </summary>
		public CheckColumnExistsAttribute() { }
	}
}
