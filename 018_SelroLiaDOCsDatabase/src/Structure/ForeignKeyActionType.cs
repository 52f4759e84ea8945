/*
 * Foreign key actions; only Restrict carries a DatabasePlatform tag, limiting it to the PostgreSql
 * family.
 */
using SelroLia.DOCs.Common;

namespace SelroLia.DOCs.Database.Structure
{
	/// <summary>
	/// Действия внешнего ключа
	/// </summary>
	public enum ForeignKeyActionType
	{
		NoAction,

		Cascade,

		SetNull,

		SetDefault,

		[DatabasePlatform(DatabaseEngine.PostgreSql)]
		Restrict,
	}
}
