using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

#nullable enable

namespace SelroLia.DOCs.DatabaseObjects.Gateways;

using Common.Extensions;

using Database;
using Database.Select;
using Database.Terms;

using Data;
using Data.Search;

using Database.Structure.TableModel;

using Readers;

using Reference;

/// <summary>
/// Набор методов валидации входных аргументов для оболочек вокруг шлюзов.
/// </summary>
internal static class ArgumentsValidator
{
#region Common

	/// <summary>
	/// Проверяет, что значение не является значением по умолчанию
	/// </summary>
	/// <param name="value">Значение, которое необходимо проверить</param>
	/// <param name="argName">Имя входного аргумента</param>
	/// <typeparam name="T">Тип значения</typeparam>
	/// <exception cref="InvalidOperationException">Если значение соответствует значению по умолчанию или null</exception>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	internal static void ThrowIfDefaultValue<T>(T value, string? argName = null)
	{
		// Equals(object, object) boxes value types. As a result 0, false, Guid.Empty and null all
		// count as default. The exception message is just the argument name, with no suffix.
		if (Equals(value, default(T)))
			throw new InvalidOperationException(string.IsNullOrEmpty(argName) ? nameof(value) : argName);
	}

#endregion Common

#region Gateway and factories

	/// <summary>
	/// Проверяет, что шлюз доступа к базе данных не является null
	/// </summary>
	/// <param name="gateway">Шлюз для работы с базой данных</param>
	/// <param name="argName">Имя входного аргумента</param>
	/// <exception cref="InvalidOperationException">Если шлюз для работы с базой данных является null</exception>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	internal static void ThrowIfGatewayIsNull(this Gateway? gateway, string? argName = null)
	{
		// In this region a null gets InvalidOperationException rather than ArgumentNullException.
		// Callers that catch by exception type must take that into account.
		if (gateway is null)
			throw new InvalidOperationException((string.IsNullOrEmpty(argName) ? nameof(gateway) : argName) + " is null");
	}

	/// <summary>
	/// Проверяет, что фабрика подключений к СУБД не является null
	/// </summary>
	/// <param name="database">Фабрика подключений к СУБД</param>
	/// <param name="argName">Имя входного аргумента</param>
	/// <exception cref="InvalidOperationException">Если фабрика подключений к СУБД равна null</exception>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	internal static void ThrowIfDatabaseIsNull(this Database.DatabaseGateway? database, string? argName = null)
	{
		// The message is the argument name followed by " is null". When argName is null or empty,
		// the parameter's own name is used instead.
		if (database is null)
			throw new InvalidOperationException((string.IsNullOrEmpty(argName) ? nameof(database) : argName) + " is null");
	}

	/// <summary>
	/// Проверяет, что параметры сеанса не равны null
	/// </summary>
	/// <param name="sessionData">Данные сеанса клиента</param>
	/// <param name="argName">Имя входного аргумента</param>
	/// <exception cref="InvalidOperationException">Если sessionData is null</exception>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	internal static void ThrowIfClientSessionDataIsNull(ClientSessionData? sessionData, string? argName = null)
	{
		// This reports null with InvalidOperationException. ThrowIfSessionDataIsNull checks the
		// same type but throws ArgumentNullException.
		if (sessionData is null)
			throw new InvalidOperationException((string.IsNullOrEmpty(argName) ? nameof(sessionData) : argName) + " is null");
	}

#endregion Gateway and factories

#region Load settings, load context, etc.

	/// <summary>
	/// Проверяет, что настройки загрузки объекта не являются null
	/// </summary>
	/// <param name="loadSettings">Настройки загрузки объекта</param>
	/// <param name="argName">Имя входного аргумента</param>
	/// <exception cref="InvalidOperationException">Если настройки загрузки объекта является null</exception>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	internal static void ThrowIfLoadSettingsIsNull(ObjectLoadSettings? loadSettings, string? argName = null)
	{
		// A null loadSettings throws InvalidOperationException, the same exception type as the
		// other checks in this region.
		if (loadSettings is null)
			throw new InvalidOperationException((string.IsNullOrEmpty(argName) ? nameof(loadSettings) : argName) + " is null");
	}

