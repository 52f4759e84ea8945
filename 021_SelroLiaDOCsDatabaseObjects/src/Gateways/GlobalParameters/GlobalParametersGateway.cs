using System;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Data.Search;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.DatabaseObjects.Queries;


namespace SelroLia.DOCs.DatabaseObjects.Gateways.GlobalParameters
{
	/// <summary>
	/// Предоставляет методы для работы с полями глобальных параметров специальных табличных файлов.
	/// </summary>
	public sealed class GlobalParametersGateway : Gateway
	{
		/// <summary>
		/// Инициализация.
		/// </summary>
		/// <param name="database">Ссылка на соединение с базой данных.</param>
		/// <param name="session">Данные о клиентской сессии, которая является владельцем объекта шлюза.</param>
		public GlobalParametersGateway(DatabaseGateway database, ClientSessionData session) : base(database, session)
		{
		}

		/// <summary>
		/// Конструктор шлюза.
		/// </summary>
		public GlobalParametersGateway(Gateway gateway) : base(gateway)
		{
		}

		/// <summary>
		/// Возвращает значение глобального параметра по его имени. 
		/// </summary>
		/// <param name="globalParameterName">Имя глобального параметра.</param>
		/// <returns>значение параметра</returns>
		public Boolean? GetBooleanParameterValue(String globalParameterName)
		{
			// One session covers both the group lookup and the value query.
			using (new DatabaseSession(Database))
			{
				var parameterGroupsGateway = new ParameterGroupsGateway(this);
				var parameterGroup = parameterGroupsGateway.GetParameterGroup(SystemParameterGroups.GlobalParameters, true, false, true, true);
				var nameParameter = parameterGroup.Parameters.Find(GlobalParametersFields.Name);
				var booleanValue = parameterGroup.Parameters.Find(GlobalParametersFields.BooleanValue);

				var valueObject = SelectQueryBuilder.Create(parameterGroup, Database)
					.AddField(booleanValue)
					.WithTerm(nameParameter, OperationType.Equal, Database.Escape(globalParameterName))
					.WithTerm(SystemFields.IsSystemObject, OperationType.Equal, true)
					.WithTerm(SystemFields.Current, OperationType.Equal, true)
					.WithTerm(SystemFields.VersionLast, OperationType.Equal, true)
					.ExecuteScalar(false);
							
				// Some providers already return a Boolean for the field, so no conversion is
				// needed.
				if (valueObject is Boolean value)
				{
					return value;
				}

				// A row with an empty value comes back as DBNull and no row as null; both end as
				// null. Other types go through Convert.ToBoolean, so a number gives true when
				// non-zero, and text other than "True" or "False" throws FormatException.
				if (valueObject != null && valueObject != DBNull.Value)
				{
					return Convert.ToBoolean(valueObject);
				}

				return null;
			}
		}
	}
}
