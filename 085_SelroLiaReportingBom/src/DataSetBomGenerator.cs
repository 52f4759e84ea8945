/*
 * Builds the DataSet behind a Bom report from the rows that the base report generator loads.
 * GetSchema has to run first: it stores the context, reads the template properties (or defaults),
 * creates the GeneratorHelper variant for the BomType, and lets that helper widen selected-row
 * content types and append every column the groups need. Generate then hands the master table to
 * the helper. The helper matches rows against the group tree in a BomGroups table and copies each
 * group's rows into a per-group table in the BomData namespace, where it sorts, merges, summarises
 * and blanks values. It then fills positions, links the group data tables to each other and
 * collects global parameter values. The nested table classes create the link table and the child
 * tables and relations that relation, macro, resource and signature groups read from.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using SelroLia.DOCs.Model;
using SelroLia.DOCs.Model.Macros;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.Files;
using SelroLia.DOCs.Model.References.Nomenclature;
using SelroLia.DOCs.Model.References.Objects;
using SelroLia.DOCs.Model.References.Reporting;
using SelroLia.DOCs.Model.References.Users;
using SelroLia.DOCs.Model.Search;
using SelroLia.Reporting.Bom.Resources;
using SelroLia.Reporting.Bom.Versions;
using BomColumnMergeKind = SelroLia.Reporting.Bom.MergeKind;

namespace SelroLia.Reporting.Bom
{
	/// <summary>
	/// Генерирует отчет на базе <see cref="DataSet"/>.
	/// </summary>
	public abstract class DataSetBomGenerator : DataSetReportGenerator
	{
		/// <summary>
		/// Created by InitializeProperties from Properties.BomType. Generate and GetSchema forward
		/// to it, so it stays null until GetSchema or InitializeProperties has run.
		/// </summary>
		public GeneratorHelper Helper { get; private set; }

		/// <summary>
		/// Template settings shared by FillDataSet, CreateGeneratorHelper and every helper through
		/// GeneratorHelper.Properties.
		/// </summary>
		public BomTemplateProperties Properties { get; private set; }

		/// <summary>
		/// Hides the base member with new. GetSchema sets it, and BomGroupsTable.ValidateGroupRow
		/// reads it through Generator.Context. It is the same object whose ContentType the helper
		/// rewrites, so later readers see the rewritten value.
		/// </summary>
		public new IReportGenerationContext Context { get; private set; }

		/// <summary>
		/// For the four group forms, variant objects are swapped for their base versions before the
		/// base fill runs, so the base fill works on base objects. The Single form is left as it
		/// is. Properties must already be set here.
		/// </summary>
		protected override void FillDataSet(IReportGenerationContext context, DataSet dataSet, System.Data.DataTable masterTable)
		{
			if (Properties.BomType == BomReportType.GroupFormA || Properties.BomType == BomReportType.GroupFormB || Properties.BomType == BomReportType.GroupFormV || Properties.BomType == BomReportType.GroupFormABasePosition)
			{
				// If the context is some other IReportGenerationContext implementation, the cast
				// gives null and ReplaceVariants returns without changes.
				ReplaceVariants(context as ReportGenerationContext);
			}

			base.FillDataSet(context, dataSet, masterTable);
		}

		/// <summary>
		/// Replaces an entry in place only when its object is a NomenclatureObject with a non-null
		/// BaseVersion, wrapping that base version in a new ReferenceObjectWithLink. All other
		/// entries stay untouched. An index loop is used because entries are assigned while
		/// iterating.
		/// </summary>
		private void ReplaceVariants(ReportGenerationContext context)
		{
			if (context == null || context.Objects == null)
			{
				return;
			}

			for (int i = 0; i < context.Objects.Count; i++)
			{
				var variant = context.Objects[i].ReferenceObject as NomenclatureObject;
				if (variant != null && variant.BaseVersion != null)
				{
					context.Objects[i] = new ReferenceObjectWithLink(variant.BaseVersion);
				}
			}
		}

		/// <summary>
		/// Needs Helper, so GetSchema or InitializeProperties must have run on this instance first.
		/// </summary>
		public override void Generate(DataTable masterTable, IReportGenerationContext context)
		{
			Helper.Generate(masterTable, context);
		}

		/// <summary>
		/// Context is stored before the helper is created, because helpers read Generator.Context
		/// later. A null result from deserialising is replaced by default properties, so
		/// InitializeProperties never gets null from here.
		/// </summary>
		public override void GetSchema(DataTable masterTable, IReportGenerationContext context)
		{
			Context = context;
			InitializeProperties(BomTemplateProperties.Deserialize(context.TemplateProperties) ?? new BomTemplateProperties());
			Helper.GetSchema(masterTable, context);
		}

		/// <summary>
		/// Each call replaces Helper with a fresh one, which drops any state the previous helper
		/// held, such as SkipSelected or collected global parameter values.
		/// </summary>
		protected void InitializeProperties(BomTemplateProperties properties)
		{
			if (properties == null)
			{
				throw new ArgumentNullException(nameof(properties));
			}

			Properties = properties;
			Helper = CreateGeneratorHelper();
		}

		protected virtual IResourceSettingsPresenter GetResourceSettingsPresenter()
		{
			return null;
		}

		/// <summary>
		/// GroupFormABasePosition reuses the GroupFormA helper. Any BomType value not listed falls
		/// through to NotSupportedException. Derived generators may override this to supply their
		/// own helpers.
		/// </summary>
		protected virtual GeneratorHelper CreateGeneratorHelper()
		{
			switch (Properties.BomType)
			{
				case BomReportType.Single:
					return new GeneratorHelper(this);
				case BomReportType.GroupFormA:
					return new GeneratorHelperGroupA(this);
				case BomReportType.GroupFormB:
					return new GeneratorHelperGroupB(this);
				case BomReportType.GroupFormV:
					return new GeneratorHelperGroupV(this);
				case BomReportType.GroupFormABasePosition:
					return new GeneratorHelperGroupA(this);
			}

			throw new NotSupportedException();
		}

		/// <summary>
		/// Strategy object holding the schema and generation steps for the Single form. The group
		/// form helpers derive from it and override its virtual steps. It reads Properties through
		/// the generator, so it must be created after the generator's Properties are set.
		/// </summary>
		public class GeneratorHelper
		{
			/// <summary>
			/// Per-group data tables are added under this table namespace and looked up by name
			/// plus namespace. Their relation names from the groups table start with it.
			/// </summary>
			private const string BomDataNamespace = "BomData";
			/// <summary>
			/// Relations between two group data tables are named with this prefix, and
			/// GetGroupDataChildRelations finds them by it.
			/// </summary>
			private const string GroupDataRelationPrefix = "GroupDataRelation";
			/// <summary>
			/// Filled by FillGlobalParameters and read by GetSpecialParameterType and
			/// GetSpecialParameterTags, so it is null until Generate has run.
			/// </summary>
			private Dictionary<string, BomSpecialParameterType> _specialParameters;

			/// <summary>
			/// The cast value -1 marks that GetSchema has not yet recorded the content type the
			/// caller asked for.
			/// </summary>
			protected ReportContentType OriginalReportContentType { get; set; } = (ReportContentType)(-1);

			public GeneratorHelper(DataSetBomGenerator generator)
			{
				if (generator == null)
				{
					throw new ArgumentNullException(nameof(generator));
				}

				Generator = generator;
			}

			/// <summary>
			/// True after GetSchema has widened a selected-rows content type to its all-rows form.
			/// Rows whose s_Selected flag is true are then left out of grouping and of group data.
			/// For example, SelectedRows becomes AllRows with this flag set.
			/// </summary>
			protected bool SkipSelected { get; set; }

			public DataSetBomGenerator Generator { get; private set; }

			public BomTemplateProperties Properties => Generator.Properties;

			public Dictionary<string, ReportValue> GlobalParameterValues { get; private set; }

			/// <summary>
			/// The original content type is recorded before any rewrite. Content types other than
			/// the three selected forms pass through unchanged, and SkipSelected keeps its current
			/// value.
			/// </summary>
			public void GetSchema(DataTable masterTable, IReportGenerationContext context)
			{
				OriginalReportContentType = context.ContentType;

				switch (context.ContentType)
				{
					case ReportContentType.SelectedRows:
						context.ContentType = ReportContentType.AllRows;
						SkipSelected = true;
						break;

					case ReportContentType.SelectedRowsAndChildRows:
						context.ContentType = ReportContentType.AllRowsAndChildRows;
						SkipSelected = true;
						break;

					case ReportContentType.SelectedRowsAndChildRelationRows:
						context.ContentType = ReportContentType.AllRowsAndChildRelationRows;
						SkipSelected = true;
						break;
				}

				CreateSchema(masterTable, context);
			}

			/// <summary>
			/// Group columns come first. Each global parameter column is then moved to ordinal 0.
			/// The list is reversed so that repeated inserts at 0 keep the configured order: for
			/// P1, P2, P3, inserting P3, then P2, then P1 at 0 leaves P1, P2, P3. A null column (no
			/// tag, or a special parameter) is skipped. A column that already existed is still
			/// moved.
			/// </summary>
			protected virtual void CreateSchema(DataTable masterTable, IReportGenerationContext context)
			{
				AppendColumns(masterTable, (IEnumerable<BomGroup>)Properties.Groups);

				// Подготавливаем требуемые колонки для глобальных параметров
				IList<ReportGlobalParameter> globalParameters = new List<ReportGlobalParameter>(Properties.GlobalParameters);
				((List<ReportGlobalParameter>)globalParameters).Reverse();

				foreach (var item in globalParameters)
				{
					DataColumn column = AppendColumn(masterTable, item);
					column?.SetOrdinal(0);
				}
			}

			/// <summary>
			/// Grouping runs over the top-level groups, then global parameters are read. The global
			/// and special parameter lookups below only work after this has finished.
			/// </summary>
			public virtual void Generate(DataTable masterTable, IReportGenerationContext context)
			{
				var topGroups = Properties.Groups.Cast<IBomGroup>();
				Group(context, topGroups, masterTable);

				FillGlobalParameters(masterTable, context);
			}

			/// <summary>
			/// For example, a group full name "Bolts (Hardware&gt;Bolts)" gives "BomData.Bolts
			/// (Hardware&gt;Bolts)". CreateGroupDataTable names the relation this way, and
			/// GetGroupDataTableRecords builds the same name from a group row's full name.
			/// </summary>
			public static string GetBomDataRelationName(string groupTag)
			{
				return $"{BomDataNamespace}.{groupTag}";
			}

			protected virtual BomGroupsTable CreateBomGroupsTable(System.Data.DataTable masterTable)
			{
				return new BomGroupsTable(this, masterTable);
			}

			protected virtual IPositionsHelper CreatePositionsHelper()
			{
				return new PositionsHelper<GeneratorHelper>(this);
			}

			/// <summary>
			/// Main generation pass. The groups table is filled first. For each group row that has
			/// linked source rows, a group data table and relation are ensured, and rows are copied
			/// as they are for non-BomGroup groups. For BomGroup groups, rows are sorted, merged
			/// and summarised. Positions are filled only after every group row is processed,
			/// because the positions helper works on the whole groups table. Cross-table relations
			/// are linked last, followed by a final AcceptChanges.
			/// </summary>
			protected virtual void Group(IReportGenerationContext context, IEnumerable<IBomGroup> groups, DataTable masterTable)
			{
				var dataSet = masterTable.DataSet;

				BomGroupsTable groupTable = CreateBomGroupsTable(masterTable);
				groupTable.FillGroupsTable(groups, masterTable, SkipSelected);

				foreach (DataRow groupRow in groupTable.Table.Rows)
				{
					List<DataRow> allGroupDataRows = groupTable.GetGroupDataRows(groupRow);
					// Group rows without source rows get no group data table at all.
					if (allGroupDataRows.Count == 0)
					{
						continue;
					}

					IBomGroup bomGroup = (IBomGroup)groupRow[groupTable.ObjectColumn];
					CreateGroupDataTable(dataSet, groupTable, allGroupDataRows, bomGroup, out var bomDataTable, out var bomDataRelation);

					// FillGroupsTable skips selected rows of the tables it starts from, but rows
					// reached through child relations are not checked there, so the flag is
					// applied again here. The data table may already have been created even when
					// this leaves no rows.
					List<DataRow> sourceRows = allGroupDataRows.Where(r => !SkipSelected || !r.GetBool("s_Selected")).ToList();

					if (!(bomGroup is BomGroup))
					{
						sourceRows.ForEach(r => AddDataRowToBomDataTable(groupRow, bomDataTable, bomDataRelation, r));
						continue;
					}

					ProcessGroupData(context, (BomGroup)bomGroup, groupRow, bomDataTable, bomDataRelation, sourceRows);
				}

				CreatePositionsHelper().FillReportPositions(context, groupTable);

				foreach (IBomGroup bomGroup in groups)
				{
					// Runs per top-level group; FillDataTablesRelations walks the children itself.
					FillDataTablesRelations(masterTable, bomGroup);
				}

				dataSet.AcceptChanges();
			}

			internal static bool IsGroupDataTable(DataTable table)
			{
				return table.ExtendedProperties["GroupObject"] != null;
			}

			/// <summary>
			/// Names the table by the group's full name, built from the first data row, in the
			/// BomData namespace. When that table already exists, it and its relation are returned
			/// unchanged, so several group rows with the same full name share one table. A new
			/// table gets s_Guid. It also gets s_ObjectId unless the source is a signatures or
			/// resources table, plus s_ParentComplexLinkId and s_ReferenceId when the source has
			/// link ids. Next comes GroupIdColumn, the foreign key to the groups table key, and
			/// last the group's own columns.
			/// </summary>
			protected virtual void CreateGroupDataTable(DataSet dataSet, BomGroupsTable groupTable, List<DataRow> dataRows, IBomGroup bomGroup, out DataTable bomDataTable, out DataRelation bomDataRelation)
			{
				bomDataRelation = null;

				// When the group is grouped by a parameter, the name depends on the first row's
				// value, so all rows passed in are expected to share it.
				string groupFullName = GetGroupFullName(bomGroup, dataRows?[0]);
				string bomDataRelationName = GetBomDataRelationName(groupFullName);

				if (dataSet.Tables.Contains(groupFullName, BomDataNamespace))
				{
					bomDataTable = dataSet.Tables[groupFullName, BomDataNamespace];
					bomDataRelation = dataSet.Relations.Contains(bomDataRelationName) ? dataSet.Relations[bomDataRelationName] : null;
					return;
				}

				bomDataTable = dataSet.Tables.Add(groupFullName, BomDataNamespace);
				bomDataTable.ExtendedProperties["GroupObject"] = bomGroup;

				var primaryKeyColumn = GetPrimaryKeyColumn(bomDataTable);
				AddColumn(bomDataTable, "s_Guid", typeof(Guid), allowDBNull: false);

				DataTable sourceTable = dataRows?[0].Table;
				// The Signatures and Resources flags are set by the SignaturesTable and
				// ResourcesTable constructors. Rows from such tables carry no object id columns
				// here. A null source table still gets s_ObjectId.
				if (sourceTable == null || (!sourceTable.ExtendedProperties.GetBool("Signatures") && !sourceTable.ExtendedProperties.GetBool("Resources")))
				{
					AddColumn(bomDataTable, "s_ObjectId", typeof(int), allowDBNull: false);

					if (sourceTable != null && sourceTable.Columns.Contains("s_ParentComplexLinkId"))
					{
						// SortAndMergeRowsData reads s_ObjectId, s_ParentComplexLinkId and
						// s_ReferenceId together when it collects merged objects, and it enables
						// that only when this column exists.
						AddColumn(bomDataTable, "s_ParentComplexLinkId", typeof(Guid), allowDBNull: false);
						AddColumn(bomDataTable, "s_ReferenceId", typeof(int), allowDBNull: false);
					}
				}

				bomDataTable.AcceptChanges();

				// Without both a groups table and data rows, no relation is made and
				// bomDataRelation stays null. The SourceTable and GroupObject properties are what
				// FindGroupDataTable matches to locate this table again.
				if (groupTable != null && dataRows != null)
				{
					DataColumn foreignKeyColumn = bomDataTable.Columns.Add("GroupIdColumn", typeof(int));
					bomDataRelation = dataSet.Relations.Add(bomDataRelationName, groupTable.KeyColumn, foreignKeyColumn);
					bomDataRelation.ExtendedProperties["SourceTable"] = dataRows[0].Table;
					bomDataRelation.ExtendedProperties["GroupObject"] = bomGroup;
				}

				// Group columns are appended after the key and link columns, under their plain
				// names.
				AppendGroupDataTableColumns(dataRows, bomGroup, bomDataTable);
			}

			/// <summary>
			/// Order matters. Rows are first copied and merged across rows. Then, inside each
			/// surviving row, columns are combined, so summaries see the combined values. Summaries
			/// are built only if some column asks for one. Blanking of repeated or default values
			/// comes last, so it does not change what was summed. An empty source list leaves the
			/// table untouched.
			/// </summary>
			private void ProcessGroupData(IReportGenerationContext context, BomGroup bomGroup, DataRow groupRow, DataTable bomDataTable, DataRelation bomDataRelation, List<DataRow> sourceRows)
			{
				if (sourceRows.Count == 0)
				{
					return;
				}

				List<DataRow> sortedAndMergedRows = SortAndMergeRowsData(context, bomGroup, groupRow, sourceRows, bomDataTable, bomDataRelation);
				MergeColumnsData(bomGroup, sortedAndMergedRows);

				if (bomGroup.Columns.Any(c => c.SummaryMergeType.Kind != BomColumnMergeKind.None))
				{
					FillBomGroupSummaryInfo(bomGroup, groupRow, sortedAndMergedRows);
				}

				ProcessCells(groupRow, bomGroup);

				bomDataTable.AcceptChanges();
			}

			/// <summary>
			/// Reads the rows back through the group row's relation, so only this group row's
			/// records are changed. Repeated values are blanked only when there are at least two
			/// rows. A row whose SkipEqualValues columns all equal those of the last row that kept
			/// its values is blanked; otherwise it becomes the new reference. Column values A, A,
			/// B, B become A, empty, B, empty. HideDefaultValue columns are then cleared wherever
			/// the formatted value matches the formatted default, ignoring case.
			/// </summary>
			protected virtual void ProcessCells(DataRow bomGroupRow, BomGroup bomGroup)
			{
				if (bomGroup == null || bomGroupRow == null)
				{
					return;
				}

				var rows = GetGroupDataTableRecords(bomGroupRow);
				if (rows.Count == 0)
				{
					return;
				}

				var dataIsMerged = rows.Count > 1;
				var bomGroupTable = rows[0].Table;
				var skippedColumns = Array.Empty<DataColumn>();
				if (dataIsMerged)
				{
					// Only configured columns that exist in this table take part.
					skippedColumns = bomGroup.Columns
						.Where(c => c.SkipEqualValues && bomGroupTable.Columns.Contains(c.Name))
						.Select(c => bomGroupTable.Columns[c.Name])
						.ToArray();
				}

				var columnsWithHiddenValues = bomGroup.Columns
				.Where(c => c.HideDefaultValue && bomGroupTable.Columns.Contains(c.Name))
				.Select(c => (column: bomGroupTable.Columns[c.Name],
				defaultColumnValue: ConvertObjectValueToString(c.DefaultValue, bomGroupTable.Columns[c.Name])))
				.ToArray();

				if (skippedColumns.Length == 0 && columnsWithHiddenValues.Length == 0)
				{
					return;
				}

				var masterRow = rows[0];
				for (int i = 0; i < rows.Count; i++)
				{
					var currentRow = rows[i];

					// The first row keeps its values and is the first reference row.
					if (i > 0 && dataIsMerged)
					{
						if (skippedColumns.All(c => object.Equals(masterRow[c], currentRow[c])))
						{
							Array.ForEach(skippedColumns, c => currentRow[c] = DBNull.Value);
						}
						else
						{
							masterRow = currentRow;
						}
					}

					Array.ForEach(columnsWithHiddenValues,
				columnWithHiddenValue =>
				{
					var currentColumnValue = ConvertObjectValueToString(currentRow[columnWithHiddenValue.column], columnWithHiddenValue.column);
					if (string.Equals(columnWithHiddenValue.defaultColumnValue, currentColumnValue, StringComparison.OrdinalIgnoreCase))
					{
						currentRow[columnWithHiddenValue.column] = DBNull.Value;
					}
				});
				}
			}

			/// <summary>
			/// SortBomGroupColumns runs first, so a column that feeds another is combined before
			/// the column that reads it. The sort reorders bomGroup.Columns in place, which later
			/// loops over the group see. Each column with a merge kind and at least one merge
			/// column gets its new value from its own value followed by those columns, in
			/// MergeColumns order.
			/// </summary>
			private static void MergeColumnsData(BomGroup bomGroup, List<DataRow> dataRows)
			{
				SortBomGroupColumns(bomGroup);

				var mergedColumns = bomGroup.Columns.Where(c => c.ColumnsMergeType.Kind != BomColumnMergeKind.None && c.MergeColumns.Count > 0).ToList();
				if (mergedColumns.Count == 0)
				{
					return;
				}

				foreach (var tableRow in dataRows)
				{
					foreach (var mergedColumn in mergedColumns)
					{
						object[] mergeArguments = new object[1 + mergedColumn.MergeColumns.Count];
						// For a column X that merges Y and Z, Merge receives [X, Y, Z] and the
						// result overwrites X.
						mergeArguments[0] = tableRow.GetValue(mergedColumn.Name);

						for (int i = 0; i < mergedColumn.MergeColumns.Count; i++)
						{
							mergeArguments[i + 1] = tableRow.GetValue(mergedColumn.MergeColumns[i].Name);
						}

						tableRow[mergedColumn.Name] = mergedColumn.ColumnsMergeType.Merge(mergeArguments);
					}

					tableRow.AcceptChanges();
				}
			}

			private static void AddColumn(DataTable table, string name, Type type, bool allowDBNull)
			{
				var column = table.Columns.Add(name, type);
				column.AllowDBNull = allowDBNull;
			}

			/// <summary>
			/// Only relations made by CreateDataTablesRelation carry this prefix.
			/// </summary>
			private static List<DataRelation> GetGroupDataChildRelations(DataTable groupDataTable)
			{
				return groupDataTable.ChildRelations.Cast<DataRelation>().Where(r => r.RelationName.StartsWith(GroupDataRelationPrefix)).ToList();
			}

			public List<DataRow> GetGroupDataChildRows(DataRow dataRow)
			{
				var relations = GetGroupDataChildRelations(dataRow.Table);
				return relations.SelectMany(dataRow.GetChildRows).ToList();
			}

			/// <summary>
			/// Keeps the child rows whose groups-table parent is the given row. Rows from a table
			/// with no relation to the groups table have a null group and match only a null
			/// argument.
			/// </summary>
			public List<DataRow> GetGroupDataChildRows(DataRow dataRow, DataRow childGroupRow)
			{
				return GetGroupDataChildRows(dataRow).Where(r => GetRowGroup(r) == childGroupRow).ToList();
			}

			/// <summary>
			/// Scans every relation in the DataSet and compares both extended properties by
			/// reference. The first match's child table is returned, or null if none matches.
			/// </summary>
			private static DataTable FindGroupDataTable(DataTable recordsTable, IBomGroup group)
			{
				foreach (DataRelation relation in recordsTable.DataSet.Relations)
				{
					if (relation.ExtendedProperties["SourceTable"] == recordsTable && relation.ExtendedProperties["GroupObject"] == (object)group)
					{
						return relation.ChildTable;
					}
				}

				return null;
			}

			/// <summary>
			/// Links rows by their s_PK values. If either row is missing, nothing is linked and no
			/// error is raised, although the relation has already been created or reused.
			/// </summary>
			private static void AddRelationToDataRows(int masterRowPk, int slaveRowPk, DataTable masterDataTable, DataTable slaveDataTable)
			{
				DataSet dataSet = masterDataTable.DataSet;

				DataRelation relation = CreateDataTablesRelation(masterDataTable, slaveDataTable, dataSet);

				var masterRow = FindRow(masterDataTable, masterRowPk);
				var slaveRow = FindRow(slaveDataTable, slaveRowPk);
				if (masterRow != null && slaveRow != null)
				{
					slaveRow.SetParentRow(masterRow, relation);
				}
			}

			/// <summary>
			/// The name looks like "GroupDataRelation A &gt; B". Reusing by name means every call
			/// for the same pair of tables shares one relation and one foreign key column.
			/// </summary>
			protected static DataRelation CreateDataTablesRelation(DataTable masterDataTable, DataTable slaveDataTable, DataSet dataSet)
			{
				string relationName = string.Format("{0} {1} > {2}", GroupDataRelationPrefix, masterDataTable.TableName, slaveDataTable.TableName);
				DataRelation relation;
				if (dataSet.Relations.Contains(relationName))
				{
					relation = dataSet.Relations[relationName];
				}
				else
				{
					var masterKeyColumn = GetPrimaryKeyColumn(masterDataTable);
					// A null group keeps the foreign key column name to the plain formatted name
					// of the master table.
					var slaveKeyColumn = CreateForeignKey(masterDataTable, null, slaveDataTable);

					relation = dataSet.Relations.Add(relationName, masterKeyColumn, slaveKeyColumn);
				}
				return relation;
			}

			private static DataRow FindRow(DataTable table, int pk)
			{
				// Builds an expression such as "s_PK = 5" and returns the first match or null.
				var rows = table.Select(string.Format("{0} = {1}", "s_PK", pk));
				return rows.FirstOrDefault();
			}

			/// <summary>
			/// With a group, the group path is appended, for example "&lt;key name&gt;
			/// (Top&gt;Child)", so two groups on the same master table get separate foreign key
			/// columns. A column with the computed name is reused as it is. A new one is a nullable
			/// int with no default.
			/// </summary>
			public static DataColumn CreateForeignKey(DataTable masterTable, IBomGroup masterGroup, DataTable slaveTable)
			{
				GetPrimaryKeyColumn(masterTable);
				string foreignColumnName = SpecialFields.FormatForeignKey(masterTable.TableName);

				if (masterGroup != null)
				{
					foreignColumnName = $"{foreignColumnName} ({GetBomGroupPathString(masterGroup)})";
				}
				if (slaveTable.Columns.Contains(foreignColumnName))
				{
					return slaveTable.Columns[foreignColumnName];
				}

				DataColumn column = new DataColumn(foreignColumnName, typeof(int)) { AllowDBNull = true, DefaultValue = null };
				slaveTable.Columns.Add(column);
				slaveTable.AcceptChanges();

				return column;
			}

			/// <summary>
			/// For a group C under B under A, the result is "A&gt;B&gt;C".
			/// </summary>
			private static string GetBomGroupPathString(IBomGroup group)
			{
				var groupsPath = new List<IBomGroup>();
				GetBomGroupsPath(group, groupsPath);
				groupsPath.Reverse();

				return string.Join(">", groupsPath.Select(g => g.Name).ToArray());
			}

			/// <summary>
			/// Collects from the group up to the root, which is why the caller reverses the list.
			/// </summary>
			private static void GetBomGroupsPath(IBomGroup group, List<IBomGroup> result)
			{
				result.Add(group);

				if (group.ParentGroup != null)
				{
					GetBomGroupsPath(group.ParentGroup, result);
				}
			}

			public static IBomGroup GetDataTableGroup(DataTable table)
			{
				DataRelation relation = GetDataTableGroupRelation(table);
				if (relation != null)
				{
					return relation.ExtendedProperties["GroupObject"] as IBomGroup;
				}

				return null;
			}

			/// <summary>
			/// Returns the first parent relation whose parent table is named BomGroups, compared
			/// case-sensitively. For a group data table, that is the relation made in
			/// CreateGroupDataTable, and GetDataTableGroup reads its GroupObject.
			/// </summary>
			public static DataRelation GetDataTableGroupRelation(DataTable table)
			{
				foreach (DataRelation dataRelation in table.ParentRelations)
				{
					if (string.Compare(dataRelation.ParentTable.TableName, BomGroupsTable.TableName) == 0)
						return dataRelation;
				}

				return null;
			}

			private static DataRow GetRowGroup(DataRow dataRow)
			{
				DataRelation relation = GetDataTableGroupRelation(dataRow.Table);
				if (relation != null)
				{
					return dataRow.GetParentRow(relation);
				}

				return null;
			}

			/// <summary>
			/// Links rows of this group's data table to rows of its child groups' data tables,
			/// following the source relations. The parent source table is the child table of the
			/// master table's relation for a top-level relation group, and the master table
			/// otherwise. The link works because CopyRowToGroupDataTable copies each source row's
			/// s_PK into the data table, so a source s_PK also finds the copied row.
			/// </summary>
			private void FillDataTablesRelations(DataTable masterTable, IBomGroup bomGroup)
			{
				DataTable parentTable = null;
				DataTable groupDataTable = null;

				if (bomGroup.ParentGroup == null && bomGroup.IsRelation)
				{
					DataRelation relation = BomGroupsTable.GetMasterTableChildRelationByGroup(masterTable, bomGroup);
					if (relation != null)
					{
						parentTable = relation.ChildTable;
						groupDataTable = FindGroupDataTable(relation.ChildTable, bomGroup);
					}
				}
				else
				{
					parentTable = masterTable;
					groupDataTable = FindGroupDataTable(parentTable, bomGroup);
				}

				// Stops here, including the recursion into children, when there is no source
				// table, it has no rows, or this group has no data table.
				if (parentTable == null || parentTable.Rows.Count == 0 || groupDataTable == null)
				{
					return;
				}

				foreach (IBomGroup childGroup in bomGroup.Children)
				{
					// Plain child groups read the same source table, so recursion keeps
					// masterTable.
					if (!childGroup.IsRelation && !childGroup.IsChildObjectsList)
					{
						FillDataTablesRelations(masterTable, childGroup);
						continue;
					}

					DataRelation relation = BomGroupsTable.GetMasterTableChildRelationByGroup(parentTable, childGroup);
					if (relation == null)
					{
						continue;
					}

					var childDataTable = FindGroupDataTable(relation.ChildTable, childGroup);
					if (childDataTable == null)
					{
						continue;
					}

					foreach (DataRow masterRecordsTableRow in parentTable.Rows)
					{
						var objectsListTableRows = masterRecordsTableRow.GetChildRows(relation);
						if (objectsListTableRows.Length == 0)
						{
							continue;
						}

						var masterRecordsTablePK = (int)masterRecordsTableRow["s_PK"];
						foreach (var objectListTableRow in objectsListTableRows)
						{
							var objectListTablePK = (int)objectListTableRow["s_PK"];
							AddRelationToDataRows(masterRecordsTablePK, objectListTablePK, groupDataTable, childDataTable);
						}
					}

					// Deeper groups are resolved against the child source table, which then acts
					// as their master table.
					FillDataTablesRelations(relation.ChildTable, childGroup);
				}
			}

			private void AddDataRowToBomDataTable(DataRow groupRow, DataTable bomDataTable, DataRelation bomDataRelation, DataRow sourceRow)
			{
				// The parent row is set before the row is added, so GroupIdColumn already holds
				// the group row's key when the table receives it.
				DataRow destRow = CopyRowToGroupDataTable(bomDataTable, groupRow, sourceRow);
				destRow.SetParentRow(groupRow, bomDataRelation);
				bomDataTable.Rows.Add(destRow);
				bomDataTable.AcceptChanges();
			}

			/// <summary>
			/// Copies every target column by name, except foreign keys, GroupIdColumn and s_Order.
			/// A target column that matches a group column is read from the source under that
			/// column's data column name, processed by ProcessColumnName. An Expression column
			/// stored as "^Total" in the source therefore lands in the group table as "Total".
			/// </summary>
			protected virtual DataRow CopyRowToGroupDataTable(DataTable groupDataTable, DataRow groupRow, DataRow sorceRow)
			{
				DataRow destinationRow = groupDataTable.NewRow();
				BomGroup bomGroup = GetGroupRowBomGroup(groupRow) as BomGroup;
				foreach (DataColumn column in groupDataTable.Columns)
				{
					if (SpecialFields.IsForeignKey(column.ColumnName))
					{
						continue;
					}

					if (column.ColumnName == "GroupIdColumn" || column.ColumnName == "s_Order")
					{
						continue;
					}

					var bomColumn = bomGroup != null
						? bomGroup.Columns.FirstOrDefault(c => string.Compare(c.Name, column.ColumnName) == 0)
						: null;

					if (bomColumn == null)
					{
						destinationRow[column] = sorceRow[column.ColumnName];
					}
					else
					{
						destinationRow[column] = sorceRow[GetBomColumnName(bomColumn, false)];
					}
				}

				return destinationRow;
			}

			/// <summary>
			/// Returns only this group row's children, even when the group data table is shared
			/// with other group rows.
			/// </summary>
			public static List<DataRow> GetGroupDataTableRecords(DataRow groupRow)
			{
				string groupFullName = GetGroupRowFullName(groupRow);
				DataRelation bomDataRelation = groupRow.Table.ChildRelations[GetBomDataRelationName(groupFullName)];
				return groupRow.GetChildRows(bomDataRelation).ToList();
			}

			/// <summary>
			/// With position sorting enabled and the position column present, rows that have a
			/// position come before rows without one. They are ascending by position, and ties are
			/// broken by the group's own comparison. Positions 3, none, 1 come out as 1, 3, none. A
			/// DBNull position counts as no position. Otherwise, the group itself is used as the
			/// comparer.
			/// </summary>
			protected virtual void SortRowsDataBeforeMerge(List<DataRow> sourceRows, BomGroup bomGroup)
			{
				var dataTable = sourceRows[0].Table;
				if (Properties.SortByPosition && bomGroup.FillPositions && dataTable.Columns.Contains("ab34ef56-6c68-4e23-a532-dead399b2f2e"))
				{
					var positionColumn = dataTable.Columns["ab34ef56-6c68-4e23-a532-dead399b2f2e"];
					sourceRows.Sort((x, y) =>
					{
						var xPos = x[positionColumn] as int?;
						var yPos = y[positionColumn] as int?;
						if (xPos.HasValue != yPos.HasValue)
						{
							return yPos.HasValue ? 1 : -1;
						}

						if (xPos.HasValue)
						{
							int r = xPos.Value.CompareTo(yPos.Value);
							if (r != 0)
							{
								return r;
							}
						}

						return bomGroup.Compare(x, y);
					});
				}
				else
				{
					sourceRows.Sort(bomGroup);
				}
			}

			/// <summary>
			/// Returns an empty list, copying nothing, when the group has no columns or there are
			/// no rows. Rows are sorted only when the group has sort rules, and all of them are
			/// then copied into the data table. Without sort rules, every row now in the table is
			/// returned unmerged. With sort rules and any merge column, each run of consecutive
			/// rows that compare equal to the run's first row is folded into that first row, and
			/// the other rows of the run are deleted.
			/// </summary>
			protected virtual List<DataRow> SortAndMergeRowsData(IReportGenerationContext context, BomGroup bomGroup, DataRow groupRow, List<DataRow> sourceRows, DataTable dataTable, DataRelation bomDataRelation)
			{
				if (bomGroup == null || bomGroup.Columns.Count == 0 || sourceRows == null || sourceRows.Count == 0)
				{
					return new List<DataRow>();
				}

				bool sort = bomGroup.SortRules != null && bomGroup.SortRules.Count > 0;

				// Если есть сортировка, то нужно сначала выполнить её перед объединением
				if (sort)
				{
					SortRowsDataBeforeMerge(sourceRows, bomGroup);
				}

				// Переносим данные в выходной BomData
				sourceRows.ForEach(r => AddDataRowToBomDataTable(groupRow, dataTable, bomDataRelation, r));

				// Select() returns every row now in the table, including rows added for other
				// group rows that share it.
				List<DataRow> outputRows = dataTable.Select().ToList();

				// Если сортировки нет, то выполнять объединение смысла нет, возвращаем все имеющиеся строки
				if (!sort)
				{
					return outputRows;
				}

				// Есть колонки для слияния
				bool merge = bomGroup.Columns.FirstOrDefault(c => c.MergeType.Kind != BomColumnMergeKind.None) != null;

				// Merged objects are collected only if merging happens, positions are enabled in
				// the template, in the group and in the context, and the table has the link id
				// columns.
				bool fillPositions = merge && FillPositions && bomGroup.FillPositions && context.RefreshPositons && dataTable.Columns.Contains("s_ParentComplexLinkId");

				// Если требуется заполнение позиций и колонка ещё не была добавлена, добавляем её
				if (fillPositions && !dataTable.Columns.Contains("s_MergedObjects"))
				{
					dataTable.Columns.Add("s_MergedObjects", typeof(List<ObjectPositionInfo>));
				}

				int startRowIndex = -1;
				var processedDataRows = new List<DataRow>();

				for (int rowIndex = 0; rowIndex < outputRows.Count; rowIndex++)
				{
					var currentRow = outputRows[rowIndex];
					currentRow.AcceptChanges();

					if (merge && startRowIndex != -1)
					{
						var previousRow = outputRows[startRowIndex];
						// Rows are compared with the run's first row, not the previous one. For
						// rows r0, r1, r2 with r0 equal to r1: at index 1 the run continues; at
						// index 2 r2 differs, so r0 and r1 are merged into r0, r1 is marked, and
						// r2 starts a new run.
						int compareResult = bomGroup.Compare(currentRow, previousRow);

						// The previous run held a single row, so there is nothing to merge and the
						// current row starts the next run.
						if (compareResult != 0 && startRowIndex == rowIndex - 1)
						{
							startRowIndex = rowIndex;
							continue;
						}

						// The run is still growing. The last row falls through, so a run that
						// reaches the end is closed here.
						if (compareResult == 0 && rowIndex < outputRows.Count - 1)
						{
							continue;
						}

						int endRowIndex = (compareResult == 0) ? rowIndex : rowIndex - 1;
						var mergeValues = new object[endRowIndex - startRowIndex + 1];
						bool positionsCollected = false;

						foreach (var column in bomGroup.Columns)
						{
							if (column.MergeType.Kind == BomColumnMergeKind.None)
							{
								continue;
							}

							string columnName = column.Name;
							for (int i = startRowIndex; i <= endRowIndex; i++)
							{
								mergeValues[i - startRowIndex] = outputRows[i][columnName];
							}

							// The merged value of all rows in the run is written to the run's
							// first row.
							previousRow[columnName] = column.MergeType.Merge(mergeValues);

							for (int i = startRowIndex + 1; i <= endRowIndex; i++)
							{
								var mergedRow = outputRows[i];

								// Merged-away rows are collected only while the first merge column
								// is processed, so a row is not listed once per column. The rows
								// each of them had already absorbed are carried over too.
								if (fillPositions && !positionsCollected)
								{
									var rowObjects = previousRow["s_MergedObjects"] as List<ObjectPositionInfo>;
									if (rowObjects == null)
									{
										rowObjects = new List<ObjectPositionInfo>();
										previousRow["s_MergedObjects"] = rowObjects;
									}

									int id = (int)mergedRow["s_ObjectId"];
									var complexGuid = (Guid)mergedRow["s_ParentComplexLinkId"];
									int refId = (int)mergedRow["s_ReferenceId"];

									rowObjects.Add(new ObjectPositionInfo(id, complexGuid, refId, 0));

									if (mergedRow.GetValue("s_MergedObjects") != null)
									{
										rowObjects.AddRange((IEnumerable<ObjectPositionInfo>)mergedRow["s_MergedObjects"]);
									}
								}

								// The same row is added once per merge column, which is why
								// removal below uses Distinct.
								processedDataRows.Add(mergedRow);
							}

							positionsCollected = true;
						}
					}

					startRowIndex = rowIndex;
				}

				if (processedDataRows.Count != 0)
				{
					foreach (var row in processedDataRows.Distinct())
					{
						dataTable.Rows.Remove(row);
						outputRows.Remove(row);
					}
				}

				return outputRows;
			}

			/// <summary>
			/// Walks the groups depth first, putting each group row before its children. Each level
			/// is sorted by s_Order, then by caption. With allLevels false, only the top level,
			/// rows at the lowest s_Level, is returned.
			/// </summary>
			public List<DataRow> GetOutputSortedGroupRows(DataTable bomGroupsTable, bool allLevels)
			{
				var result = new List<DataRow>();
				GetOutputSortedGroupRows(bomGroupsTable, null, result, allLevels);
				return result;
			}

			private void GetOutputSortedGroupRows(DataTable bomGroupsTable, DataRow parentGroup, List<DataRow> result, bool allLevels)
			{
				var groups = GetSortedGroups(bomGroupsTable, parentGroup);
				foreach (var groupRow in groups)
				{
					result.Add(groupRow);
					if (allLevels)
					{
						GetOutputSortedGroupRows(bomGroupsTable, groupRow, result, true);
					}
				}
			}

			/// <summary>
			/// Builds, for each column, the list of columns that merge it. A column's distance is
			/// the longest chain of such readers above it, and columns with larger distances come
			/// first. If C merges B and B merges A, the distances are C 0, B 1 and A 2, so the
			/// order is A, B, C, and B is combined before C reads it.
			/// </summary>
			private static void SortBomGroupColumns(BomGroup bomGroup)
			{
				var columnGraph = bomGroup.Columns.ToDictionary(c => c, c => new List<BomColumn>());

				foreach (var column in bomGroup.Columns)
				{
					if (column.ColumnsMergeType.Kind == BomColumnMergeKind.None)
					{
						continue;
					}

					foreach (var mergeColumn in column.MergeColumns)
					{
						columnGraph[mergeColumn].Add(column);
					}
				}

				var columnDistances = new Dictionary<BomColumn, int>();
				foreach (var column in bomGroup.Columns)
				{
					GetColumnDistance(column, columnGraph, columnDistances);
				}

				bomGroup.Columns.Sort((x, y) => columnDistances[y] - columnDistances[x]);
			}

			public void FillBomGroupSummaryInfo(DataRow groupRow, List<DataRow> sortedRows)
			{
				FillBomGroupSummaryInfo(GetGroupRowBomGroup(groupRow) as BomGroup, groupRow, sortedRows);
			}

			/// <summary>
			/// For each column with a summary kind, the non-null values of all rows are gathered
			/// and merged. DBNull values stay null in the array. The result is written as a
			/// formatted string into the groups table, under the column's plain name, which is
			/// where GetGroupSummaryTags points. Columns set to hide single-row summaries are
			/// skipped when only one row exists.
			/// </summary>
			public void FillBomGroupSummaryInfo(BomGroup bomGroup, DataRow groupRow, List<DataRow> sortedRows)
			{
				if (bomGroup == null || groupRow == null || sortedRows.Count == 0)
				{
					return;
				}

				// rowsData is parallel to bomGroup.Columns; columns without a summary hold null.
				List<object[]> rowsData = new List<object[]>(bomGroup.Columns.Count);

				for (int i = 0; i < bomGroup.Columns.Count; i++)
				{
					if (bomGroup.Columns[i].SummaryMergeType.Kind == BomColumnMergeKind.None)
					{
						rowsData.Add(null);
					}
					else
					{
						rowsData.Add(new object[sortedRows.Count]);
					}
				}

				for (int rowIndex = 0; rowIndex < sortedRows.Count; rowIndex++)
				{
					for (int colIndex = 0; colIndex < bomGroup.Columns.Count; colIndex++)
					{
						var column = bomGroup.Columns[colIndex];
						var rowValue = sortedRows[rowIndex][column.Name];

						if (column.SummaryMergeType.Kind != BomColumnMergeKind.None && !(rowValue is DBNull))
						{
							rowsData[colIndex][rowIndex] = rowValue;
						}
					}
				}

				var dataTable = sortedRows[0].Table;

				for (int i = 0; i < bomGroup.Columns.Count; i++)
				{
					var column = bomGroup.Columns[i];
					if (column.SummaryMergeType.Kind == BomColumnMergeKind.None)
					{
						continue;
					}

					if (column.HideSingleRowSummary && sortedRows.Count == 1)
					{
						continue;
					}

					var summaryColumn = AppendColumn(groupRow.Table, column, typeof(string), true);
					var summaryValue = column.SummaryMergeType.Merge(rowsData[i]);
					// Formatted with the group data table column's format and provider, which
					// AppendGroupDataTableColumns copied from the source column.
					groupRow[summaryColumn] = ConvertObjectValueToString(summaryValue, dataTable.Columns[column.Name]);
					groupRow.AcceptChanges();
				}
			}

			/// <summary>
			/// A custom formatter from the column's FormatProvider takes priority. Next, a
			/// non-empty Format is applied to IFormattable values in the current culture; otherwise
			/// ToString is used. For example, 3.5 with format "F2" gives "3.50", or "3,50" in a
			/// culture that uses a comma. DBNull gives an empty string.
			/// </summary>
			public static string ConvertObjectValueToString(object rowValue, DataColumn column)
			{
				string format = column.ExtendedProperties.GetString("Format");
				var provider = column.ExtendedProperties["FormatProvider"] as IFormatProvider;
				var customProvider = provider?.GetFormat(typeof(ICustomFormatter)) as ICustomFormatter;

				if (customProvider != null)
				{
					return customProvider.Format(format, rowValue, provider);
				}

				if (String.IsNullOrEmpty(format) || !(rowValue is IFormattable))
				{
					return rowValue.ToString();
				}
				return ((IFormattable)rowValue).ToString(format, System.Globalization.CultureInfo.CurrentCulture);
			}

			/// <summary>
			/// The map passed in lists, for each column, the columns that merge it. A column with
			/// no readers gets distance 0. Results are memoised in columnDistances, so each column
			/// is computed once.
			/// </summary>
			private static int GetColumnDistance(BomColumn column, Dictionary<BomColumn, List<BomColumn>> columnParents, Dictionary<BomColumn, int> columnDistances)
			{
				if (columnDistances.TryGetValue(column, out int result))
				{
					return result;
				}

				foreach (var parent in columnParents[column])
				{
					int distance = GetColumnDistance(parent, columnParents, columnDistances) + 1;
					if (distance > result)
					{
						result = distance;
					}
				}

				columnDistances.Add(column, result);
				return result;
			}

			/// <summary>
			/// Both dictionaries are rebuilt on every call. Author values come from the context.
			/// Non-special parameters are read from the generator's selected row, under the
			/// parameter's column name, both formatted and raw. A parameter is stored only when it
			/// yields a value. Every parameter that is not NotSpecial is registered as special even
			/// without a value. Tags must be unique, because Dictionary.Add throws on a repeated
			/// key.
			/// </summary>
			private void FillGlobalParameters(DataTable table, IReportGenerationContext context)
			{
				GlobalParameterValues = new Dictionary<string, ReportValue>(Properties.GlobalParameters.Count);
				_specialParameters = new Dictionary<string, BomSpecialParameterType>(Properties.GlobalParameters.Count);

				foreach (var parameter in Properties.GlobalParameters)
				{
					string value = null;
					object originalValue = null;

					switch (parameter.SpecialType)
					{
						case BomSpecialParameterType.AuthorLastName:
							value = context.AuthorInfo.AuthorLastName;
							break;
						case BomSpecialParameterType.AuthorFirstName:
							value = context.AuthorInfo.AuthorFirstName;
							break;
						case BomSpecialParameterType.AuthorFullName:
							value = context.AuthorInfo.AuthorFullName;
							break;
						case BomSpecialParameterType.AuthorPatronymic:
							value = context.AuthorInfo.AuthorPatronymic;
							break;
						case BomSpecialParameterType.AuthorShortName:
							value = context.AuthorInfo.AuthorShortName;
							break;
						case BomSpecialParameterType.NotSpecial:
							DataRow row = Generator.GetSelectedRow(table);
							string columnName = GetGlobalParameterColumnName(parameter);

							if (row != null && row.Table.Columns.Contains(columnName))
							{
								value = ConvertObjectValueToString(row[columnName], row.Table.Columns[columnName]);
								originalValue = row[columnName];
							}
							break;
					}

					if (value != null)
					{
						GlobalParameterValues.Add(parameter.Tag, new ReportValue(originalValue, value));
					}

					if (parameter.SpecialType != BomSpecialParameterType.NotSpecial)
					{
						_specialParameters.Add(parameter.Tag, parameter.SpecialType);
					}
				}
			}

			/// <summary>
			/// Null for an unknown tag. Requires Generate to have run.
			/// </summary>
			public string GetGlobalParameterValue(string tag)
			{
				_ = GlobalParameterValues.TryGetValue(tag, out var value);
				return value?.StringValue;
			}

			public object GetGlobalParameterOriginalValue(string tag)
			{
				_ = GlobalParameterValues.TryGetValue(tag, out var value);
				return value?.ObjectValue;
			}

			/// <summary>
			/// An unknown tag yields the enum's default value.
			/// </summary>
			public BomSpecialParameterType GetSpecialParameterType(string tag)
			{
				_ = _specialParameters.TryGetValue(tag, out BomSpecialParameterType specialParameterType);
				return specialParameterType;
			}

			public List<string> GetSpecialParameterTags(BomSpecialParameterType type)
			{
				return _specialParameters
				.Where(o => o.Value == type)
				.Select(o => o.Key)
				.ToList();
			}

			/// <summary>
			/// Возвращает все значения элементов разметки, доступных для группы, включая все колонки и группы колонок, информацию о группировке и заполнении позиций
			/// </summary>
			public virtual List<TagColumn> GetGroupTags(DataRow groupRow)
			{
				// Tags are listed in this order: column tags mapped to column names, summary tags,
				// the group tag mapped to the caption column "Group", and the position tag when
				// positions are enabled both globally and for the group.
				var tags = new List<TagColumn>(10);
				var group = (IBomGroup)groupRow["GroupObject"];
				if (group == null)
				{
					return tags;
				}

				var bomGroup = group as BomGroup;
				if (bomGroup != null)
				{
					foreach (var bomColumn in bomGroup.Columns)
					{
						if (!String.IsNullOrEmpty(bomColumn.Tag))
						{
							string columnName = bomColumn.Name;
							tags.Add(new TagColumn()
							{
								Tag = bomColumn.Tag,
								ColumnName = columnName
							});
						}
					}
				}

				tags.AddRange(GetGroupSummaryTags(groupRow));

				if (!String.IsNullOrEmpty(group.Tag))
				{
					tags.Add(new TagColumn() { Tag = group.Tag, ColumnName = "Group" });
				}

				if (FillPositions && group.FillPositions && !String.IsNullOrEmpty(PositionColumnTag))
				{
					tags.Add(new TagColumn { ColumnName = "ab34ef56-6c68-4e23-a532-dead399b2f2e", Tag = PositionColumnTag });
				}

				return tags;
			}

			/// <summary>
			/// Summary tags map to the column's plain name, the column FillBomGroupSummaryInfo adds
			/// to the groups table. Columns without a summary kind or summary tag are left out.
			/// </summary>
			public static List<TagColumn> GetGroupSummaryTags(DataRow groupRow)
			{
				var value = new List<TagColumn>();
				var bomGroup = GetGroupRowBomGroup(groupRow) as BomGroup;

				if (bomGroup == null)
				{
					return value;
				}

				foreach (var bomColumn in bomGroup.Columns)
				{
					if (bomColumn.SummaryMergeType.Kind == BomColumnMergeKind.None || String.IsNullOrEmpty(bomColumn.SummaryTag))
					{
						continue;
					}

					value.Add(new TagColumn() { Tag = bomColumn.SummaryTag, ColumnName = bomColumn.Name });
				}

				return value;
			}

			/// <summary>
			/// The tag wins. Without one, the enum name is joined to the parameter name, so a Macro
			/// parameter named "X" gives "MacroX".
			/// </summary>
			protected static string GetGlobalParameterColumnName(ReportGlobalParameter parameter)
			{
				if (!String.IsNullOrEmpty(parameter.Tag))
				{
					return parameter.Tag;
				}

				return parameter.ParameterType.ToString() + parameter.ParameterName;
			}

			/// <summary>
			/// Without properties, positions count as disabled.
			/// </summary>
			protected bool FillPositions => Properties?.FillPositions ?? false;

			protected string PositionColumnTag => Properties != null ? Properties.PositionColumnTag : string.Empty;

			/// <summary>
			/// Group columns are added under their plain names. Each copies the FormatProvider of
			/// its source column, looked up under the processed name, so values later formatted
			/// from this table match the source formatting. Non-BomGroup groups get only position
			/// columns.
			/// </summary>
			protected virtual void AppendGroupDataTableColumns(List<DataRow> dataRows, IBomGroup bomGroup, DataTable bomDataTable)
			{
				if (bomGroup.FillPositions)
				{
					AppendPositionColumns(bomDataTable, bomGroup);
				}

				BomGroup group = bomGroup as BomGroup;
				if (group == null)
				{
					return;
				}

				DataTable sourceTable = dataRows?[0].Table;

				foreach (BomColumn column in group.Columns)
				{
					DataColumn destColumn = AppendColumn(bomDataTable, column, true);

					string sourceColumnName = GetBomColumnName(column, false);
					if (sourceTable != null && sourceTable.Columns.Contains(sourceColumnName))
					{
						object formatProvider = sourceTable.Columns[sourceColumnName].ExtendedProperties["FormatProvider"];
						destColumn.ExtendedProperties["FormatProvider"] = formatProvider;
					}
				}

				AppendGroupHeaderColumn(bomDataTable, group);
			}

			/// <summary>
			/// OrderBy on IsRelation puts plain groups before relation groups and keeps their order
			/// otherwise. Signature, resource and macro groups are checked before IsRelation. Each
			/// of them, and each relation group, gets its own child table from the constructors
			/// below, with its columns appended there. Plain groups add columns to the current
			/// table and record the child-objects-list level on it; the last such group wins.
			/// </summary>
			protected virtual void AppendColumns(DataTable masterTable, IEnumerable<BomGroup> bomGroups)
			{
				var bomGroupsOrderByIsRelation = bomGroups.OrderBy(g => g.IsRelation).ToList();

				foreach (var bomGroup in bomGroupsOrderByIsRelation)
				{
					if (bomGroup.Type == BomGroupType.Signatures)
					{
						var signaturesTable = new SignaturesTable(masterTable, bomGroup);
						AppendColumns(signaturesTable.DataTable, bomGroup);
						continue;
					}

					if (bomGroup.Type == BomGroupType.Resources)
					{
						if (bomGroup.ShowSettingsBeforeReport)
						{
							// The resource settings presenter is shown during schema creation,
							// before the resources table is made. The base generator returns null,
							// so nothing is shown unless a derived generator supplies one.
							Generator.GetResourceSettingsPresenter()?.Show(bomGroup);
						}

						var resourcesTable = new ResourcesTable(masterTable, bomGroup);
						AppendColumns(resourcesTable.DataTable, bomGroup);
						continue;
					}

					if (bomGroup.Type == BomGroupType.Macro)
					{
						var macroTable = new MacroTable(masterTable, bomGroup);
						AppendColumns(macroTable.DataTable, bomGroup);
						continue;
					}

					if (bomGroup.IsRelation)
					{
						var objectsListTable = new ObjectsListTable(masterTable, bomGroup);
						AppendColumns(objectsListTable.DataTable, bomGroup);
						continue;
					}

					AppendColumns(masterTable, bomGroup);

					if (bomGroup.IsChildObjectsList)
					{
						masterTable.ExtendedProperties["FillChildObjectsLevel"] = bomGroup.ChildObjectListLevel;
					}
				}
			}

			/// <summary>
			/// Adds a group's columns, its position columns and the columns its filter terms read.
			/// It then recurses into children through the collection overload, so a child relation
			/// group gets its own child table linked from this one. The group header column comes
			/// last.
			/// </summary>
			protected void AppendColumns(DataTable masterTable, BomGroup bomGroup)
			{
				foreach (var column in bomGroup.Columns)
				{
					AppendColumn(masterTable, column, false);
				}

				if (bomGroup.FillPositions)
				{
					AppendPositionColumns(masterTable, bomGroup);
				}

				AppendTermGroupColumns(masterTable, bomGroup.Filter.Terms);
				AppendColumns(masterTable, (IEnumerable<BomGroup>)bomGroup.Children);
				AppendGroupHeaderColumn(masterTable, bomGroup);
			}

			protected void AppendGroupHeaderColumn(DataTable masterTable, BomGroup bomGroup)
			{
				if (bomGroup.AllowGroupByParameter && !String.IsNullOrEmpty(bomGroup.OutputName))
				{
					// The header name is passed through ProcessColumnName for GroupColumnType. An
					// Expression header "Kind" becomes "^Kind", which GetGroupName reads back the
					// same way.
					DataColumn column = AppendColumn(masterTable, bomGroup.OutputName, typeof(string), String.Empty, string.Empty, bomGroup.GroupColumnType, true);

					if (bomGroup.GroupColumnType == ReportColumnType.GroupParameter)
					{
						column.ExtendedProperties["Macros"] = bomGroup.OutputName;
					}
				}
			}

			/// <summary>
			/// Null arguments throw. Nothing is added when the group does not fill positions, or
			/// when the template turns positions off; null properties do not block it. The two
			/// special columns keep their names unprocessed and get defaults of 0 and false.
			/// </summary>
			protected void AppendPositionColumns(DataTable masterTable, IBomGroup bomGroup)
			{
				if (masterTable == null)
				{
					throw new ArgumentNullException(nameof(masterTable));
				}

				if (bomGroup == null)
				{
					throw new ArgumentNullException(nameof(bomGroup));
				}

				if (!bomGroup.FillPositions || (Properties != null && !Properties.FillPositions))
				{
					return;
				}

				DataColumn column = AppendColumn(masterTable, "ab34ef56-6c68-4e23-a532-dead399b2f2e", typeof(int), string.Empty, string.Empty, ReportColumnType.Special, false);
				column.DefaultValue = 0;

				column = AppendColumn(masterTable, "205b60d4-747a-4b7e-8b90-b743692a9d5a", typeof(bool), string.Empty, string.Empty, ReportColumnType.Special, false);
				column.DefaultValue = false;
			}

			/// <summary>
			/// Descends into nested term groups. Each parameter term adds its column under the
			/// processed source name. A term that is neither a parameter term nor a group throws
			/// NotSupportedException, and a parameter term without a column throws
			/// InvalidOperationException.
			/// </summary>
			protected void AppendTermGroupColumns(DataTable masterTable, IEnumerable<TermGroupItem> terms)
			{
				foreach (var termItem in terms)
				{
					var term = termItem as ReportParameterTerm;
					if (term == null && termItem.AsGroup == null)
					{
						throw new NotSupportedException(string.Format(Texts.NotSupportedGroupFilterTermException, termItem.GetType().Name));
					}

					if (term != null && term.Column == null)
					{
						throw new InvalidOperationException(string.Format(Texts.FilterTermWithoutColumnError, term.Filter.BomGroup));
					}

					if (term == null)
					{
						AppendTermGroupColumns(masterTable, termItem.AsGroup);
					}
					else
					{
						AppendColumn(masterTable, term.Column, groupDataTable: false);
					}
				}
			}

			protected DataColumn AppendColumn(DataTable table, BomColumn bomColumn, bool groupDataTable)
			{
				return AppendColumn(table, bomColumn, bomColumn.DataType, groupDataTable);
			}

			/// <summary>
			/// When the column already exists, it is returned as it is, but its Macros and
			/// BomColumn properties are still set, so the last BomColumn appended under a name is
			/// the one stored.
			/// </summary>
			protected DataColumn AppendColumn(DataTable table, BomColumn bomColumn, Type dataType, bool groupDataTable)
			{
				var name = GetBomColumnName(bomColumn, groupDataTable);
				var column = AppendColumn(table, name, dataType, bomColumn.Format, bomColumn.DefaultValue, bomColumn.ColumnType, false);
				if (column != null)
				{
					if (bomColumn.ColumnType == ReportColumnType.GroupParameter)
					{
						column.ExtendedProperties["Macros"] = bomColumn.ParameterName;
					}

					column.ExtendedProperties["BomColumn"] = bomColumn;
				}
				return column;
			}

			/// <summary>
			/// Returns null for a parameter without a tag or of the special type, which
			/// CreateSchema skips. Macro parameters become GroupParameter columns with their name
			/// in Macros, object parameters become ObjectParameter columns, and any other type
			/// becomes Plain. Names are never processed.
			/// </summary>
			protected DataColumn AppendColumn(DataTable table, ReportGlobalParameter parameter)
			{
				if (String.IsNullOrEmpty(parameter.Tag) || parameter.ParameterType == GlobalParameterType.SpecialParameter)
				{
					return null;
				}

				var name = GetGlobalParameterColumnName(parameter);
				DataColumn column;

				if (parameter.ParameterType == GlobalParameterType.Macro)
				{
					column = AppendColumn(table, name, parameter.DataType, parameter.Format, string.Empty, ReportColumnType.GroupParameter, false);
					column.ExtendedProperties["Macros"] = parameter.ParameterName;
				}
				else if (parameter.ParameterType == GlobalParameterType.Parameter)
				{
					column = AppendColumn(table, name, parameter.DataType, parameter.Format, string.Empty, ReportColumnType.ObjectParameter, false);
				}
				else
				{
					column = AppendColumn(table, name, parameter.DataType, parameter.Format, string.Empty, ReportColumnType.Plain, false);
				}

				column.ExtendedProperties["GlobalParameterType"] = parameter.ParameterType;
				column.ExtendedProperties["GlobalParameterName"] = parameter.ParameterName;

				return column;
			}

			/// <summary>
			/// An existing column is returned untouched, so its format and default are not
			/// reapplied. A non-empty default is converted to the column type, so "0" for an int
			/// column becomes 0.
			/// </summary>
			protected static DataColumn AppendColumn(DataTable table, string name, Type type, string format, string defaultValue, ReportColumnType columnType, bool processName)
			{
				var columnName = processName ? ProcessColumnName(name, columnType) : name;
				if (table.Columns.Contains(columnName))
				{
					return table.Columns[columnName];
				}

				var column = table.Columns.Add(columnName, type);
				column.ExtendedProperties["ReportColumnType"] = columnType;

				if (!String.IsNullOrEmpty(format))
				{
					column.ExtendedProperties["Format"] = format;
				}

				if (defaultValue.Length > 0)
				{
					column.DefaultValue = Convert.ChangeType(defaultValue, type);
				}

				table.AcceptChanges();
				return column;
			}

			/// <summary>
			/// A column read from the object's parameter of that name (the version helpers' columns);
			/// a default given as text is converted to the column type.
			/// </summary>
			protected static DataColumn AppendColumn(DataTable table, string name, Type type, string format = null, object defaultValue = null)
			{
				return defaultValue is string text
					? AppendColumn(table, name, type, format, text, ReportColumnType.ObjectParameter, false)
					: AppendColumn(table, name, type, format, defaultValue, ReportColumnType.ObjectParameter, false);
			}

			protected static DataColumn GetPrimaryKeyColumn(DataTable table)
			{
				return DataSetReportGenerator.GetPrimaryKeyColumn(table);
			}

			/// <summary>
			/// Unlike the string overload, a non-null default is assigned as it is, without
			/// conversion.
			/// </summary>
			protected static DataColumn AppendColumn(DataTable table, string name, Type type, string format, object defaultValue, ReportColumnType columnType, bool processName)
			{
				var columnName = processName ? ProcessColumnName(name, columnType) : name;
				if (table.Columns.Contains(columnName))
				{
					return table.Columns[columnName];
				}

				var column = table.Columns.Add(columnName, type);
				column.ExtendedProperties["ReportColumnType"] = columnType;

				if (!String.IsNullOrEmpty(format))
				{
					column.ExtendedProperties["Format"] = format;
				}

				if (defaultValue != null)
				{
					column.DefaultValue = defaultValue;
				}

				table.AcceptChanges();
				return column;
			}

			/// <summary>
			/// Group data tables use the column's plain Name. Source tables use the processed
			/// DataColumnName, or the processed Name for Summary columns. A Summary column "Mass"
			/// is "totalAmount_Mass" in the source and "Mass" in a group data table.
			/// </summary>
			internal static string GetBomColumnName(BomColumn bomColumn, bool groupDataTable)
			{
				string name = groupDataTable || bomColumn.ColumnType == ReportColumnType.Summary
					? bomColumn.Name : bomColumn.DataColumnName;

				return groupDataTable ? name : ProcessColumnName(name, bomColumn.ColumnType);
			}

			/// <summary>
			/// Prefixes keep columns of different kinds apart under one name. For "Mass":
			/// Expression gives "^Mass", BomMacros "+Mass", Special "`Mass", Summary
			/// "totalAmount_Mass", and every other kind "Mass".
			/// </summary>
			internal static string ProcessColumnName(string name, ReportColumnType columnType)
			{
				switch(columnType)
				{
					case ReportColumnType.Expression:
						return '^' + name;
					case ReportColumnType.BomMacros:
						return '+' + name;
					case ReportColumnType.Special:
						return '`' + name;
					case ReportColumnType.Summary:
						return "totalAmount_" + name;
					default:
						return name;
				}
			}

			public static string GetGroupRowTag(DataRow groupRow)
			{
				return groupRow.GetString("GroupTag");
			}

			public static string GetGroupRowName(DataRow groupRow)
			{
				return groupRow.GetString(BomGroupsTable.GroupCaptionColumnName);
			}

			public static string GetGroupRowFullName(DataRow groupRow)
			{
				return groupRow.GetString(BomGroupsTable.GroupFullCaptionColumnName);
			}

			public static IBomGroup GetGroupRowBomGroup(DataRow groupRow)
			{
				// Null when the cell does not hold an IBomGroup.
				return groupRow[BomGroupsTable.GroupObjectColumnName] as IBomGroup;
			}

			public static DataRow[] GetSortedGroups(DataTable groupsTable)
			{
				return GetSortedGroups(groupsTable, null);
			}

			/// <summary>
			/// Without a parent, the rows at the lowest s_Level are returned, as in "s_Level = 0".
			/// With a parent, the rows whose s_ParentID equals its key are returned. Either way
			/// they are ordered by s_Order, then caption.
			/// </summary>
			public static DataRow[] GetSortedGroups(DataTable groupsTable, DataRow parentGroup)
			{
				string filter;
				if (parentGroup == null)
				{
					filter = $"{"s_Level"} = {GetMinGroupLevel(groupsTable)}";
				}
				else
				{
					filter = $"{"s_ParentID"} = '{parentGroup["s_PK"]}'";
				}

				return groupsTable.Select(filter, "s_Order" + ", " + BomGroupsTable.GroupCaptionColumnName);
			}

			private static int GetMinGroupLevel(DataTable groupsTable)
			{
				// An empty table gives level 0, so the filter simply matches nothing.
				if (groupsTable.Rows.Count == 0)
				{
					return 0;
				}

				return groupsTable.Rows.Cast<DataRow>().Min(r => (int)r["s_Level"]);
			}

			/// <summary>
			/// The checks run in this order. A non-BomGroup gets an empty name. A tagged group with
			/// no header or output name gets its Name. A group grouped by parameter, whose header
			/// column is in the row's table, gets the row's value. Otherwise the header (Header,
			/// else OutputName) is used unless the group is a macro, and the Name is the last
			/// resort. A group grouped by output name "Maker" with a row value "X" is therefore
			/// named "X".
			/// </summary>
			public virtual string GetGroupName(IBomGroup bomGroup, DataRow dataRow)
			{
				var group = bomGroup as BomGroup;
				if (group == null)
				{
					return string.Empty;
				}

				var header = GetGroupHeader(group);

				if (!string.IsNullOrEmpty(group.Tag) && string.IsNullOrEmpty(header))
				{
					return group?.Name;
				}

				if (dataRow != null && group.AllowGroupByParameter 
					   && ContainsGroupNameInDataRow(dataRow, group))
				{
					return dataRow.GetString(ProcessColumnName(group.OutputName, group.GroupColumnType));
				}

				if (!String.IsNullOrEmpty(header) && group.Type != BomGroupType.Macro)
				{
					return header;
				}

				return group.Name;
			}

			private static string GetGroupHeader(BomGroup group)
			{
				if (!String.IsNullOrEmpty(group.Header))
				{
					return group.Header;
				}

				return group.OutputName;
			}

			/// <summary>
			/// For example, "Bolts (Hardware&gt;Bolts)". Together with the parent group row, it
			/// identifies a row in the groups table, and it also names the group data table and its
			/// relation.
			/// </summary>
			public virtual string GetGroupFullName(IBomGroup group, DataRow dataRow)
			{
				return $"{GetGroupName(group, dataRow)} ({GetBomGroupPathString(group)})";
			}

			public virtual bool ContainsGroupNameInDataRow(DataRow dataRow, BomGroup group)
				=> group.AllowGroupByParameter && dataRow.Table.Columns.Contains(ProcessColumnName(group.OutputName, group.GroupColumnType));

			/// <summary>
			/// Pairs a parameter's raw value with its formatted text.
			/// </summary>
			public class ReportValue
			{
				public object ObjectValue { get; set; }
				public string StringValue { get; set; }

				public ReportValue(object objectValue, string stringValue)
				{
					ObjectValue = objectValue;
					StringValue = stringValue;
				}
			}
		}

		/// <summary>
		/// Link table between groups rows and the rows of one source table, named like
		/// "BomGroupRelations &gt; __Master". BomGroupsTable keeps one per source table in
		/// RelationTables. Its two relations are unnamed, so the DataSet names them, and
		/// GetGroupDataRows follows them from group row to source row.
		/// </summary>
		public class BomGroupsRelationsTable
		{
			internal const string GroupIdColumnName = "GroupIdColumn";
			internal const string RecordIdColumnName = "RecordId";

			internal BomGroupsRelationsTable(BomGroupsTable bomGroupsTable, DataTable masterTable)
			{
				if (bomGroupsTable == null)
				{
					throw new ArgumentNullException(nameof(bomGroupsTable));
				}

				if (masterTable == null)
				{
					throw new ArgumentNullException(nameof(masterTable));
				}

				GroupsTable = bomGroupsTable;
				var dataSet = masterTable.DataSet;

				Table = dataSet.Tables.Add(string.Format("BomGroupRelations > {0}", masterTable.TableName));
				GroupIdColumn = Table.Columns.Add(GroupIdColumnName, typeof(int));
				RecordIdColumn = Table.Columns.Add(RecordIdColumnName, typeof(int));

				GroupRelation = dataSet.Relations.Add(bomGroupsTable.KeyColumn, GroupIdColumn);
				RecordRelation = dataSet.Relations.Add(GetPrimaryKeyColumn(masterTable), RecordIdColumn);

				Table.AcceptChanges();
			}

			public BomGroupsTable GroupsTable { get; private set; }

			public DataTable Table { get; private set; }

			public DataColumn GroupIdColumn { get; private set; }

			public DataColumn RecordIdColumn { get; private set; }

			public DataRelation GroupRelation { get; private set; }

			public DataRelation RecordRelation { get; private set; }

			/// <summary>
			/// The filter on both ids prevents duplicate links, so adding the same pair twice
			/// leaves one link row. Setting the parent rows fills both id columns.
			/// </summary>
			public void AddRelation(DataRow dataRow, DataRow bomGroupRow)
			{
				var filter = string.Format("[{0}] = '{1}' AND [{2}] = '{3}'",
					GroupIdColumnName, bomGroupRow["s_PK"], RecordIdColumnName, dataRow["s_PK"]);

				if (Table.Select(filter).Length == 0)
				{
					DataRow bomGroupsRelationsRow = Table.NewRow();
					bomGroupsRelationsRow.SetParentRow(bomGroupRow, GroupRelation);
					bomGroupsRelationsRow.SetParentRow(dataRow, RecordRelation);
					Table.Rows.Add(bomGroupsRelationsRow);
					bomGroupsRelationsRow.AcceptChanges();
				}
			}
		}

		/// <summary>
		/// One row per distinct group instance, keyed by full name and parent group row, arranged
		/// as a tree through s_ParentID, s_Level and s_Order. The constructor adds a table named
		/// BomGroups, which DataTableCollection.Add rejects if the DataSet already holds a table of
		/// that name.
		/// </summary>
		public class BomGroupsTable
		{
			private GeneratorHelper _helper;

			public const string TableName = "BomGroups";
			public const string GroupCaptionColumnName = "Group";
			public const string GroupFullCaptionColumnName = "GroupFullName";
			internal const string GroupTagColumnName = "GroupTag";
			internal const string GroupObjectColumnName = "GroupObject";

			public BomGroupsTable(GeneratorHelper helper, DataTable masterTable)
			{
				if (masterTable == null)
				{
					throw new ArgumentNullException(nameof(masterTable));
				}

				_helper = helper ?? throw new ArgumentNullException(nameof(helper));

				var dataSet = masterTable.DataSet;

				Table = dataSet.Tables.Add(TableName);
				KeyColumn = GetPrimaryKeyColumn(Table);
				ParentColumn = GetParentColumn(Table);
				NameColumn = Table.Columns.Add(GroupCaptionColumnName);
				FullNameColumn = Table.Columns.Add(GroupFullCaptionColumnName);
				GroupTagColumn = Table.Columns.Add(GroupTagColumnName);
				ObjectColumn = Table.Columns.Add(GroupObjectColumnName, typeof(IBomGroup));
				OrderColumn = GetOrderColumn(Table, true);

				Table.AcceptChanges();
				RelationTables = new Dictionary<DataTable, BomGroupsRelationsTable>();
			}

			public DataTable Table { get; private set; }

			public DataColumn KeyColumn { get; private set; }

			public DataColumn ParentColumn { get; private set; }

			public DataColumn NameColumn { get; private set; }

			public DataColumn FullNameColumn { get; private set; }

			public DataColumn GroupTagColumn { get; private set; }

			public DataColumn ObjectColumn { get; private set; }

			public DataColumn OrderColumn { get; private set; }

			public Dictionary<DataTable, BomGroupsRelationsTable> RelationTables { get; private set; }

			/// <summary>
			/// Collects the source rows linked to a group row across every source table's link
			/// table, one link table after another.
			/// </summary>
			public List<DataRow> GetGroupDataRows(DataRow bomGroupRow)
			{
				var rows = new List<DataRow>();
				foreach (var tableGroupRelation in RelationTables.Values)
				{
					foreach (var tableGroupRelationRow in bomGroupRow.GetChildRows(tableGroupRelation.GroupRelation))
					{
						rows.Add(tableGroupRelationRow.GetParentRow(tableGroupRelation.RecordRelation));
					}
				}

				return rows;
			}

			public void FillGroupsTable(IEnumerable<IBomGroup> groups, DataTable masterTable, bool skipSelected)
			{
				FillGroupsTableCore(groups, masterTable, skipSelected);

				foreach (var relation in RelationTables.Values)
				{
					relation.Table.AcceptChanges();
				}

				masterTable.DataSet.AcceptChanges();
			}

			/// <summary>
			/// Starts only from top-level relation groups and non-relation groups.
			/// Child-objects-list groups are reached through FillGroupsTableByChildObjectList. The
			/// order counter advances for every group handled, even a relation group whose relation
			/// is missing.
			/// </summary>
			private void FillGroupsTableCore(IEnumerable<IBomGroup> groups, DataTable masterTable, bool skipSelected)
			{
				int order = 0;
				foreach (var group in groups.Where(g => (!g.IsRelation || g.ParentGroup == null) && !g.IsChildObjectsList))
				{
					if (group.IsRelation)
					{
						DataRelation relation = GetMasterTableChildRelationByGroup(masterTable, group);
						if (relation != null)
						{
							FillGroupsTableCore(relation.ChildTable, group, skipSelected, order);
						}
					}
					else
					{
						FillGroupsTableCore(masterTable, group, skipSelected, order);
					}

					order++;
				}
			}

			/// <summary>
			/// Возвращает связь группы, в которой есть дочерняя таблица объектов списка
			/// </summary>
			public static DataRelation GetMasterTableChildRelationByGroup(DataTable masterTable, IBomGroup bomGroup)
			{
				// Child-objects-list groups use the parent relation that SpecialFields names for
				// the table. Other groups use the first child relation flagged SingleObject false
				// whose Tag equals the group's OutputName, which is what ObjectsListTable sets.
				// Relations without the flag, or flagged true, are skipped.
				if (bomGroup.IsChildObjectsList)
				{
					return masterTable.ChildRelations[SpecialFields.GetParentRelationName(masterTable)];
				}

				foreach (DataRelation relation in masterTable.ChildRelations)
				{
					var singleObject = relation.ExtendedProperties.GetNullable<bool>("SingleObject");
					if (!singleObject.HasValue || singleObject.Value)
					{
						continue;
					}

					var tag = relation.ExtendedProperties.GetString("Tag");
					if (!string.IsNullOrEmpty(tag) && string.Compare(tag, bomGroup.OutputName) == 0)
					{
						return relation;
					}
				}

				return null;
			}

			private void FillGroupsTableCore(DataTable masterTable, IBomGroup group, bool skipSelected, int order)
			{
				foreach (DataRow masterDataTableRow in masterTable.Rows)
				{
					if (skipSelected && masterDataTableRow.GetBool("s_Selected"))
					{
						continue;
					}

					if (group is BomGroup && !ValidateGroupRow(masterDataTableRow, (BomGroup)group))
					{
						continue;
					}

					AddRelationToGroupRow(masterDataTableRow, order, group, 0);
					FillGroupsTableByChildObjectList(masterDataTableRow, 1, group);
				}
			}

			/// <summary>
			/// On the "__Master" table, when a context is set, a level-0 group limits rows by
			/// content type: CurrentRow and CurrentRows keep only level-0 rows, and the child-rows
			/// forms keep levels 0 and 1. Any other content type accepts every row. For a deeper
			/// group, the child-rows forms shift the expected level up by one: a group level of 2
			/// needs s_Level 3. On other tables, a level above 0 must match exactly, and level 0
			/// accepts everything.
			/// </summary>
			private bool ValidateGroupRow(DataRow row, BomGroup bomGroup)
			{
				var level = bomGroup.ChildObjectListLevel;
				var rowLevel = row.GetInt("s_Level");

				if (string.Compare(row.Table.TableName, "__Master") == 0
					&& _helper.Generator.Context != null)
				{
					if (level == 0)
					{
						switch (_helper.Generator.Context.ContentType)
						{
							case ReportContentType.CurrentRow:
							case ReportContentType.CurrentRows:
								return rowLevel == 0;
							case ReportContentType.AllRowsAndChildRows:
							case ReportContentType.SelectedRowsAndChildRows:
								return rowLevel <= 1;
						}
					}
					else
					{
						if (_helper.Generator.Context.ContentType == ReportContentType.AllRowsAndChildRows
							|| _helper.Generator.Context.ContentType == ReportContentType.SelectedRowsAndChildRows)
						{
							level++;
						}

						if (rowLevel != level)
						{
							return false;
						}
					}
				}
				else if (level > 0 && rowLevel != level)
				{
					return false;
				}

				return true;
			}

			/// <summary>
			/// Passes through plain child groups with the same row. For relation or child-list
			/// groups, it follows the relation from the row's table, adds each valid child row at
			/// the given level with order 0, and then descends one level deeper from that child
			/// row.
			/// </summary>
			private void FillGroupsTableByChildObjectList(DataRow row, int level, IBomGroup parentGroup)
			{
				foreach (var childGroup in parentGroup.Children)
				{
					if (!childGroup.IsRelation && !childGroup.IsChildObjectsList)
					{
						FillGroupsTableByChildObjectList(row, level, childGroup);
						continue;
					}

					var relation = GetMasterTableChildRelationByGroup(row.Table, childGroup);
					if (relation == null)
					{
						continue;
					}

					foreach (DataRow childRow in row.GetChildRows(relation))
					{
						var bomGroup = childGroup as BomGroup;
						if (bomGroup == null || ValidateGroupRow(childRow, bomGroup))
						{
							AddRelationToGroupRow(childRow, 0, childGroup, level);
							FillGroupsTableByChildObjectList(childRow, level + 1, childGroup);
						}
					}
				}
			}

			/// <summary>
			/// The parent groups row is the first row holding the parent group object. Matching
			/// then adds this group and its non-relation descendants, one level deeper per step,
			/// and returns every groups row the data row belongs to.
			/// </summary>
			private List<DataRow> FillBomGroupRows(DataRow dataRow, int order, IBomGroup bomGroup, int level)
			{
				var bomGroupRows = new List<DataRow>();
				var parentBomGroupRow = bomGroup.ParentGroup == null ? null : FindBomGroupRow(bomGroup.ParentGroup);

				FillBomGroupRows(bomGroup, order, parentBomGroupRow, dataRow, bomGroupRows, level);

				Table.AcceptChanges();
				return bomGroupRows;
			}

			private void FillBomGroupRows(IBomGroup bomGroup, int order, DataRow parentBomGroupRow, DataRow dataRow, List<DataRow> bomGroupRows, int level)
			{
				// A row that fails this group's match is not tried against its child groups
				// either.
				if (!bomGroup.Match(dataRow))
				{
					return;
				}

				var bomGroupRow = CreateBomGroupRow(bomGroup, order, parentBomGroupRow, dataRow, bomGroupRows, level);

				int order1 = 0;
				// order1 advances only for non-relation children, so their order is their position
				// among those children.
				foreach (IBomGroup group in bomGroup.Children)
				{
					if (!group.IsRelation)
					{
						FillBomGroupRows(group, order1++, bomGroupRow, dataRow, bomGroupRows, level + 1);
					}
				}
			}

			/// <summary>
			/// Looks for an existing row with the same full name, with quotes doubled for the
			/// filter expression, under the same parent. A match is reused instead of adding a
			/// duplicate. Each groups row is collected at most once per call.
			/// </summary>
			protected virtual DataRow CreateBomGroupRow(IBomGroup bomGroup, int order, DataRow parentBomGroupRow, DataRow dataRow, List<DataRow> bomGroupRows, int level)
			{
				var fullName = _helper.GetGroupFullName(bomGroup, dataRow);
				var filter = String.Format("[{0}] = '{1}'", GroupFullCaptionColumnName, fullName?.Replace("'", "''"));

				if (parentBomGroupRow != null)
				{
					filter += $" AND {"s_ParentID"} = '{parentBomGroupRow["s_PK"]}'";
				}

				var bomGroupRowsToAdd = Table.Select(filter);

				DataRow bomGroupRow;
				if (bomGroupRowsToAdd.Length == 0)
				{
					bomGroupRow = CreateBomGroupRowCore(bomGroup, order, parentBomGroupRow, level, _helper.GetGroupName(bomGroup, dataRow), fullName);
					bomGroupRows.Add(bomGroupRow);
				}
				else
				{
					bomGroupRow = bomGroupRowsToAdd[0];
					if (!bomGroupRows.Contains(bomGroupRow))
					{
						bomGroupRows.Add(bomGroupRow);
					}
				}
				return bomGroupRow;
			}

			/// <summary>
			/// Links the data row to every groups row it matched. The link table for the row's
			/// table is created the first time that table is seen. Rows of the child relation named
			/// by the group's tag are then processed with the same group and level, numbered in
			/// order.
			/// </summary>
			private void AddRelationToGroupRow(DataRow dataRow, int order, IBomGroup bomGroup, int level)
			{
				foreach (DataRow bomGroupRow in FillBomGroupRows(dataRow, order, bomGroup, level))
				{
					BomGroupsRelationsTable relationsTable;
					if (!RelationTables.TryGetValue(dataRow.Table, out relationsTable))
					{
						relationsTable = new BomGroupsRelationsTable(this, dataRow.Table);
						RelationTables.Add(dataRow.Table, relationsTable);
					}

					relationsTable.AddRelation(dataRow, bomGroupRow);
				}

				DataRow[] childRows = dataRow.GetChildRows(bomGroup.Tag);
				if (childRows == null)
				{
					return;
				}

				var order1 = 0;
				foreach (DataRow childRow in childRows)
				{
					AddRelationToGroupRow(childRow, order1++, bomGroup, level);
				}
			}

			private DataRow FindBomGroupRow(IBomGroup group)
			{
				// Compares by reference and takes the first row holding the group.
				return Table.Rows.Cast<DataRow>().FirstOrDefault(groupRow => groupRow[ObjectColumn] == (object)group);
			}

			/// <summary>
			/// The dataRow argument is the parent groups row. It is attached through the tree
			/// relation for the groups table, before the row is added and accepted.
			/// </summary>
			private DataRow CreateBomGroupRowCore(IBomGroup bomGroup, int order, DataRow dataRow, int level, string groupName, string groupFullName)
			{
				DataRow groupRow = Table.NewRow();

				groupRow[GroupCaptionColumnName] = groupName;
				groupRow[GroupFullCaptionColumnName] = groupFullName;

				if (dataRow != null)
				{
					groupRow.SetParentRow(dataRow, GetTreeParentRelation(Table));
				}

				groupRow[GroupObjectColumnName] = bomGroup;
				groupRow[GroupTagColumnName] = bomGroup.Tag;
				groupRow["s_Level"] = level;
				groupRow["s_Order"] = order;

				Table.Rows.Add(groupRow);
				groupRow.AcceptChanges();

				return groupRow;
			}
		}

		/// <summary>
		/// An objects-list table whose relation is additionally flagged Macro.
		/// </summary>
		protected class MacroTable : ObjectsListTable
		{
			internal MacroTable(DataTable masterTable, BomGroup bomGroup)
				: base(masterTable, bomGroup)
			{
				Relation.ExtendedProperties["Macro"] = true;
			}
		}

		/// <summary>
		/// Child table named by the group tag, reused if it already exists, with a foreign key
		/// column named after the group path. The relation "&lt;master&gt; &gt;&gt; &lt;tag&gt;" is
		/// created once, with SingleObject false and Tag set to the group's OutputName, so that
		/// GetMasterTableChildRelationByGroup finds it again.
		/// </summary>
		protected class ObjectsListTable
		{
			internal ObjectsListTable(DataTable masterTable, BomGroup bomGroup)
			{
				var dataSet = masterTable.DataSet;

				DataTable = dataSet.Tables.Contains(bomGroup.Tag) ? dataSet.Tables[bomGroup.Tag] : dataSet.Tables.Add(bomGroup.Tag);
				PrimaryKey = GetPrimaryKeyColumn(DataTable);

				var primaryKeyColumn = GetPrimaryKeyColumn(masterTable);
				ForeignKey = GeneratorHelper.CreateForeignKey(masterTable, bomGroup, DataTable);
				string relationName = string.Format("{0} >> {1}", masterTable.TableName, DataTable.TableName);

				if (dataSet.Relations.Contains(relationName))
				{
					Relation = dataSet.Relations[relationName];
				}
				else
				{
					Relation = dataSet.Relations.Add(relationName, primaryKeyColumn, ForeignKey);
					Relation.ExtendedProperties["SingleObject"] = false;
					Relation.ExtendedProperties["Tag"] = bomGroup.OutputName;
					DataTable.AcceptChanges();
				}
			}

			public DataTable DataTable { get; private set; }

			public DataColumn PrimaryKey { get; private set; }

			public DataColumn ForeignKey { get; private set; }

			public DataRelation Relation { get; private set; }
		}

		/// <summary>
		/// Marks the child table as a resources table and stores the group's resource settings on
		/// it. CreateGroupDataTable reads the Resources flag to skip the object id columns.
		/// </summary>
		protected class ResourcesTable : ObjectsListTable
		{
			internal ResourcesTable(DataTable masterTable, BomGroup bomGroup)
				: base(masterTable, bomGroup)
			{
				Relation.ChildTable.ExtendedProperties["Resources"] = true;
				Relation.ChildTable.ExtendedProperties["ShowSettingsBeforeReport"] = bomGroup.ShowSettingsBeforeReport;
				Relation.ChildTable.ExtendedProperties["StartDate"] = bomGroup.ResourcesStartDate;
				Relation.ChildTable.ExtendedProperties["EndDate"] = bomGroup.ResourcesEndDate;
				Relation.ChildTable.ExtendedProperties["TimeStep"] = bomGroup.ResourcesTimeStep;
				Relation.ChildTable.ExtendedProperties["PlanningSpaces"] = bomGroup.PlanningSpaces;
			}
		}

		/// <summary>
		/// Marks the child table as a signatures table, which CreateGroupDataTable also checks to
		/// skip the object id columns.
		/// </summary>
		protected class SignaturesTable : ObjectsListTable
		{
			internal SignaturesTable(DataTable masterTable, BomGroup bomGroup)
				: base(masterTable, bomGroup)
			{
				Relation.ChildTable.ExtendedProperties["Signatures"] = true;
			}
		}
	}
}
