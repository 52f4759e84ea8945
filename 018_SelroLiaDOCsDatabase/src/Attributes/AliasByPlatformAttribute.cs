using System;

namespace SelroLia.DOCs.Database.Attributes
{
	/// <summary>
	/// Указывает алиас поля зависящий от платформы.
	/// </summary>
	[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = true)]
	public class AliasByPlatformAttribute : Attribute
	{
		/// <summary>
		/// Only set in the constructor. AllowMultiple lets one member carry a separate alias for
		/// each engine.
		/// </summary>
		public readonly DatabaseEngine DatabaseEngine;
		public readonly string Alias;

		/// <summary>
		/// Инициализирует новый экземпляр класса <see cref="AliasByPlatformAttribute" />.
		/// </summary>
		/// <param name="databaseEngine">Платформа.</param>
		/// <param name="alias">Алиас поля.</param>
		public AliasByPlatformAttribute(DatabaseEngine databaseEngine, string alias)
		{
			DatabaseEngine = databaseEngine;
			Alias = alias;
		}
	}
}
