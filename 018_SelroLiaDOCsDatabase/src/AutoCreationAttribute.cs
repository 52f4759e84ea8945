using System;

namespace SelroLia.DOCs.Database
{
	/// <summary>
	/// Indicates whether the automatic creation.
	/// </summary>
	[AttributeUsage(AttributeTargets.Field, AllowMultiple = false)]
	public class AutoCreationAttribute : Attribute
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="AutoCreationAttribute"/> class.
		/// <br>Инициализирует новый экземпляр класса <see cref="AutoCreationAttribute"/>.</br>
		/// </summary>
		/// <param name="autoCreate">Indicates whether the automatic creation is supported.</param>
		public AutoCreationAttribute(bool autoCreate = true)
		{
			// Defaults to true, so a bare attribute allows creation.
			this.AutoCreate = autoCreate;
		}

		/// <summary>
		/// Indicates whether the automatic creation is supported.
		/// </summary>
		public readonly bool AutoCreate;
	}
}
