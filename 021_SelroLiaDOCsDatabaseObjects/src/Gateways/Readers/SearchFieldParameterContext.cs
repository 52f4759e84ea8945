/*
 * Gathers the state used while one search term is turned into joins and conditions for a reference
 * reader. Setting Term splits it into its field and second operand, and the derived properties
 * read that field's path to the parameter. A path shorter than two groups counts as no path. Path
 * entries are group ids that may be negative, and they are resolved through the owner's groups
 * gateway by absolute value. The flags sort the filter into child-object, parent-object, is-null,
 * negative and to-many cases.
 */
namespace SelroLia.DOCs.DatabaseObjects.Gateways.Readers;

using System;
using System.Collections.Generic;
using System.Linq;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Data.Search;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.Database.Terms;

sealed class SearchFieldParameterContext
{
	private SearchTerm _term;

	public SearchFieldParameterContext(BaseReferenceDataReader owner, AddGroupTermsArgs args)
	{
		Owner = owner ?? throw new ArgumentNullException(nameof(owner));
		Args = args;
		FilterByHierarchyTable = Args.IsInContext(QueryContextKeys.FilterByHierarchyTable, true);
		JoinType = args.MainGroupJoinType;
		PrevAlias = args.StartAlias;
		OutAlias = args.StartAlias;
	}

    public JoinType JoinType { get; set; } = JoinType.LeftOuter;

    public BaseReferenceDataReader Owner { get; private set; }

	public AddGroupTermsArgs Args { get; set; }

	public SearchTerm Term
	{
		get => _term;
		set
		{
			_term = value;
			// A term whose first operand is not a SearchField is rejected. The second operand is
			// cast both ways, so each of SecondAsValueOperand and SecondAsSearchField stays null
			// unless the operand has that type.
			Field = _term.First as SearchField;
			if (Field == null)
				throw new InvalidOperationException(nameof(Field));

			var second = value.Second;
			SecondAsValueOperand = second as ValueOperand;
			SecondAsSearchField = second as SearchField;
		}
	}

	public SearchField Field { get; set; }

	public DynamicData SecondOperandValue => SecondAsValueOperand?.Value;
	public ValueOperand SecondAsValueOperand { get; private set; }
	public SearchField SecondAsSearchField { get; private set; }


	public string PrevAlias { get; set; }
	public string OutAlias { get; set; }

	public bool IsSelfLinkSearchQuery { get; set; }
	public bool IsLinkSearchQuery { get; set; }
	public bool FilterByHierarchyTable { get; set; }

	public ParameterGroup LastGroup { get; set; }
	public int ParentObjectID { get; set; }
	public int CurrentGroupIndex { get; set; }
	public int CurrentGroupId { get; set; }
	public ParameterGroup CurrentGroup { get; set; }
	public int PrevGroupId { get; set; }
	public int RecursiveGroupId { get; set; }
	public ParameterGroup RecursiveGroup { get; set; }
	public bool IsMainTableAlias { get; set; }
	public bool UseFirstGroup { get; set; }
	public bool AliasChanged { get; set; }
	public bool SkipTerm { get; set; }

	public PathItemsInfo PathItemsInfo { get; set; }

	/// <summary>
	/// Только для ситуации фильтрации по дочерним объектам, но без фильтра на наличие или отсутствие дочерних объектов
	/// </summary>
	public bool FilterChildObjects_AddParentIdTermForHierarchyJoin { get; set; }

	public bool IsFilterChildObjects
	{
		get
		{
			var path = GetPreparedPathToParameter();

			if (path == null)
				return false;

			if (path.Count <= 1)
				return false;

			// A child-object filter is a path that starts with the same group twice, e.g. [12, 12,
			// ...].
			return path[0] == path[1];
		}
	}

	public bool IsFilterChildObjectsIsNull
	{
		get
		{
			// Matches an is-null check on parameter id -2 within a child-object filter, and only
			// when there is no second value and no second field.
			return IsFilterChildObjects &&
				Field.ParameterId == -2 &&
				Term.Operation == OperationType.Is &&
				SecondOperandValue == null &&
				SecondAsSearchField == null;
		}
	}

