/*
 * Converts a TermGroup tree of log search terms into nested TermBlocks of a SelectQueryBuilder.
 * AddFilterQuery walks the groups recursively, checks that each term targets a LogSearchField, and
 * normalises the operation and value. AddFilterTerm looks up the OperandField for the field name
 * and runs every IReaderFieldFilter whose IsSuitable accepts that name. Both the filters and the
 * name-to-field map come from the constructor. A term that no filter handles raises
 * NotImplementedException.
 */
using System;
using System.Collections.Generic;

using SelroLia.DOCs.Data;
using SelroLia.DOCs.Data.Logging;
using SelroLia.DOCs.Data.Search;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.Database.Terms;

namespace SelroLia.DOCs.DatabaseObjects.Gateways.Readers.Logging
{
	internal sealed class CommonFilterQuery
	{
		private readonly List<IReaderFieldFilter> _filters;
		private readonly Dictionary<string, OperandField> _operandFields;

		internal CommonFilterQuery(List<IReaderFieldFilter> filters, Dictionary<string, OperandField> operandFields)
		{
			_filters = filters;
			_operandFields = operandFields;
		}

		internal List<IReaderFieldFilter> GetFieldFilters(String fieldName, ReaderFieldFilterArgs args)
		{
			return _filters.FindAll(f => f.IsSuitable(fieldName, args));
		}

		internal void AddFilterQuery(SelectQueryBuilder query, TermGroup terms, TermBlock parentBlock)
		{
			// Each group gets its own child block joined by the group's DynamicOperator, so
			// nesting in the TermGroup is kept as nesting in SQL.
			var newBlock = parentBlock.AddBlock((LogicalOperatorType)terms.DynamicOperator, "", "");
			foreach (var groupItem in terms.Items)
			{
				if (groupItem.IsGroup)
				{
					AddFilterQuery(query, (TermGroup)groupItem, newBlock);
					continue;
				}

				// Subquery items are skipped and add nothing to the block.
				if (groupItem.IsSubquery)
				{
					continue;
				}

				var term = ((SearchTerm)groupItem);

				if (!(term.First is LogSearchField))
					throw new NotSupportedException(term.First?.GetType().Name ?? "First");
				
				bool isInList = false;
				ParameterTypeId paramType = ParameterTypeId.NVarChar;

				var valuesList = term.Second as ValueListOperand;
				// && binds tighter than ||, so IsOneOf and IsNotOneOf always need a
				// ValueListOperand or throw, while Contains and NotContain take the list path only
				// when a list was given.
				if (term.Operation == OperationType.IsOneOf || term.Operation == OperationType.IsNotOneOf ||
					(term.Operation == OperationType.Contains || term.Operation == OperationType.NotContain) && valuesList != null)
				{
					if (valuesList == null)
						throw new InvalidOperationException("values");
					isInList = true;
				}

				if (!isInList)
				{
					var valueObj = term.Second as ValueOperand;
					if (valueObj == null)
					{
						throw new InvalidOperationException(term.Second?.GetType().Name ?? "Second");
					}
					// Equal or NotEqual with a null value becomes Is or IsNot, giving an IS NULL
					// style test instead of comparing with null.
					switch (term.Operation)
					{
						case OperationType.Equal:
							if (valueObj.Value == null)
								term.Operation = OperationType.Is;
							break;

						case OperationType.NotEqual:
							if (valueObj.Value == null)
								term.Operation = OperationType.IsNot;
							break;

						case OperationType.Contains:
						case OperationType.NotContain:
							// Contains "abc" becomes "%abc%"; a null value becomes "%%".
							valueObj.Value = "%" + valueObj.Value?.GetString() + "%";
							paramType = ParameterTypeId.NVarChar;
							break;

						case OperationType.Like:
						case OperationType.NotLike:
							paramType = ParameterTypeId.NVarChar;
							break;

						case OperationType.StartsWith:
							valueObj.Value = valueObj.Value?.GetString() + "%";
							paramType = ParameterTypeId.NVarChar;
							break;

						case OperationType.EndsWith:
							valueObj.Value = "%" + valueObj.Value?.GetString();
							paramType = ParameterTypeId.NVarChar;
							break;
						
						case OperationType.Is:
						case OperationType.IsNot:
							valueObj.Value = null;
							break;

						default:
							break;
					}
				}
				// Values and operations are rewritten on the caller's term itself, so passing the
				// same group a second time would wrap it again, for example "%%abc%%".
				if (!AddFilterTerm(newBlock, term, paramType, query))
				{
					throw new NotImplementedException("Не удается сформировать фильтр");
				}
			}
		}

		private Boolean AddFilterTerm(TermBlock termBlock, SearchTerm searchTerm, ParameterTypeId parameterType, SelectQueryBuilder query)
		{
			var operand = searchTerm.First as LogSearchField;
			if (operand == null)
				return false;

			var filterField = GetFilterOperandField(operand.Name);
			if (filterField == null)
				return false;

			var args = new ReaderFieldFilterArgs(query, termBlock, searchTerm, parameterType, operand, filterField);

			var filters = GetFieldFilters(operand.Name, args);

			var result = false;
			// Every suitable filter runs and the results are ORed, so one success is enough; with
			// no suitable filter the result stays false.
			filters.ForEach(f => result |= f.AddFilterTerms(args));

			return result;
		}

		private OperandField GetFilterOperandField(String operand)
		{
			OperandField filterField;
			// A field name missing from the map yields null, which AddFilterTerm treats as
			// failure.
			_operandFields.TryGetValue(operand, out filterField);
			return filterField;
		}
	}
}
