using System;
using System.Linq;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.Extensions;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.Database.Select.Fields;
using SelroLia.DOCs.DatabaseObjects.Gateways.Readers;
using SelroLia.DOCs.DatabaseObjects.Gateways.ReferenceHierarchy;

namespace SelroLia.DOCs.DatabaseObjects.Gateways
{
	/// <summary>
	/// Содержит методы украшения объекта <see cref="SelectQueryBuilder"/> для получения параметров объекта <see cref="ParameterGroup"/>
	/// </summary>
	internal static class ParameterGroupAddParameters
	{
		/// <summary>
		/// Добавить в строящийся запрос системные поля объекта, если они есть для данного объекта
		/// </summary>
		/// <param name="mainGroup">Объект, параметры которого нужно получить</param>
		/// <param name="query">Строящийся запрос</param>
		/// <param name="link">Связь</param>
		/// <exception cref="System.ArgumentNullException"><paramref name="mainGroup"/> is <see langword="null"/>.</exception>
		/// <exception cref="System.ArgumentNullException"><paramref name="query"/> is <see langword="null"/>.</exception>
		internal static void AddGroupSystemParameters(this ParameterGroup mainGroup, ParameterGroup link, SelectQueryBuilder query)
		{
			if (mainGroup is null)
				throw new ArgumentNullException(nameof(mainGroup));
			if (query is null)
				throw new ArgumentNullException(nameof(query));

			DatabaseGateway database = query.Database;
			var tableName = mainGroup.TableName;
			// A non-null link means the group is reached through that link, and the fields are
			// added in link-qualified form.
			var isTable = link != null;

			// A null SystemParameters list adds nothing, without an error.
			if (mainGroup.SystemParameters != null)
			{
				foreach (SystemFields currentSystParam in mainGroup.SystemParameters)
				{
					// Presence is checked per table, so groups whose tables lack some system
					// columns can share one SystemParameters list.
					if ((ParametersBuilder.SystemFieldExists(database, tableName, currentSystParam)))
					{
						if (currentSystParam == SystemFields.StartDate || currentSystParam == SystemFields.EndDate)
						{
							// With a link the alias is resolved through the link, so the CASE
							// expression refers to the same joined table instance that AddField
							// would use.
							string objectAlias = isTable ? query.Alias(link, mainGroup) : query.Alias(mainGroup);
							AddStartEndDatesFieldExpression(query, objectAlias, currentSystParam);
							// The date field is already added as a CASE expression; falling
							// through would add the raw column a second time.
							continue;
						}

						query.AddField(link, mainGroup, currentSystParam, isTable);
					}
					else
					{
						// A system field missing from the table still gets a substitute, so the
						// set of selected fields does not depend on the table's actual columns.
						ParametersBuilder.AddSystemFieldSubstitute(mainGroup, query, currentSystParam, isTable);
					}
				}
			}
		}

		/// <summary>
		/// Добавляет поле, возвращающее пустое значение вместо минимального или максимального значения даты и времени в зависимости от выбранного параметра.
		/// </summary>
		/// <param name="query">Строящийся запрос</param>
		/// <param name="groupAlias">Псевдоним группы, из которой выбирается поле.</param>
		/// <param name="field">Поле группы.</param>
		internal static void AddStartEndDatesFieldExpression(this SelectQueryBuilder query, string groupAlias, SystemFields field)
		{
			DatabaseValuesManager databaseValues = query.Database.ValuesManager;
			var columnName = query.Field(groupAlias, field);
			var columnAlias = DatabaseEntityNameCreator.Alias(groupAlias, field);
			// StartDate is compared with the database's minimum date and EndDate with its maximum;
			// any other field gets the maximum value as its placeholder.
			var dateTimeSubstitute = (field == SystemFields.StartDate) ? databaseValues.DateTimeMinValue : databaseValues.DateTimeMaxValue;

			// Builds CASE column WHEN placeholder THEN null ELSE column, under the same alias a
			// plain field would get, so readers see an empty value instead of the placeholder
			// date.
			CaseField dateTimeField = CaseFieldBuilder.BuildTemplateForField(query, columnName, columnAlias)
				.When(dateTimeSubstitute, false)
				.Then(databaseValues.NullValueString, false)
				.ElseField(columnName);

			query.AddCaseField(dateTimeField);
		}