	public bool IsFilterParentObject
	{
		get
		{
			var path = GetPreparedPathToParameter();

			if (path == null)
				return false;

			if (path.Count <= 1)
				return false;

			// A parent-object filter is a path whose second entry is the negated first, e.g. [12,
			// -12, ...].
			return -path[0] == path[1];
		}
	}

	private bool SecondIsNullOrEmpty => SecondIsNull || SecondIsEmpty;

	private bool SecondIsEmpty
	{
		get
		{
			return SecondOperandValue is StringDynamicData str && str.Value?.Length == 0;
		}
	}

	private bool SecondIsNull
	{
		get
		{
			// Null here means no value operand and no field operand, or a string operand holding
			// null. An empty string is handled by SecondIsEmpty instead.
			if (SecondOperandValue == null && SecondAsSearchField == null)
				return true;

			return SecondOperandValue is StringDynamicData str && str.Value == null;
		}
	}

	public bool IsFilterDataIsNullOperation
	{
		get
		{
			var operation = Term.Operation;
			// Only Equal and Is against null or an empty string count as an is-null filter, and
			// every other operation gives false.
			if (operation == OperationType.Equal || operation == OperationType.Is)
			{
				return SecondIsNullOrEmpty;
			}

			return false;
		}
	}

	public bool UseAllQuantifier => Term.AllQuantifier || IsFilterDataIsNullOperation;

	public bool IsFilterNegativeOperationBase
	{
		get
		{
			var operation = Term.Operation;

			bool isAnyKindOfZeroOrNull = SecondIsNullOrEmpty;
			if (operation == OperationType.NotEqual && isAnyKindOfZeroOrNull)
			{
				// Для `!= НПУСТО` / `!= 0` всётаки используется позитивная операция
				return false;
			}

			// These six are the only operations classed as negative. Any other operation falls
			// through to the positive branch.
			bool isNegativeOperation =
				operation == OperationType.NotEqual ||
				operation == OperationType.NotLike ||
				operation == OperationType.IsNotOneOf ||
				operation == OperationType.NotContain ||
				operation == OperationType.NotMatchMask ||
				operation == OperationType.NotExists;

			if (!isNegativeOperation)
			{
				// Операция позитивная
				if (operation == OperationType.Is && isAnyKindOfZeroOrNull)
				{
					// Для `= НПУСТО` / `= 0` всётаки используется негативная операция
					return true;
				}

				return false;
			}

			// Операция негативная
			return true;
		}
	}

	public bool IsFilterNegativeOperation
	{
		get
		{
			var isNegativeOperation = IsFilterNegativeOperationBase;
			// Acts as an exclusive-or with Not, so an inverted term flips the result; e.g.
			// NotEqual 5 with Not set gives false.
			return (isNegativeOperation && !Not) || (!isNegativeOperation && Not);
		}
	}

	public bool HasLinkToMany
	{
		get
		{
			var pathToField = GetPreparedPathToParameter();

			if (pathToField == null)
				return false;

			// The first path entry is compared with each link's master and slave ids with its sign
			// kept.
			int masterGroupId = pathToField[0];
			foreach (var id in pathToField)
			{
				// A path group the gateway cannot resolve throws InvalidOperationException instead
				// of being skipped.
				var group = Owner.GroupsGateway.GetParameterGroup(Math.Abs(id), true) ?? throw new InvalidOperationException();

				if (!group.IsLink) continue;

				LinkType linkType = group.LinkType;
				bool isManyToMany = linkType == LinkType.ManyToMany;
				// A link counts as to-many in two cases. Either the path's first group is its
				// master and the link is OneToMany or ManyToMany, or the first group is its slave
				// and the link is ManyToOne or ManyToMany.
				if (
					masterGroupId == group.MasterGroupId && (isManyToMany || linkType == LinkType.OneToMany) ||
					masterGroupId == group.SlaveGroupId && (isManyToMany || linkType == LinkType.ManyToOne)
					)
				{
					return true;
				}
			}

			return false;
		}
	}

