using System;

namespace SelroLia.DOCs.Database
{
	/// <summary>
	/// Defines alias for each database engines.
	/// </summary>
	[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property, AllowMultiple = true)]
	public class AliasByPlatformAttribute : Attribute
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="AliasByPlatformAttribute"/> class.
		/// <br>Инициализирует новый экземпляр класса <see cref="AliasByPlatformAttribute"/>.</br>
		/// </summary>
		/// <param name="databaseEngine">Database engine.</param>
		/// <param name="alias">Alias value.</param>
		/// <param name="partialKey">Партиальный ключ.</param>
		public AliasByPlatformAttribute(DatabaseEngine databaseEngine, string alias, string partialKey = null)
		{
			// DatabaseEngine is tested as a bit set, so one attribute can name several engines.
			DatabaseEngine = databaseEngine;
			Alias = alias;

			// Null means a plain alias; a non-null value is appended to the member's string value
			// to form the lookup key.
			PartialKey = partialKey;
		}

		/// <summary>
		/// Partial key.
		/// </summary>
		public string PartialKey { get; }

		/// <summary>
		/// Alias.
		/// </summary>
		public string Alias { get; }

		/// <summary>
		/// Database engine.
		/// </summary>
		public DatabaseEngine DatabaseEngine { get; }
	}
}
