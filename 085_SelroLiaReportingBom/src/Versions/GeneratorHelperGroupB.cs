/*
 * Version helper for group form B, where each version gets its own quantity column. After the
 * version list is built, it adds columns -00, -01 and so on to the master table and fills them
 * from the per-object quantities. It then creates the base groups. Group tables and group tags get
 * the same columns unless the group is one-to-many. Positions are assigned by
 * BaseGroupPositionsHelper, and rows are sorted by the group comparer before merging.
 */
using System;
using System.Collections.Generic;
using System.Data;
using SelroLia.DOCs.Reporting;
using SelroLia.Reporting.Bom.Properties;
using Texts = SelroLia.Reporting.Bom.Resources.Texts;

namespace SelroLia.Reporting.Bom.Versions
{
	public class GeneratorHelperGroupB : BaseGroupGeneratorHelper
	{
		public const string DocumentationQuantity = "X";

		public GeneratorHelperGroupB(DataSetBomGenerator generator) : base(generator)
		{
		}

		public override List<TagColumn> GetGroupTags(DataRow groupRow)
		{
			var tags = base.GetGroupTags(groupRow);

			if (!IsOneToManyGroup(GetGroupRowBomGroup(groupRow)))
			{ 
				Array.ForEach(GetVersionColumns(), v => tags.Add(new TagColumn(v, v)));
			}

			return tags;
		}

		/// <summary>
		/// Produces the same names as the -{i:D2} format used in CreateVersionGroups, for example
		/// -03 for index 3 and -12 for index 12. It relies on _versions, which stays null until
		/// grouping has run.
		/// </summary>
		public string[] GetVersionColumns()
		{
			string[] columns = new string[_versions.Count];
			for (int i = 0; i < _versions.Count; i++)
			{
				columns[i] = (i < 10 ? "-0" : "-") + i;
			}

			return columns;
		}

		protected override IPositionsHelper CreatePositionsHelper()
		{
			return new BaseGroupPositionsHelper(this);
		}

		protected override void CreateGroupDataTable(DataSet dataSet, DataSetBomGenerator.BomGroupsTable groupTable, List<DataRow> dataRows, IBomGroup bomGroup, out DataTable bomDataTable, out DataRelation bomDataRelation)
		{
			base.CreateGroupDataTable(dataSet, groupTable, dataRows, bomGroup, out bomDataTable, out bomDataRelation);

			// A table that already has -00 already carries the version columns, so they are not
			// added twice.
			if (!bomDataTable.Columns.Contains("-00") && !IsOneToManyGroup(bomGroup))
			{
				foreach (string column in GetVersionColumns())
				{
					bomDataTable.Columns.Add(column);
				}
			}
		}

		protected override void CreateVersionGroups(
			DataTable masterTable,
			VersionDesignation baseVersion,
			SortedDictionary<VersionKey, VersionInfo> objectVersions)
		{
			for (int i = 0; i < _versions.Count; i++)
			{
				masterTable.Columns.Add($"-{i:D2}");
			}

			foreach (DataRow row in masterTable.Rows)
			{
				if (SkipSelected && (bool)row["s_Selected"])
				{
					continue;
				}

				VersionKey key = GetVersionKey(row);
				// GroupVersions counted every unskipped row under the same key and skip rule, so
				// the lookup finds an entry.
				var info = objectVersions[key];

				for (int i = 0; i < _versions.Count; i++)
				{
					var quantity = info.Quantity[i];
					var value = string.Empty;
					// Double.MinValue leaves the cell empty. Positive quantities are written as
					// numbers and any other value as X; for example, quantities 2 and 0 give 2 and
					// X.
					if (quantity > Double.MinValue)
					{
						value = quantity > 0 ? info.Quantity[i].ToString() : "X";
					}

					row[$"-{i:D2}"] = value;
				}
			}

			// Commits the filled values before the base class creates the constant data group.
			masterTable.AcceptChanges();

			base.CreateVersionGroups(masterTable, baseVersion, objectVersions);
		}

		protected override void SortRowsDataBeforeMerge(List<DataRow> sourceRows, BomGroup bomGroup)
		{
			sourceRows.Sort((x, y) => bomGroup.Compare(x, y));
		}
	}
}
