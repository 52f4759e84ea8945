/*
 * Adds per-version data to the BOM dataset generator for group BOM forms. During schema creation
 * it adds version fields to the master table, a separate Versions table, and two relations: one
 * from a master row to its listed versions, and one from each master row back to the version row
 * it belongs to. Before the base grouping runs, it reads the selected row's version list and sums
 * each object's quantity per version, keyed by name and designation. It then passes the result to
 * CreateVersionGroups, which subclasses extend. When rows are copied into group tables, their
 * version parent is carried along through a relation created on demand.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Linq;
using SelroLia.DOCs.Model.References.Nomenclature;
using SelroLia.DOCs.Reporting;
using SelroLia.Reporting.Bom.Properties;
using SelroLia.Reporting.Bom.Versions;
using SelroLia.Reporting.Utils;

namespace SelroLia.Reporting.Bom
{
	public abstract class BaseGroupGeneratorHelper : DataSetBomGenerator.GeneratorHelper
	{
		public const string VersionsName = "Versions";

		public const string BaseVersionLink = "~dd112a77-29b1-4914-802a-0ece94346ea0";
		public const string VersionParameter = "0bf50eb0-42ab-410d-a9d5-b335d9c60e47";
		public const string LiteraParameter = "07e8794b-37fc-4b9a-8072-da8bdbcb62c0";
		public const string NameParameter = "45e0d244-55f3-4091-869c-fcf0bb643765";
		public const string DesignationParameter = "ae35e329-15b4-4281-ad2b-0e8659ad2bfb";
		public const string ObjectQuantityParameter = "4df97cb4-ad87-4272-94a9-be0a2a8b9810";

		public const string BaseVersion = "[dd112a77-29b1-4914-802a-0ece94346ea0]->[c8a03a3c-92b3-465e-ad2c-6fcd32554a7a]";

		/// <summary>
		/// Set in Group from the selected row's versions, sorted; null until then, which is what
		/// GetVersions reports.
		/// </summary>
		protected List<VersionDesignation> _versions;

		public const string DenotationColumnName = "Обозначение";

		public VersionGroup ConstantDataGroup { get; private set; }

		public BaseGroupGeneratorHelper(DataSetBomGenerator generator) : base(generator)
		{
			// Makes GroupVersions and the form B column fill ignore rows whose s_Selected field is
			// true.
			SkipSelected = true;
		}

		public ReadOnlyCollection<VersionDesignation> GetVersions()
		{
			if (_versions != null)
			{
				return new ReadOnlyCollection<VersionDesignation>(_versions);
			}

			return null;
		}

		protected override DataSetBomGenerator.BomGroupsTable CreateBomGroupsTable(DataTable masterTable)
		{
			return new GroupsTable(this, masterTable);
		}

		protected override void CreateSchema(DataTable masterTable, IReportGenerationContext context)
		{
			// The version columns and relations go in first, and the base class then builds its
			// schema on the extended master table.
			GetVersionsSchema(masterTable);

			base.CreateSchema(masterTable, context);
		}

		protected override void Group(IReportGenerationContext context, IEnumerable<IBomGroup> groups, DataTable masterTable)
		{
			// Builds the version list and per-object quantities before the base grouping, so
			// ConstantDataGroup and any subclass groups exist by the time groups are processed.
			CreateVersionGroups(masterTable);
			base.Group(context, groups, masterTable);
		}

		protected override void AppendGroupDataTableColumns(List<DataRow> dataRows, IBomGroup bomGroup, DataTable bomDataTable)
		{
			base.AppendGroupDataTableColumns(dataRows, bomGroup, bomDataTable);

			// Groups reached through a relation or child-object list, at any ancestor level, do
			// not get version columns.
			if (!IsOneToManyGroup(bomGroup))
			{
				AppendVersionColumns(bomDataTable);
			}
		}

		/// <summary>
		/// Walks up the ParentGroup chain. It returns true when the group or any ancestor is a
		/// relation or child-object list, and false once the chain ends in null.
		/// </summary>
		protected bool IsOneToManyGroup(IBomGroup bomGroup)
		{
			if (bomGroup == null)
			{
				return false;
			}
			if (bomGroup.IsRelation || bomGroup.IsChildObjectsList)
			{
				return true;
			}

			return IsOneToManyGroup(bomGroup.ParentGroup);
		}

		private void GetVersionsSchema(DataTable masterTable)
		{
			AppendVersionColumns(masterTable);

			DataTable versionTable = masterTable.DataSet.Tables.Add(VersionsName);

			DataColumn primaryColumn = GetPrimaryKeyColumn(masterTable);
			DataColumn foreignColumn = new DataColumn(SpecialFields.FormatForeignKey("BaseVersion"), typeof(int)) { AllowDBNull = true, DefaultValue = null };
			versionTable.Columns.Add(foreignColumn);

			// Links a master row (parent) to its version rows (children). GetVersions follows this
			// link from the selected row to list the versions. The properties mark it as a
			// multi-row link, filled only for selected objects and tagged GetVersions.
			DataRelation baseVersionRelation = masterTable.DataSet.Relations.Add(BaseVersionLink, primaryColumn, foreignColumn);
			baseVersionRelation.ExtendedProperties[ExtendedPropertyKey.SingleObject] = false;
			baseVersionRelation.ExtendedProperties[ExtendedPropertyKey.OnlyForSelectedObjects] = true;
			baseVersionRelation.ExtendedProperties[ExtendedPropertyKey.Tag] = "GetVersions";

			AppendColumn(versionTable, DesignationParameter, typeof(string));
			AppendColumn(versionTable, VersionParameter, typeof(string), "Value");
			AppendColumn(versionTable, LiteraParameter, typeof(string), "Value");

			foreignColumn = new DataColumn(SpecialFields.FormatForeignKey("Version"), typeof(int)) { AllowDBNull = true, DefaultValue = null };
			masterTable.Columns.Add(foreignColumn);

			primaryColumn = GetPrimaryKeyColumn(versionTable);
			// Links a version row (parent) to master rows (children): each master row points at
			// its version through the Version foreign key. GroupVersions and
			// CopyRowToGroupDataTable read it back with GetParentRow(VersionsName).
			DataRelation versionsRelation = masterTable.DataSet.Relations.Add(VersionsName, primaryColumn, foreignColumn);
			versionsRelation.ExtendedProperties[ExtendedPropertyKey.ContentType] = OriginalReportContentType;
			versionsRelation.ExtendedProperties[ExtendedPropertyKey.OnlyForSelectedObjects] = true;

			versionTable.AcceptChanges();
			masterTable.AcceptChanges();
		}

		private void AppendVersionColumns(DataTable masterTable)
		{
			AppendColumn(masterTable, VersionParameter, typeof(string), "Value");
			AppendColumn(masterTable, NameParameter, typeof(string));
			AppendColumn(masterTable, DesignationParameter, typeof(string));
			AppendColumn(masterTable, LiteraParameter, typeof(string), "Value");
			AppendColumn(masterTable, ObjectQuantityParameter, typeof(double), string.Empty, "1");
			AppendColumn(masterTable, NomenclatureHierarchyLink.FieldKeys.Amount.ToString(), typeof(double), string.Empty, "1").ExtendedProperties[ExtendedPropertyKey.ReportColumnType] = ReportColumnType.Quantity;
			// BaseGroupPositionsHelper reads this field and treats Guid.Empty or a non-Guid value
			// as no base version.
			AppendColumn(masterTable, BaseVersion, typeof(Guid), string.Empty, Guid.Empty);
		}

		/// <summary>
		/// Sums quantities per object and version. Each counted row is matched to its version
		/// through the Versions relation, falling back to the base version, and then found in the
		/// sorted list by FullDesignation. Example: two rows for one part, both in the version at
		/// index 1 with quantities 2 and 3, leave Quantity[1] at 5.
		/// </summary>
		private SortedDictionary<VersionKey, VersionInfo> GroupVersions(
			DataTable dataTable,
			VersionDesignation baseVersion,
			List<VersionDesignation> versions)
		{
			SortedDictionary<VersionKey, VersionInfo> objectVersions = new SortedDictionary<VersionKey, VersionInfo>();

			foreach (DataRow row in dataTable.Rows)
			{
				if (SkipSelected && (bool)row["s_Selected"])
				{
					continue;
				}

				DataRow cv = row.GetParentRow(VersionsName);
				VersionDesignation version = GetVersion(cv, baseVersion);
				int index = versions.FindIndex(v => v.FullDesignation == version.FullDesignation);

				VersionKey key = GetVersionKey(row);
				if (!objectVersions.TryGetValue(key, out var versionInfo))
				{
					objectVersions.Add(key, versionInfo = new VersionInfo(versions.Count));
				}

				var quantity = GetQuantity(row);
				// A negative slot counts as not yet set, so the first quantity replaces it instead
				// of being added to it.
				if (versionInfo.Quantity[index] < 0)
				{
					versionInfo.Quantity[index] = quantity;
				}
				else
				{
					versionInfo.Quantity[index] += quantity;
				}
			}

			return objectVersions;
		}

		/// <summary>
		/// Takes the first relation from the Versions table into the record's table. This covers
		/// the master table and group tables linked in CopyRowToGroupDataTable. It returns null if
		/// no such relation exists.
		/// </summary>
		public DataRow GetRecordVersion(DataRow record)
		{
			var versionRelation = record.Table.ParentRelations.OfType<DataRelation>().Where(r => r.ParentTable.TableName == VersionsName).FirstOrDefault();

			if (versionRelation == null)
			{
				return null;
			}

			return record.GetParentRow(versionRelation);
		}

		/// <summary>
		/// After the base copy, carries the source row's version parent over to the copy. A group
		/// table gets its own relation to Versions the first time a versioned row lands in it. That
		/// relation reuses a BaseVersion foreign key column if one is present.
		/// </summary>
		protected override DataRow CopyRowToGroupDataTable(DataTable groupDataTable, DataRow groupRow, DataRow sorceRow)
		{
			DataRow dataRow = base.CopyRowToGroupDataTable(groupDataTable, groupRow, sorceRow);

			if (dataRow == null)
			{
				return null;
			}

			DataRow version = sorceRow.GetParentRow(VersionsName);

			if (version != null)
			{
				var vr = dataRow.Table.ParentRelations.OfType<DataRelation>().Where(r => r.ParentTable.TableName == VersionsName).FirstOrDefault();

				if (vr == null)
				{
					DataColumn primary = GetPrimaryKeyColumn(sorceRow.Table.DataSet.Tables[VersionsName]);
					DataColumn foreign = null;
					string fieldName = SpecialFields.FormatForeignKey("BaseVersion");

					if (dataRow.Table.Columns.Contains(fieldName))
					{
						foreign = dataRow.Table.Columns[fieldName];
					}
					else
					{
						foreign = dataRow.Table.Columns.Add(fieldName, typeof(int));
					}

					// The table name is part of the relation name because relation names must be
					// unique within a DataSet.
					vr = dataRow.Table.DataSet.Relations.Add("Versions " + dataRow.Table.TableName, primary, foreign);

					dataRow.Table.DataSet.AcceptChanges();
				}

				// Links the copy to the same version row as its source, so GetRecordVersion works
				// on group rows too.
				dataRow.SetParentRow(version, vr);
			}

			return dataRow;
		}


		public static bool GetGroupIsVersion(DataRow groupRow)
		{
			return GetGroupRowBomGroup(groupRow) is VersionGroup;
		}

		/// <summary>
		/// Multiplies object quantity by amount, reading an object quantity of 0 as 1. Example: 0
		/// and 3 give 3, and 2 and 3 give 6.
		/// </summary>
		private static double GetQuantity(DataRow row)
		{
			double objectQuantity = (double)row[ObjectQuantityParameter];
			if (objectQuantity == 0)
			{
				objectQuantity = 1;
			}

			return objectQuantity * (double)row[NomenclatureHierarchyLink.FieldKeys.Amount.ToString()];
		}

		/// <summary>
		/// Takes the generator's selected row as the base version and adds each row reached through
		/// BaseVersionLink. The list is then sorted by VersionDesignation's ordering, so Quantity
		/// indexes in VersionInfo follow that order.
		/// </summary>
		private List<VersionDesignation> GetVersions(DataTable dataTable, out VersionDesignation baseVersion)
		{
			List<VersionDesignation> versions = new List<VersionDesignation>(10);

			DataRow row = Generator.GetSelectedRow(dataTable);

			baseVersion = GetVersion(row, null);
			versions.Add(baseVersion);

			foreach (DataRow r in row.GetChildRows(BaseVersionLink))
			{
				versions.Add(GetVersion(r, null));
			}

			versions.Sort();

			return versions;
		}

		/// <summary>
		/// With no version row, returns the given base version unchanged, or null when none is
		/// given. Otherwise it builds a new designation from the row's designation, version and
		/// litera fields.
		/// </summary>
		public VersionDesignation GetVersion(DataRow versionRow, VersionDesignation baseVersion)
		{
			VersionDesignation version = baseVersion;

			if (versionRow != null)
			{
				version = new VersionDesignation();
				version.FullDesignation = versionRow[DesignationParameter].ToString();
				version.Version = versionRow[VersionParameter].ToString();
				version.Litera = versionRow[LiteraParameter].ToString();
			}

			return version;
		}

		/// <summary>
		/// Name and designation together identify an object across versions, so rows of one object
		/// in different versions share a VersionInfo.
		/// </summary>
		public VersionKey GetVersionKey(DataRow row)
		{
			return new VersionKey { Name = row[NameParameter].ToString(), Designation = row[DesignationParameter].ToString() };
		}

		private void CreateVersionGroups(DataTable masterTable)
		{
			_versions = GetVersions(masterTable, out var baseVersion);

			var objectVersions = GroupVersions(masterTable, baseVersion, _versions);

			CreateVersionGroups(masterTable, baseVersion, objectVersions);
		}

		/// <summary>
		/// Overrides call this to set ConstantDataGroup before adding their own groups. FormB is
		/// set only for the group form B report type.
		/// </summary>
		protected virtual void CreateVersionGroups(
			DataTable masterTable,
			VersionDesignation baseVersion,
			SortedDictionary<VersionKey, VersionInfo> objectVersions)
		{
			ConstantDataGroup = new VersionGroup(this)
			{
				Name = Resources.Texts.VersionConstantDataGroup,
				BaseVersion = baseVersion,
				Versions = _versions,
				ObjectVersions = objectVersions,
				FormB = Properties.BomType == BomReportType.GroupFormB,
			};
		}
	}
}