	public bool HasTableOneToMany
	{
		get
		{
			var pathToField = GetPreparedPathToParameter();

			if (pathToField == null)
				return false;

			foreach (var id in pathToField)
			{
				var group = Owner.GroupsGateway.GetParameterGroup(Math.Abs(id), true) ?? throw new InvalidOperationException();

				// Every path entry is checked, including the first, so any table one-to-many group
				// on the path makes this true.
				if (group.GroupType == ParameterGroupType.TableOneToMany)
				{
					return true;
				}
			}

			return false;
		}
	}

	/// <summary>
	/// Starts at the last index, so only the final path entry is tested; e.g. a path of three
	/// checks index 2 alone.
	/// </summary>
	public bool IsAnyReferenceLink => FindFirstLinkIdFromPathToParameter(Field.PathToParameter.Count - 1, out _) > 0;


	public bool IsNegativeLinkOperationForAll =>
		IsFilterNegativeOperation &&
		UseAllQuantifier &&
		FindFirstLinkIdFromPathToParameter(0, out _) > 0;

	public bool IsNegativeTableOneToManyOperationForAll =>
		IsFilterNegativeOperation &&
		UseAllQuantifier &&
		HasTableOneToMany;

	public string JoinedDigitalStructureHierarchyAlias { get; set; }

	public TermBlock AppendixTerms { get; set; }

	/// <remarks>
	/// Ставит в соответствие алиас к хэшу полного пути к полю
	/// </remarks>
	public ulong FullPathHash { get; set; }

	public string LastLinkAlias { get; set; }

	public bool LastLinkIsAnyReference { get; set; }

	/// <summary>
	/// Флаг, показывающий, что термы добавлять не нужно, так как будет используется LinkTable/recursive запрос
	/// </summary>
	public bool AvoidAddingFilterTermToSearchQuery { get; set; }

	public bool IsOptimizedByLink { get; set; }
	public SearchFieldResult SearchFieldResult { get; set; }

	/// <summary>
	/// Основная таблица всех ссылок на связи в пути. Будет добавлена таблица только если ни одна таблица связи не добавлена.
	/// </summary>
	public TermBlock FilterTermTargetTermBlock { get; set; }

	public bool Not { get; set; }

	public bool IsParentObjectTerm { get; set; }

	public int FindFirstLinkIdFromPathToParameter(int startIndex, out int foundIndex)
	{
		foundIndex = -1;

		var pathToField = GetPreparedPathToParameter();

		if (pathToField == null)
			return 0;

		int count = pathToField.Count;

		// int.MaxValue asks for the next-to-last entry only. For a path of 4, startIndex becomes 2
		// and the limit 3, so only index 2 is examined.
		if (startIndex == int.MaxValue)
		{
			startIndex = count - 2;
			count--;
		}

		for (int i = startIndex; i < count; i++)
		{
			int groupId = Math.Abs(pathToField[i]);
			var group = Owner.GroupsGateway.GetParameterGroup(groupId, true) ?? throw new InvalidOperationException();
			if (group.IsLink)
			{
				foundIndex = i;
				// The link's key id is returned with foundIndex set. A result of 0 with foundIndex
				// -1 means no link was found or there was no usable path.
				return group.Key.Id;
			}
		}

		return 0;
	}

	private List<int> GetPreparedPathToParameter()
	{
		if (Field == null)
			throw new InvalidOperationException(nameof(Field));

		var pathToField = Field.PathToParameter;

		// ! Если длина пути равна 1, значит поле указывает на атрибут объекта и не является ссылкой
		// ! Если длина пути равна 0, значит поле не указывает на атрибут объекта
		if (pathToField.Count < 2)
			return null;

		return pathToField;
	}
}