		/// <summary>
		/// Добавить в строящийся запрос параметры объекта и подчиненных ему, если те есть
		/// </summary>
		/// <param name="mainGroup">Объект, параметры которого нужно получить</param>
		/// <param name="query">Строящийся запрос</param>
		/// <param name="readActions">Методы чтения результатов запроса</param>
		/// <param name="groupReadAction">Метод чтения параметров указанного объекта</param>
		/// <param name="linkGroup">Связь</param>
		/// <param name="canAddParameterFunc">Метод, проверяющий, можно ли добавлять данный параметр в запрос</param>
		/// <param name="parameterAdded">Метод, вызываемый при добавлении параметра в запрос</param>
		/// <exception cref="System.ArgumentNullException"><paramref name="mainGroup"/> is <see langword="null"/>.</exception>
		/// <exception cref="System.ArgumentNullException"><paramref name="query"/> is <see langword="null"/>.</exception>
		internal static void AddGroupParameters(this ParameterGroup mainGroup, SelectQueryBuilder query, ReadActionGroup readActions = null, ParameterGroupReadAction groupReadAction = null, ParameterGroup linkGroup = null, Func<ParameterInfo, bool> canAddParameterFunc = null, Action<ParameterInfo> parameterAdded = null)
		{
			if (mainGroup is null)
				throw new ArgumentNullException(nameof(mainGroup));
			if (query is null)
				throw new ArgumentNullException(nameof(query));

			// Extended parameters are left out here; AddGroupExtendedParameters adds them through
			// a join.
			var normalParameters = mainGroup.Parameters.FindAll(parameter => !parameter.IsExtended);
			// With no ordinary parameters the method returns before calling either callback.
			if (normalParameters.Count == 0)
				return;

			foreach (var parameter in normalParameters)
			{
				// Without a filter every parameter is added; parameterAdded is called only for
				// parameters that pass it.
				if (canAddParameterFunc?.Invoke(parameter) ?? true)
				{
					InternalAddParameter(query, parameter, mainGroup, readActions, groupReadAction, linkGroup);
					parameterAdded?.Invoke(parameter);
				}
			}
		}

		/// <summary>
		/// Добавить в строящийся запрос внешние параметры объекта
		/// </summary>
		/// <param name="mainGroup">Объект, параметры которого нужно получить</param>
		/// <param name="query">Строящийся запрос</param>
		/// <param name="readActions">Методы чтения результатов запроса</param>
		/// <param name="linkGroup">Связь</param>
		/// <param name="canAddParameterFunc">Метод, проверяющий, можно ли добавлять данный параметр в запрос</param>
		/// <param name="parameterAdded">Метод, вызываемый при добавлении параметра в запрос</param>
		/// <exception cref="System.ArgumentNullException"><paramref name="mainGroup"/> is <see langword="null"/>.</exception>
		/// <exception cref="System.ArgumentNullException"><paramref name="query"/> is <see langword="null"/>.</exception>
		internal static void AddGroupExtendedParameters(this ParameterGroup mainGroup, SelectQueryBuilder query, ReadActionGroup readActions = null, ParameterGroup linkGroup = null, Func<ExtendedParameterInfo, bool> canAddParameterFunc = null, Action<ParameterInfo> parameterAdded = null)
		{
			if (mainGroup is null)
				throw new ArgumentNullException(nameof(mainGroup));
			if (query is null)
				throw new ArgumentNullException(nameof(query));

			// Groups without extended parameter support add no join and no fields.
			if (!mainGroup.SupportsExtendedParameters)
				return;

			foreach (ExtendedParameterInfo extParameter in mainGroup.Parameters.OfType<ExtendedParameterInfo>())
			{
				if (canAddParameterFunc?.Invoke(extParameter) ?? true)
				{
					// The join is fetched or created for each parameter that passes the filter, so
					// a group whose parameters are all filtered out adds no join.
					Join joinToEavTable = AutoViewJoinBuilder.GetOrAddAutoViewJoin(linkGroup, mainGroup, query, extParameter);

					// The result of a duplicate check in readActions is not reported back, so
					// parameterAdded below also runs for a parameter that was skipped.
					InternalAddExtendedParameter(query, extParameter, joinToEavTable.Alias, readActions);
					parameterAdded?.Invoke(extParameter);
				}
			}
		}

