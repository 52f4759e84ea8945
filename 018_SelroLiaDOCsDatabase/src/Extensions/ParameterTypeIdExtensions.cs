using SelroLia.DOCs.Common;
using SelroLia.DOCs.Data;

namespace SelroLia.DOCs.Database.Extensions
{
	public static class ParameterTypeIdExtensions
	{
		/// <summary>
		/// Поддерживает ли тип использование DISTINCT для платформы <paramref name="platform"/>
		/// с заданным максимальным размером типа данных <paramref name="maxSize"/>
		/// </summary>
		public static bool SupportsDistinct( this ParameterTypeId type, DatabaseServerType platform, int maxSize )
		{
			switch ( type )
			{
				// LOB поля не поддерживают distinct - т.к. имеют ограничения
				case ParameterTypeId.Text:
				case ParameterTypeId.Image:
				case ParameterTypeId.Html:
				case ParameterTypeId.Rtf:
				case ParameterTypeId.XML:
					return false;

				// Строковые типы
				// В случае с неограниченной длиной SQL Server поддерживает distinct - если значение не пустое,
				// в остальных случаях - выдает ошибку "Cannot use text, ntext, or image columns in the 'inserted' and 'deleted' tables.",
				// т.к. создается нелинейный тип данных (выше ограничение), для Oracle - выдает ошибку о невозможности
				// использования LOB-полей по определению - нет возможности проверить на уникальность символьными методами (выше 4000 символов)
				// PostgreSQL не ограничивает длину, поэтому поддерживает DISTINCT
				case ParameterTypeId.VarChar:
				case ParameterTypeId.Password:
					if ( platform == DatabaseServerType.SqlServer )
						return maxSize > 0 && maxSize < 8000;

					if ( platform == DatabaseServerType.Oracle )
						return maxSize > 0 && maxSize < 2000;

					if ( platform == DatabaseServerType.PostgreSql )
						return true;

					break;

				// Для ограниченных типов их максимальный размер не превышает лимитированных для всех СУБД размеров,
				// поэтому алгоритмы, упомянутые выше, применяем без дополнительных условий
				case ParameterTypeId.NVarChar:
				case ParameterTypeId.NText:
				{
					// Unicode and ANSI text use a lower SQL Server bound of 4000 than String,
					// which uses 8000.
					if ( platform == DatabaseServerType.SqlServer )
						return maxSize > 0 && maxSize < 4000;

					if ( platform == DatabaseServerType.Oracle )
						return maxSize > 0 && maxSize < 2000;

					if ( platform == DatabaseServerType.PostgreSql )
						return true;

					break;
				}

				// Числовые типы, типы даты и времени, бинарные типы - возвращаем по умолчанию true
				default:
					return true;
			}

			// This is reached only for a string type on a platform not listed above.
			return false;
		}
	}
}