	/// <summary>
	/// Проверяет, что группа параметров не является null
	/// </summary>
	/// <param name="parameterGroup">Группа параметров</param>
	/// <param name="argName">Имя входного аргумента</param>
	/// <exception cref="InvalidOperationException">Если группа параметров является null</exception>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	internal static void ThrowIfParameterGroupIsNull(this ParameterGroup? parameterGroup, string? argName = null)
	{
		// The same pattern as the other null checks here: InvalidOperationException, with the
		// message built as the name plus " is null".
		if (parameterGroup is null)
			throw new InvalidOperationException((string.IsNullOrEmpty(argName) ? nameof(parameterGroup) : argName) + " is null");
	}

	/// <summary>
	/// Проверяет, что Id группы параметров не равен нулю
	/// </summary>
	/// <param name="groupId">Id группы параметров</param>
	/// <param name="argName">Имя входного аргумента</param>
	/// <exception cref="InvalidOperationException">Если Id группы параметров равен нулю</exception>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	internal static void ThrowIfGroupIdIsZero(int groupId, string? argName = null)
	{
		// Only zero is rejected. Negative Ids pass this check.
		if (groupId == 0)
			throw new InvalidOperationException((string.IsNullOrEmpty(argName) ? nameof(groupId) : argName) + " = 0");
	}

	/// <summary>
	/// Проверяет, что Id группы параметров не пустой
	/// </summary>
	/// <param name="groupGuid">Guid группы параметров</param>
	/// <param name="argName">Имя входного аргумента</param>
	/// <exception cref="InvalidOperationException">Если Guid группы параметров пустой</exception>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	internal static void ThrowIfGroupGuidIsEmpty(Guid groupGuid, string? argName = null)
	{
		// Only Guid.Empty is rejected. The message ends in " is empty".
		if (groupGuid == Guid.Empty)
			throw new InvalidOperationException((string.IsNullOrEmpty(argName) ? nameof(groupGuid) : argName) + " is empty");
	}

#endregion Load settings, load context, etc.

#region Parameters

	/// <summary>
	/// Проверяет, что объект параметра не является null
	/// </summary>
	/// <param name="parameterInfo">Параметр</param>
	/// <param name="argName">Имя входного аргумента</param>
	/// <exception cref="ArgumentNullException">Если объект параметра является null</exception>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	internal static void ThrowIfParameterIsNull(ParameterInfo? parameterInfo, string? argName = null)
	{
		// From this region on, a null argument throws ArgumentNullException, and the argument name
		// goes into ParamName rather than the message.
		if (parameterInfo is null)
			throw new ArgumentNullException(string.IsNullOrEmpty(argName) ? nameof(parameterInfo) : argName);
	}

	/// <summary>
	/// Проверяет, что ссылки на расширенный параметр не равны null
	/// </summary>
	/// <param name="referenceLink">Ссылки на расширенный параметр</param>
	/// <param name="argName">Имя входного аргумента</param>
	/// <exception cref="ArgumentNullException">Если ссылки на расширенный параметр равны null</exception>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	internal static void ThrowIfExtendedParameterReferenceLinkIsNull(ExtendedParameterReferenceLink? referenceLink, string? argName = null)
	{
		// A null link throws ArgumentNullException, with the argument name as ParamName.
		if (referenceLink is null)
			throw new ArgumentNullException(string.IsNullOrEmpty(argName) ? nameof(referenceLink) : argName);
	}

