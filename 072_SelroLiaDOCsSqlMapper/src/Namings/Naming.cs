using System;
using System.Text;

namespace SelroLia.DOCs.SqlMapper.Namings
{
	/// <summary>
	/// Правила записи имен таблиц и столбцов в тексте запроса для сервера: экранирование
	/// (скобками или кавычками), схема, псевдонимы.
	/// </summary>
	public abstract class Naming
	{
		/// <summary>
		/// Кэши имен очищаются, когда в них накопилось столько элементов.
		/// </summary>
		protected const int MaxItemsInCache = 100000;

		/// <summary>
		/// Экранированное имя объекта со схемой.
		/// </summary>
		public abstract string GetNameWithSchema(string name);

		public abstract string GetNameWithSchema<TEnum>(TEnum name) where TEnum : Enum;

		/// <summary>
		/// Экранированное имя (без схемы).
		/// </summary>
		public abstract string GetName(string name);

		public abstract string GetName<TEnum>(TEnum name) where TEnum : Enum;

		/// <summary>
		/// Имя без схемы и без экранирования.
		/// </summary>
		public abstract string GetClearName(string name);

		/// <summary>
		/// Имя, пригодное как часть имени объекта БД: текст в последних скобках, дефисы заменены на '_'.
		/// </summary>
		internal abstract string StrictEscapedTrim(string name);

		internal abstract void ClearCache();

		/// <summary>
		/// Экранированное имя столбца с псевдонимом таблицы: alias."name" (без псевдонима - только имя).
		/// </summary>
		public string GetNameWithAlias(string alias, string name) => GetRawNameWithAlias(alias, GetName(name));

		public string GetNameWithAlias<TEnum>(string alias, TEnum name) where TEnum : Enum => GetRawNameWithAlias(alias, GetName(name));

		public string GetNameWithAlias<TEnumAlias, TEnum>(TEnumAlias alias, TEnum name) where TEnumAlias : Enum where TEnum : Enum
			=> GetRawNameWithAlias(GetName(alias), GetName(name));

		/// <summary>
		/// Уже экранированное имя с псевдонимом: alias.name (без псевдонима - только имя).
		/// </summary>
		public static string GetRawNameWithAlias(string alias, string escapedName)
		{
			return string.IsNullOrEmpty(alias) ? escapedName : alias + "." + escapedName;
		}

		/// <summary>
		/// alias.name AS asName
		/// </summary>
		public static StringBuilder BuildRawNameWithAlias(StringBuilder builder, string alias, string escapedName, string asName)
		{
			BuildRawNameWithAlias(builder, alias, escapedName);
			if (!string.IsNullOrEmpty(asName))
				builder.Append(" AS ").Append(asName);
			return builder;
		}

		public static StringBuilder BuildRawNameWithAlias(StringBuilder builder, string alias, string escapedName)
		{
			if (!string.IsNullOrEmpty(alias))
				builder.Append(alias).Append('.');
			return builder.Append(escapedName);
		}
	}
}
