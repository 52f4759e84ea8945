/*
 * Turns one typed value into the SQL fragment a query builder appends. It chooses between a
 * placeholder returned by the SqlContext, which receives the value, and a literal from
 * Database.Escaping. Methods come in pairs. Each nullable overload handles a missing value itself
 * and otherwise calls its non-nullable twin, so the parameter-or-literal choice lives in one
 * method per type. The string and byte-array overloads test for null on their own. The context is
 * the only state these methods touch.
 */
using System;

using SelroLia.DOCs.SqlMapper.Databases;

namespace SelroLia.DOCs.SqlMapper.Parameters
{
	/// <summary>
	/// Значение поля или условия в тексте запроса: при построении с параметрами
	/// (<see cref="SqlContext.UseParameters"/>) значение добавляется в параметры контекста и в текст
	/// пишется имя параметра; иначе пишется литерал, экранированный правилами базы данных
	/// (<see cref="Database.Escaping"/>). NULL всегда пишется литералом.
	/// </summary>
	internal static class ParameterProcessing
	{
		/// <summary>
		/// A null context counts as literal mode, so callers without a context get escaped text.
		/// For example, ConstructInt(db, null, 5) returns db.Escaping.Escape(5).
		/// </summary>
		private static bool UseParameters(SqlContext context) => context != null && context.UseParameters;

		/// <summary>
		/// Value-type overloads pass false as the fourth AddParameter argument. The string overload
		/// leaves that argument at its default, and the byte-array overload passes true plus the
		/// array length.
		/// </summary>
		public static string ConstructBool(Database database, SqlContext context, bool value)
			=> UseParameters(context) ? context.AddParameter(database, value, DataTypes.Bool, false) : database.Escaping.Escape(value);

		/// <summary>
		/// ConstructNullableBool(db, ctx, null) returns EscapeNullWithType(DataTypes.Bool) even
		/// when ctx uses parameters. A value of true goes to ConstructBool and can become a
		/// parameter.
		/// </summary>
		public static string ConstructNullableBool(Database database, SqlContext context, bool? value)
			=> value.HasValue ? ConstructBool(database, context, value.Value) : database.Escaping.EscapeNullWithType(DataTypes.Bool);

		public static string ConstructByte(Database database, SqlContext context, byte value)
			=> UseParameters(context) ? context.AddParameter(database, value, DataTypes.Byte, false) : database.Escaping.Escape(value);

		public static string ConstructNullableByte(Database database, SqlContext context, byte? value)
			=> value.HasValue ? ConstructByte(database, context, value.Value) : database.Escaping.EscapeNullWithType(DataTypes.Byte);

		public static string ConstructShort(Database database, SqlContext context, short value)
			=> UseParameters(context) ? context.AddParameter(database, value, DataTypes.Short, false) : database.Escaping.Escape(value);

		public static string ConstructNullableShort(Database database, SqlContext context, short? value)
			=> value.HasValue ? ConstructShort(database, context, value.Value) : database.Escaping.EscapeNullWithType(DataTypes.Short);

		public static string ConstructInt(Database database, SqlContext context, int value)
			=> UseParameters(context) ? context.AddParameter(database, value, DataTypes.Int, false) : database.Escaping.Escape(value);

		public static string ConstructNullableInt(Database database, SqlContext context, int? value)
			=> value.HasValue ? ConstructInt(database, context, value.Value) : database.Escaping.EscapeNullWithType(DataTypes.Int);

		public static string ConstructLong(Database database, SqlContext context, long value)
			=> UseParameters(context) ? context.AddParameter(database, value, DataTypes.Long, false) : database.Escaping.Escape(value);

		public static string ConstructNullableLong(Database database, SqlContext context, long? value)
			=> value.HasValue ? ConstructLong(database, context, value.Value) : database.Escaping.EscapeNullWithType(DataTypes.Long);