	/// <summary>
	/// Проверяет, что Id параметра не равен нулю
	/// </summary>
	/// <param name="parameterId">Id параметра</param>
	/// <param name="argName">Имя входного аргумента</param>
	/// <exception cref="InvalidOperationException">Если Id параметра равен нулю</exception>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	internal static void ThrowIfParameterIdIsZero(this int parameterId, string? argName = null)
	{
		// Only zero is rejected, so negative Ids pass. The message uses " == 0", whereas the group
		// Id check uses " = 0".
		if (parameterId == 0)
			throw new InvalidOperationException((string.IsNullOrEmpty(argName) ? nameof(parameterId) : argName) + " == 0");
	}

	/// <summary>
	/// Проверяет, что Id параметра не пустой
	/// </summary>
	/// <param name="parameterGuid">Guid параметра</param>
	/// <param name="argName">Имя входного аргумента</param>
	/// <exception cref="InvalidOperationException">Если Guid параметра пустой</exception>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	internal static void ThrowIfParameterGuidIsEmtpy(Guid parameterGuid, string? argName = null)
	{
		// Only Guid.Empty fails this check, with InvalidOperationException.
		if (parameterGuid == Guid.Empty)
			throw new InvalidOperationException((string.IsNullOrEmpty(argName) ? nameof(parameterGuid) : argName) + " is empty");
	}

	/// <summary>
	/// Проверяет, что шлюз для работы с группами параметров не равен null
	/// </summary>
	/// <param name="parameterGroups">Шлюз для работы с группами параметров</param>
	/// <param name="argName">Имя входного аргумента</param>
	/// <exception cref="ArgumentNullException">Если шлюз для работы с группами параметров равен null</exception>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	internal static void ThrowIfParameterGroupsGatewayIsNull(this ParameterGroupsGateway? parameterGroups, string? argName = null)
	{
		// A null gateway throws ArgumentNullException here. The Gateway and DatabaseGateway checks
		// throw InvalidOperationException instead.
		if (parameterGroups is null)
			throw new ArgumentNullException(string.IsNullOrEmpty(argName) ? nameof(parameterGroups) : argName);
	}

	/// <summary>
	/// Throws ArgumentNullException when the parameters gateway is null. An empty argName falls
	/// back to "parametersGateway".
	/// </summary>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	internal static void ThrowIfParametersGatewayIsNull(IParametersGateway? parametersGateway, string? argName = null)
	{
		// The interface-typed argument is tested by reference only, so any non-null implementation
		// passes.
		if (parametersGateway is null)
			throw new ArgumentNullException(string.IsNullOrEmpty(argName) ? nameof(parametersGateway) : argName);
	}

	/// <summary>
	/// Проверяет, что инициализатор чтения параметров не является null
	/// </summary>
	/// <param name="reader">Инициализатор чтения параметров</param>
	/// <param name="argName">Имя входного аргумента</param>
	/// <typeparam name="T">Тип инициализатора чтения</typeparam>
	/// <typeparam name="TCollection">Тип коллекции информации о параметре/параметрах</typeparam>
	/// <exception cref="ArgumentNullException">Если инициализатор чтения равен null</exception>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	internal static void ThrowIfReaderIsNull<T, TCollection>(T? reader, string? argName = null)
		where T : PageReader<TCollection>
		where TCollection : class
	{
		// TCollection cannot be inferred from the reader argument, so callers must supply both
		// type arguments explicitly.
		if (reader is null)
			throw new ArgumentNullException(string.IsNullOrEmpty(argName) ? nameof(reader) : argName);
	}

