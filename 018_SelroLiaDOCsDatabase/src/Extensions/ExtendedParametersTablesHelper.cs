namespace SelroLia.DOCs.Database.Extensions
{
	using System;
	using System.Linq;

	using SelroLia.DOCs.Common;
	using SelroLia.DOCs.Common.Extensions;
	using SelroLia.DOCs.Data;
	using static SelroLia.DOCs.Data.ExtendedParameters;
	using SelroLia.DOCs.Database.Caches;

	public static class ExtendedParametersTablesHelper
	{
		/// <summary>
		/// Возвращает псевдоним вида таблицы
		/// </summary>
		/// <param name="table">Вид таблицы </param>
		public static string GetAlias( this ValueTables table )
		{
			// An empty result is returned when the description is missing or equals the enum name,
			// meaning no alias is defined.
			string alias = table.ToDescription( null );
			if ( alias != table.EnumToString() && !String.IsNullOrEmpty( alias ) )
				return alias;
			return string.Empty;
		}

		/// <summary>
		/// Возвращает псевдоним для ключа вида таблицы
		/// </summary>
		/// <param name="table">Вид таблицы </param>
		/// <param name="platform">платформа БД</param>
		public static string GetTypeAlias( this ValueTables table, DatabaseServerType platform )
		{
			// Oracle reads a separate description key for the type alias.
			string typeKey = platform == DatabaseServerType.Oracle ? "TypeKeyOracle" : "TypeKey";
			string alias = table.ToDescription( typeKey );
			if ( alias != table.EnumToString() && !String.IsNullOrEmpty( alias ) )
				return alias;
			return string.Empty;
		}

		/// <summary>
		/// Порядковый номер представления внешнего параметра. В случае Oracle вхождение в структуру Xml
		/// </summary>
		public static int GetExtendedParameterViewNumber( DatabaseGateway database, ParameterGroup parameterGroup,
			ExtendedParameterInfo extParameter, int? excludeParameterId = null )
		{
			// Counts parameters of the same table with an id up to this one, skipping
			// excludeParameterId. The view index is zero-based: with 100 columns per view, counts
			// 1 to 100 give 0 and 101 gives 1.
			int currentParamsCount = parameterGroup.Parameters.OfType<ExtendedParameterInfo>()
				.Where( x => x.Table == extParameter.Table && 
							 x.Key.Id <= extParameter.Key.Id &&
							 x.Key.Id != (excludeParameterId ?? 0) ).Count();
			var isRightDivider = currentParamsCount > 0 && currentParamsCount % database.Features.MaxColumnsCountInView == 0;

			return currentParamsCount / database.Features.MaxColumnsCountInView - (isRightDivider ? 1 : 0);
		}

		/// <summary>
		/// Возвращает количество представлений внешних параметров (в случае Oracle - xml colCategory)
		/// заданного вида таблицы
		/// </summary>
		public static int GetExtendedParametersViewsCount( DatabaseGateway database, ParameterGroup parameterGroup,
			ValueTables tableName )
		{
			int parametersCount = parameterGroup.Parameters.Where( param => param is ExtendedParameterInfo extParam && extParam.Table == tableName ).Count();
			if ( parametersCount <= 0 )
				return 0;

			// This is the ceiling of count over columns per view. For example, 250 parameters with
			// 100 per view give 3 views. The result is 0 when there are none.
			return (int)Math.Ceiling( parametersCount / (double)database.Features.MaxColumnsCountInView );
		}
	}
}
