/*
 * Carries per-query state for a reference data reader. This state covers CTE builders and names
 * keyed by integer, flags and result slave ids that callers set, and a pre/post query engine built
 * lazily for the reader's database. It also decides whether the users-object special case may use
 * that engine.
 */
namespace SelroLia.DOCs.DatabaseObjects.Gateways.Readers;

using System.Collections.Generic;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.Data.Search;

sealed class ReferenceReaderQueryData
{
	private PrePostReaderQueriesEngine _prePostReaderQueriesEngine;

	private readonly BaseReferenceDataReader _reader;

	public Dictionary<int, CTEQueryBuilder> DigitalStructureQueries { get; set; } = new();

	public Dictionary<int, string> DigitalStructureNames { get; set; } = new();
	 
	public ReferenceReaderQueryData(BaseReferenceDataReader reader)
	{
		_reader = reader;
	}

	/// <summary>
	/// Результат вычисления по условию HasLinkedSelectedRevisionsCte
	/// </summary>
	public bool HasLinkedSelectedRevisionsCte { get; set; }
	

	public IReadOnlyCollection<int> ResultSlaveIds { get; set; }

	public bool UseNonRecursiveCompositeQuery { get; set; }

	/// <summary>
	/// The engine is built on first access from the reader's Database at that moment and then
	/// cached, so every later access returns the same instance.
	/// </summary>
	public PrePostReaderQueriesEngine PrePostReaderQueriesEngine => _prePostReaderQueriesEngine ??= new(_reader.Database);

	/// <remarks>
	/// В условии есть проверки дополнительного условия
	/// </remarks>
	public bool CanUsePrePostReaderQueriesEngineForSpecialCases(TermGroupItem termGroupItem)
	{
		if (termGroupItem == null)
			return false;

		// Специальный случай: Справочник пользователей, фильтр по имени родительского объекта
		var mg = _reader.GetMainGroup();

		bool isObject = mg.HierarchyType == ParameterGroupHierarchyType.Complex;
		bool isMsSql = _reader.DatabaseServer == DatabaseServerType.SqlServer;
		bool anyRecursiveSearchField = termGroupItem.HasAnyRecursiveSearchField(RecursiveSearchType.Any);
		bool isUsersObject = mg.Key.Guid.OneOf(Common.SystemParameterGroups.Users);

		// Four conditions must all hold: the main group has a complex hierarchy, the server is SQL
		// Server, the terms hold a recursive search field, and the main group's key GUID is the
		// users system group. A null term item returns false before the main group is read.
		return isObject && isMsSql && anyRecursiveSearchField && isUsersObject;
	}
}