	/// <summary>
	/// Проверяет, что шлюз для работы с псевдонимами параметров не равен null
	/// </summary>
	/// <param name="aliasesGateway">Шлюз для работы с псевдонимами параметров</param>
	/// <param name="argName">Имя входного аргумента</param>
	/// <exception cref="ArgumentNullException">Если шлюз для работы с псевдонимами параметров равен null</exception>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	internal static void ThrowIfParameterAliasesGatewayIsNull(
		ExtendedParameterAliasesGateway? aliasesGateway,
		string? argName = null)
	{
		// A null aliases gateway throws ArgumentNullException, with the argument name as
		// ParamName.
		if (aliasesGateway is null)
			throw new ArgumentNullException(string.IsNullOrEmpty(argName) ? nameof(aliasesGateway) : argName);
	}

	/// <summary>
	/// Проверяет, что коллекция параметров не равна null
	/// </summary>
	/// <param name="parameters">Коллекция параметров</param>
	/// <param name="argName">Имя входного аргумента</param>
	/// <exception cref="ArgumentNullException">Если коллекция параметров равна null</exception>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	internal static void ThrowIfParametersAreNull(ParameterInfoCollection? parameters, string? argName = null)
	{
		// Only null is rejected. An empty collection passes this check.
		if (parameters is null)
			throw new ArgumentNullException(string.IsNullOrEmpty(argName) ? nameof(parameters) : argName);
	}

#endregion Parameters

#region Reference items

	/// <summary>
	/// Проверяет, что строка справочника не равна null
	/// </summary>
	/// <param name="dataObject">Строка справочника</param>
	/// <param name="argName">Имя входного аргумента</param>
	/// <exception cref="ArgumentNullException">Если строка справочника переданная в метод равна null</exception>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	internal static void ThrowIfReferenceDataObjectIsNull(ReferenceDataObject? dataObject, string? argName = null)
	{
		// Only null is checked. The row's contents are not validated.
		if (dataObject is null)
			throw new ArgumentNullException(string.IsNullOrEmpty(argName) ? nameof(dataObject) : argName);
	}

	/// <summary>
	/// Проверяет, что строка справочника не равна null
	/// </summary>
	/// <param name="dataObject">Строка справочника</param>
	/// <param name="argName">Имя входного аргумента</param>
	/// <exception cref="ArgumentNullException">Если строка справочника переданная в метод равна null</exception>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	internal static void ThrowIfTempDataObjectIsNull(TempDataObject? dataObject, string? argName = null)
	{
		// A null TempDataObject throws ArgumentNullException, using the same default name,
		// "dataObject", as the reference-row check.
		if (dataObject is null)
			throw new ArgumentNullException(string.IsNullOrEmpty(argName) ? nameof(dataObject) : argName);
	}

	/// <summary>
	/// Проверяет, что информация о таблице не равна null
	/// </summary>
	/// <param name="tableInfo">Информация о таблице</param>
	/// <param name="argName">Имя входного аргумента</param>
	/// <exception cref="ArgumentNullException">Если информация о таблице равна null</exception>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	internal static void ThrowIfTableInfoIsNull(TableInfo? tableInfo, string? argName = null)
	{
		// Only the reference is tested here. ThrowIfTableInfoIsNullOrInvalid adds the checks on
		// the content.
		if (tableInfo is null)
			throw new ArgumentNullException(string.IsNullOrEmpty(argName) ? nameof(tableInfo) : argName);
	}

	/// <summary>
	/// Проверяет, что информация об индексе не равна null
	/// </summary>
	/// <param name="indexInfo">Информация об индексе</param>
	/// <param name="argName">Имя входного аргумента</param>
	/// <exception cref="ArgumentNullException">Если информация об индексе равна null</exception>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	internal static void ThrowIfIndexInfoIsNull(IndexInfo? indexInfo, string? argName = null)
	{
		// Only null is rejected. The index's contents are not inspected.
		if (indexInfo is null)
			throw new ArgumentNullException(string.IsNullOrEmpty(argName) ? nameof(indexInfo) : argName);
	}

	/// <summary>
	/// Выполняет проверку на null и пустое имя таблица/нетабличного справочника
	/// </summary>
	/// <param name="tableInfo">Информация о таблице</param>
	/// <param name="argName">Имя входного аргумента</param>
	/// <exception cref="InvalidOperationException"></exception>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	internal static void ThrowIfTableInfoIsNullOrInvalid(TableInfo? tableInfo, string? argName = null)
	{
		// The null check comes first, so a null tableInfo throws ArgumentNullException, while an
		// invalid one throws InvalidOperationException.
		ThrowIfTableInfoIsNull(tableInfo, argName);

		// Fields is checked only for null, so an empty field list passes.
		if (tableInfo.Fields is null)
			throw new InvalidOperationException((string.IsNullOrEmpty(argName) ? nameof(tableInfo) : argName) + ".Fields is null");

		// The name must have at least one non-whitespace character, so "   " is rejected even
		// though the message says "null or empty".
		if (string.IsNullOrWhiteSpace(tableInfo.Name))
			throw new InvalidOperationException((string.IsNullOrEmpty(argName) ? nameof(tableInfo) : argName) + ".Name is null or empty");
	}

