/*
 * Plain data holder for how a search field was resolved. It holds the parameter info or system
 * field, names and aliases, type, groups, an optional custom table filter with its group, the
 * recursive search type and two flags. No property is initialized, so ExtendedParameterNames and
 * the other reference-typed properties start null.
 */
namespace SelroLia.DOCs.DatabaseObjects.Gateways.Readers;

using System.Collections.Generic;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Data.Search;
using SelroLia.DOCs.Database.Select;

sealed class SearchFieldResult
{
	public ParameterInfo ParameterInfo { get; set; }
	public SystemFields SystemField { get; set; }

	public string ParameterName { get; set; }

	public List<string> ExtendedParameterNames { get; set; }

	public string Alias { get; set; }
	public string TableAlias { get; set; }

	public ParameterTypeId ParameterType { get; set; }

	public ParameterGroup Group { get; set; }

	public ParameterGroup LinkGroup { get; set; }

	public SelectQueryBuilder CustomTableFilterQuery { get; set; }
	public ParameterGroup CustomTableFilterGroup { get; set; }

	public RecursiveSearchType RecursiveSearchType { get; set; }

	public bool IsExtendedParameter { get; set; }

	public bool IsNormalizedParameter { get; set; }
}