		public static string ConstructFloat(Database database, SqlContext context, float value)
			=> UseParameters(context) ? context.AddParameter(database, value, DataTypes.Float, false) : database.Escaping.Escape(value);

		public static string ConstructNullableFloat(Database database, SqlContext context, float? value)
			=> value.HasValue ? ConstructFloat(database, context, value.Value) : database.Escaping.EscapeNullWithType(DataTypes.Float);

		public static string ConstructDouble(Database database, SqlContext context, double value)
			=> UseParameters(context) ? context.AddParameter(database, value, DataTypes.Double, false) : database.Escaping.Escape(value);

		public static string ConstructNullableDouble(Database database, SqlContext context, double? value)
			=> value.HasValue ? ConstructDouble(database, context, value.Value) : database.Escaping.EscapeNullWithType(DataTypes.Double);

		public static string ConstructDecimal(Database database, SqlContext context, decimal value)
			=> UseParameters(context) ? context.AddParameter(database, value, DataTypes.Decimal, false) : database.Escaping.Escape(value);

		public static string ConstructNullableDecimal(Database database, SqlContext context, decimal? value)
			=> value.HasValue ? ConstructDecimal(database, context, value.Value) : database.Escaping.EscapeNullWithType(DataTypes.Decimal);

		public static string ConstructGuid(Database database, SqlContext context, Guid value)
			=> UseParameters(context) ? context.AddParameter(database, value, DataTypes.Guid, false) : database.Escaping.Escape(value);

		public static string ConstructNullableGuid(Database database, SqlContext context, Guid? value)
			=> value.HasValue ? ConstructGuid(database, context, value.Value) : database.Escaping.EscapeNullWithType(DataTypes.Guid);

		public static string ConstructDateTime(Database database, SqlContext context, DateTime value)
			=> UseParameters(context) ? context.AddParameter(database, value, DataTypes.DateTime, false) : database.Escaping.Escape(value);

		public static string ConstructNullableDateTime(Database database, SqlContext context, DateTime? value)
			=> value.HasValue ? ConstructDateTime(database, context, value.Value) : database.Escaping.EscapeNullWithType(DataTypes.DateTime);

		/// <summary>
		/// Date and Time take a full DateTime, like ConstructDateTime, but tag the parameter with
		/// their own DataTypes and use EscapeDate or EscapeTime for literals.
		/// </summary>
		public static string ConstructDate(Database database, SqlContext context, DateTime value)
			=> UseParameters(context) ? context.AddParameter(database, value, DataTypes.Date, false) : database.Escaping.EscapeDate(value);

		public static string ConstructNullableDate(Database database, SqlContext context, DateTime? value)
			=> value.HasValue ? ConstructDate(database, context, value.Value) : database.Escaping.EscapeNullWithType(DataTypes.Date);

		public static string ConstructTime(Database database, SqlContext context, DateTime value)
			=> UseParameters(context) ? context.AddParameter(database, value, DataTypes.Time, false) : database.Escaping.EscapeTime(value);

		public static string ConstructNullableTime(Database database, SqlContext context, DateTime? value)
			=> value.HasValue ? ConstructTime(database, context, value.Value) : database.Escaping.EscapeNullWithType(DataTypes.Time);

		public static string ConstructString(Database database, SqlContext context, string value)
		{
			// Null is checked before the mode, so a null string never reaches AddParameter.
			if (value == null)
				return database.Escaping.EscapeNullWithType(DataTypes.String);

			return UseParameters(context) ? context.AddParameter(database, value, DataTypes.String) : database.Escaping.Escape(value);
		}

		public static string ConstructByteArray(Database database, SqlContext context, byte[] value)
		{
			if (value == null)
				return database.Escaping.EscapeNullWithType(DataTypes.ByteArray);

			// On the parameter path the array length travels with the value; the literal path
			// hands the whole array to Escape.
			return UseParameters(context) ? context.AddParameter(database, value, DataTypes.ByteArray, true, value.Length) : database.Escaping.Escape(value);
		}
	}
}