#endregion Reference items

#region Common collections

	/// <summary>
	/// Выполняет проверку на null коллекции
	/// </summary>
	/// <param name="collection">Проверяемая коллекция</param>
	/// <param name="argName">Имя коллекции/аргумента</param>
	/// <typeparam name="T">Тип значений коллекции</typeparam>
	/// <exception cref="ArgumentNullException">Если коллекция равна null</exception>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	internal static void ThrowIfCollectionIsNull<T>(this IEnumerable<T>? collection, string? argName = null)
	{
		// Only null is tested. The sequence is not enumerated, so a lazy query is not run.
		if (collection is null)
			throw new ArgumentNullException(string.IsNullOrEmpty(argName) ? nameof(collection) : argName);
	}

	/// <summary>
	/// Выполняет проверку на null и указанное значение выходит за допустимые пределы коллекции
	/// </summary>
	/// <param name="collection">Проверяемая коллекция</param>
	/// <param name="itemIndex">Индекс элемента</param>
	/// <param name="collectionArgName">Имя коллекции</param>
	/// <typeparam name="T">Тип значений коллекции</typeparam>
	/// <exception cref="ArgumentNullException">Если коллекция равна null</exception>
	/// <exception cref="ArgumentOutOfRangeException">Если itemIndex больше или равен количеству элементов коллекции или меньше 0</exception>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	internal static void ThrowIfCollectionIsNullOrOutOfRange<T>(ICollection<T>? collection, int itemIndex, string? collectionArgName = null)
	{
		// Null is reported before the range check, so Count is never read on a null collection.
		if (collection is null)
			throw new ArgumentNullException(string.IsNullOrEmpty(collectionArgName) ? nameof(collection) : collectionArgName);

		// The valid range is 0 to Count - 1. For Count 3, an index of 3 or -1 throws. The index
		// appears in ParamName, for example "items[3]".
		if (itemIndex >= collection.Count || itemIndex < 0)
			throw new ArgumentOutOfRangeException(string.IsNullOrEmpty(collectionArgName) ? $"{nameof(collection)}[{itemIndex}]" : $"{collectionArgName}[{itemIndex}]");
	}

	/// <summary>
	/// Выполняет проверку на null и отсутствие элементов в коллекции
	/// </summary>
	/// <param name="collection">Проверяемая коллекция</param>
	/// <param name="argName">Имя коллекции/аргумента</param>
	/// <typeparam name="T">Тип значений коллекции</typeparam>
	/// <exception cref="ArgumentNullException">Если коллекция равна null</exception>
	/// <exception cref="InvalidOperationException">Если коллекция не содержит элементов</exception>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	internal static void ThrowIfCollectionIsNullOrEmpty<T>(this IEnumerable<T>? collection, string? argName = null)
	{
		// Null and empty are reported with different exception types: ArgumentNullException and
		// InvalidOperationException.
		if (collection is null)
			throw new ArgumentNullException(string.IsNullOrEmpty(argName) ? nameof(collection) : argName);

		// Any() starts enumerating the sequence. A lazy or single-pass sequence may run its
		// source, and a single-pass one loses its first element.
		if (!collection.Any())
			throw new InvalidOperationException(string.IsNullOrEmpty(argName) ? nameof(collection) : argName);
	}

	/// <summary>
	/// Выполняет проверку на null контекста
	/// </summary>
	/// <param name="context">Проверяемый контекст</param>
	/// <param name="argName">Имя аргумента</param>
	/// <typeparam name="TKey">Тип ключа в контексте</typeparam>
	/// <typeparam name="TValue">Тип значения в контексте</typeparam>
	/// <exception cref="InvalidOperationException">Если контекст равен null</exception>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	internal static void ThrowIfContextIsNull<TKey, TValue>(Context<TKey, TValue>? context, string? argName = null)
	{
		// A null context throws InvalidOperationException, in line with the Gateway and session
		// checks rather than the other collection checks.
		if (context is null)
			throw new InvalidOperationException((string.IsNullOrEmpty(argName) ? nameof(context) : argName) + " is null");
	}