		/// <summary>
		/// Добавить в запрос указанный параметр указанного объекта
		/// </summary>
		/// <param name="query">Выбираемый запрос</param>
		/// <param name="parameter">Добавляемый параметр</param>
		/// <param name="ownerGroup">Группа, которой принадлежит данный параметр</param>
		/// <param name="readActions">Методы чтения данных запроса</param>
		/// <param name="linkGroup">Группа, к которой добавляемый параметр добавляется через связь, его принадлежащую, если не указано, то добавленный параметр не будет присутствовать в запросе, так как связь к нему не будет определена</param>
		/// <param name="groupReadAction">Метод чтения параметра группы, к которой добавляется параметр</param>
		/// <exception cref="ArgumentNullException"><paramref name="query"/> is <see langword="null"/>.</exception>
		/// <exception cref="ArgumentNullException"><paramref name="parameter"/> is <see langword="null"/>.</exception>
		/// <exception cref="ArgumentNullException"><paramref name="ownerGroup"/> is <see langword="null"/>.</exception>
		internal static void AddParameter(SelectQueryBuilder query, ParameterInfo parameter, ParameterGroup ownerGroup, ReadActionGroup readActions = null, ParameterGroup linkGroup = null, ParameterGroupReadAction groupReadAction = null)
		{
			if (query is null)
				throw new ArgumentNullException(nameof(query));
			if (parameter is null)
				throw new ArgumentNullException(nameof(parameter));
			if (ownerGroup is null)
				throw new ArgumentNullException(nameof(ownerGroup));

			InternalAddParameter(query, parameter, ownerGroup, readActions, groupReadAction, linkGroup);
		}

		/// <summary>
		/// Добавить в запрос указанный параметр указанного объекта
		/// </summary>
		/// <param name="query">Выбираемый запрос</param>
		/// <param name="extParameter">Внешний параметр</param>
		/// <param name="joinAlias">Псевдоним связи</param>
		/// <exception cref="ArgumentNullException"><paramref name="query"/> is <see langword="null"/>.</exception>
		/// <exception cref="ArgumentNullException"><paramref name="extParameter"/> is <see langword="null"/>.</exception>
		/// <exception cref="ArgumentNullException"><paramref name="joinAlias"/> is <see langword="null"/>.</exception>
		[Obsolete("Используйте метод AddExtendedParameter с дополнительным параметром readActions")]
		internal static void AddExtendedParameter(SelectQueryBuilder query, ExtendedParameterInfo extParameter, string joinAlias)
		{
			if (query is null)
				throw new ArgumentNullException(nameof(query));
			if (extParameter is null)
				throw new ArgumentNullException(nameof(extParameter));
			// Empty and whitespace aliases are rejected as well as null, all with
			// ArgumentNullException.
			if (string.IsNullOrWhiteSpace(joinAlias))
				throw new ArgumentNullException(nameof(joinAlias));

			InternalAddExtendedParameter(query, extParameter, joinAlias, null);
		}

