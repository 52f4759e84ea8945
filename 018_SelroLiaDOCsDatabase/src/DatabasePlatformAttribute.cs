using System;

namespace SelroLia.DOCs.Database
{
	/// <summary>
	/// Indicates which one or more database engines are supported by the object.
	/// </summary>
	[AttributeUsage(AttributeTargets.All, AllowMultiple = true)]
	public class DatabasePlatformAttribute : Attribute
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="DatabasePlatformAttribute"/> class.
		/// <br>Инициализирует новый экземпляр класса <see cref="DatabasePlatformAttribute"/>.</br>
		/// </summary>
		public DatabasePlatformAttribute(DatabaseEngine databaseEngine = DatabaseEngine.Oracle11g_Plus | DatabaseEngine.MSSQL2008R2_Plus | DatabaseEngine.PostgreSql9_5)
		{
			// The default marks all three engines as supported.
			this.DatabaseEngine = databaseEngine;
		}

		/// <summary>
		/// Database engine.
		/// </summary>
		public readonly DatabaseEngine DatabaseEngine;
	}
}