#endregion Common collections

#region currently unused

	/// <summary>
	/// Проверяет, что строка не равна null
	/// </summary>
	/// <param name="value">Проверяемая строка</param>
	/// <param name="argName">Имя входного аргумента</param>
	/// <exception cref="ArgumentNullException">Если строка равна null</exception>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	internal static void ThrowIfStringIsNull(string? value, string? argName = null)
	{
		// Only null is rejected. The empty string passes.
		if (value is null)
			throw new ArgumentNullException(string.IsNullOrEmpty(argName) ? nameof(value) : argName);
	}

	/// <summary>
	/// Проверяет, что строка не равна null или является пустой
	/// </summary>
	/// <param name="value">Проверяемая строка</param>
	/// <param name="argName">Имя входного аргумента</param>
	/// <exception cref="ArgumentNullException">Если строка равна null</exception>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	internal static void ThrowIfStringIsNullOrEmpty(string? value, string? argName = null)
	{
		// An empty string also throws ArgumentNullException, the same type as null, so callers
		// cannot tell the two cases apart by exception type.
		if (string.IsNullOrEmpty(value))
			throw new ArgumentNullException(string.IsNullOrEmpty(argName) ? nameof(value) : argName);
	}

	/// <summary>
	/// Выполняет проверку на null запроса к БД
	/// </summary>
	/// <param name="query">Запрос, который необходимо проверить</param>
	/// <param name="argName">Имя входного аргумента</param>
	/// <typeparam name="T">Тип запроса</typeparam>
	/// <exception cref="ArgumentNullException">Если запрос равен null</exception>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	internal static void ThrowIfQueryIsNull<T>(this T? query, string? argName = null)
		where T : DatabaseEntityNameCreator
	{
		// The constraint restricts this check to DatabaseEntityNameCreator types, and only null is
		// rejected.
		if (query is null)
			throw new ArgumentNullException(string.IsNullOrEmpty(argName) ? nameof(query) : argName);
	}

	/// <summary>
	/// Выполняет проверку на null запроса к БД
	/// </summary>
	/// <param name="cteQuery">Запрос, который необходимо проверить</param>
	/// <param name="argName">Имя входного аргумента</param>
	/// <typeparam name="T">Тип запроса</typeparam>
	/// <exception cref="ArgumentNullException">Если запрос равен null</exception>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	internal static void ThrowIfCteQueryIsNull<T>(T? cteQuery, string? argName = null)
		where T : CteBaseQueryBuilder
	{
		// Only null is rejected, with ArgumentNullException.
		if (cteQuery is null)
			throw new ArgumentNullException(string.IsNullOrEmpty(argName) ? nameof(cteQuery) : argName);
	}

	/// <summary>
	/// Выполняет проверку на null логического блока условия
	/// </summary>
	/// <param name="termBlock">Логический блок условий, который необходимо проверить</param>
	/// <param name="argName">Имя входного аргумента</param>
	/// <exception cref="ArgumentNullException">Если логический блок условий равен null</exception>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	internal static void ThrowIfTermBlockIsNull(TermBlock? termBlock, string? argName = null)
	{
		// Only the null reference is checked. Empty blocks pass.
		if (termBlock is null)
			throw new ArgumentNullException(string.IsNullOrEmpty(argName) ? nameof(termBlock) : argName);
	}

	/// <summary>
	/// Выполняет проверку на null логического блока условия
	/// </summary>
	/// <param name="termGroup">Логический блок условий, который необходимо проверить</param>
	/// <param name="argName">Имя входного аргумента</param>
	/// <exception cref="ArgumentNullException">Если логический блок условий равен null</exception>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	internal static void ThrowIfTermGroupIsNull(TermGroup? termGroup, string? argName = null)
	{
		// Only the null reference is checked, with ArgumentNullException.
		if (termGroup is null)
			throw new ArgumentNullException(string.IsNullOrEmpty(argName) ? nameof(termGroup) : argName);
	}

	/// <summary>
	/// Выполняет проверку на null объекта join'а
	/// </summary>
	/// <param name="join">Проверяемый объект</param>
	/// <param name="argName">Имя входного аргумента</param>
	/// <exception cref="ArgumentNullException">Если объект равен null</exception>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	internal static void ThrowIfJoinIsNull(Join? join, string? argName = null)
	{
		// Only null is rejected. The join's contents are not validated.
		if (join is null)
			throw new ArgumentNullException(string.IsNullOrEmpty(argName) ? nameof(join) : argName);
	}

	/// <summary>
	/// Проверяет, что параметры сеанса не равны null
	/// </summary>
	/// <param name="sessionData">Данные сеанса клиента</param>
	/// <param name="argName">Имя входного аргумента</param>
	/// <exception cref="ArgumentNullException">Если sessionData is null</exception>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	internal static void ThrowIfSessionDataIsNull(ClientSessionData? sessionData, string? argName = null)
	{
		// This check takes the same type as ThrowIfClientSessionDataIsNull but throws
		// ArgumentNullException. Which one a caller uses decides the exception type.
		if (sessionData is null)
			throw new ArgumentNullException(string.IsNullOrEmpty(argName) ? nameof(sessionData) : argName);
	}

	/// <summary>
	/// Проверяет, что объект прав доступа не равен null
	/// </summary>
	/// <param name="accessObject">Объект прав доступа</param>
	/// <param name="argName">Имя входного аргумента</param>
	/// <exception cref="ArgumentNullException">Если объект прав доступа равен null</exception>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	internal static void ThrowIfAccessObjectIsNull(AccessObject? accessObject, string? argName = null)
	{
		// A null access object throws ArgumentNullException.
		if (accessObject is null)
			throw new ArgumentNullException(string.IsNullOrEmpty(argName) ? nameof(accessObject) : argName);
	}

	/// <summary>
	/// Проверяет, что Id пользователя не равен нулю
	/// </summary>
	/// <param name="userId">Id пользователя</param>
	/// <param name="argName">Имя входного аргумента</param>
	/// <exception cref="InvalidOperationException">Если Id пользователя равен нулю</exception>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	internal static void ThrowIfUserIdIsZero(int userId, string? argName = null)
	{
		// Only zero is rejected, so negative user Ids pass.
		if (userId == 0)
			throw new InvalidOperationException((string.IsNullOrEmpty(argName) ? nameof(userId) : argName) + " = 0");
	}

	/// <summary>
	/// Проверяет, что Id объекта не равен 0
	/// </summary>
	/// <param name="objectId">Id объекта</param>
	/// <param name="argName">Имя входного аргумента</param>
	/// <exception cref="InvalidOperationException">Если Id объекта равен 0</exception>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	internal static void ThrowIfObjectIdIsZero(int objectId, string? argName = null)
	{
		// Only zero is rejected. The message uses " == 0".
		if (objectId == 0)
			throw new InvalidOperationException((string.IsNullOrEmpty(argName) ? nameof(objectId) : argName) + " == 0");
	}

#endregion currently unused
}