		/// <summary>
		/// Добавить в запрос указанный внешний параметр указанного объекта
		/// </summary>
		/// <param name="query">Выбираемый запрос</param>
		/// <param name="extParameter">Внешний параметр</param>
		/// <param name="joinAlias">Псевдоним связи</param>
		/// <param name="readActions">Методы чтения данных запроса</param>
		/// <remarks>В случае, если передан <paramref name="readActions"/>, то не будет добавлен параметр, уже имеющийся в запросе, чтобы не было проблем записи с дублирующимися именами полей.</remarks>
		/// <exception cref="ArgumentNullException"><paramref name="query"/> is <see langword="null"/>.</exception>
		/// <exception cref="ArgumentNullException"><paramref name="extParameter"/> is <see langword="null"/>.</exception>
		/// <exception cref="ArgumentNullException"><paramref name="joinAlias"/> is <see langword="null"/>.</exception>
		internal static void AddExtendedParameter(SelectQueryBuilder query, ExtendedParameterInfo extParameter, string joinAlias, ReadActionGroup readActions = null)
		{
			if (query is null)
				throw new ArgumentNullException(nameof(query));
			if (extParameter is null)
				throw new ArgumentNullException(nameof(extParameter));
			if (string.IsNullOrWhiteSpace(joinAlias))
				throw new ArgumentNullException(nameof(joinAlias));

			InternalAddExtendedParameter(query, extParameter, joinAlias, readActions);
		}

		/// <summary>
		/// Добавить в строящийся запрос профильный параметр
		/// </summary>
		/// <param name="query">Выбираемый запрос</param>
		/// <param name="parameter">Добавляемый параметр</param>
		/// <param name="ownerGroup">Группа, которой принадлежит данный параметр</param>
		/// <param name="readActions">Методы чтения данных запроса</param>
		/// <param name="linkGroup">Группа, к которой добавляемый параметр добавляется через связь, его принадлежащую, если не указано, то добавленный параметр не будет присутствовать в запросе, так как связь к нему не будет определена</param>
		/// <param name="groupReadAction">Метод чтения параметров связи</param>
		private static void InternalAddParameter(SelectQueryBuilder query, ParameterInfo parameter, ParameterGroup ownerGroup, ReadActionGroup readActions, ParameterGroupReadAction groupReadAction = null, ParameterGroup linkGroup = null)
		{
			if (readActions != null)
			{
				// The read action's column index is taken from query.FieldCount before AddField
				// below, so it points at the field about to be added; swapping the two steps would
				// shift every reader by one column.
				ReadAction readAction = FieldReadAction.Create(parameter, query.FieldCount, readActions.Table);

				// A group read action takes the reader in place of the shared list, so the reader
				// belongs to that group's reading.
				if (groupReadAction != null)
				{
					groupReadAction.Actions.Add(readAction);
				}
				else
				{
					readActions.Actions.Add(readAction);
				}
			}
			// The field is added even when readActions is null; in that case nobody reads the
			// column.
			query.AddField(linkGroup, ownerGroup, parameter, true);
		}

		/// <summary>
		/// Добавить в строящийся запрос внешний параметр
		/// </summary>
		/// <param name="query">Выбираемый запрос</param>
		/// <param name="extParameter">Добавляемый параметр</param>
		/// <param name="joinAlias">Псевдоним связи</param>
		/// <param name="readActions">Методы чтения данных запроса</param>
		private static void InternalAddExtendedParameter(SelectQueryBuilder query, ExtendedParameterInfo extParameter, string joinAlias, ReadActionGroup readActions)
		{
			if (readActions != null)
			{
				// When a reader for this parameter already exists in the table, neither a reader
				// nor a field is added, which keeps duplicate field names out of the result;
				// without readActions no such check is made.
				if (FieldReadAction.ParameterExists(extParameter, readActions.Table))
				{
					return;
				}
				// Index is captured before the field is added further down, so it matches the
				// column this parameter will occupy in the result.
				ReadAction readAction = FieldReadAction.Create(extParameter, query.FieldCount, readActions.Table);
				readActions.Actions.Add(readAction);
			}

			// Добавление внешних параметров
			string column = AutoViewFieldNameGenerator.Generate(query.Database.DatabaseServer, extParameter);

			// The alias is built from the join alias and the parameter, so the same parameter
			// reached through two joins gets two distinct names.
			query.AddField(joinAlias, column, DbSystemObjectsNameFactory.Alias(joinAlias, extParameter));
		}
	}
}
