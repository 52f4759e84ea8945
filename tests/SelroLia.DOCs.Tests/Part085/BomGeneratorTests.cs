using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml.Serialization;

using SelroLia.DOCs.Model.Search;
using SelroLia.DOCs.Tests.Helpers;
using SelroLia.Reporting;
using SelroLia.Reporting.Bom;
using SelroLia.Reporting.Bom.Versions;

using Xunit;

namespace SelroLia.DOCs.Tests.Part085
{
	/// <summary>
	/// 085's BOM data set: the generator reads the template's BOM properties (groups, columns,
	/// sorting, merging, positions), makes the master table's schema, and, once the objects of the
	/// product structure fill it, builds one data table per group of rows, sorted, merged and
	/// numbered. The generators of 086 and 087 write their files from it; here a generator of the
	/// test's own writes nothing and keeps the data set.
	/// </summary>
	public class BomGeneratorTests
	{
		private static readonly String[] Columns = { "Section", "Designation", "Name", "Amount" };

		// The column of the positions a BOM gives its rows.
		private const String Position = "ab34ef56-6c68-4e23-a532-dead399b2f2e";

		[Fact]
		public void BuildsTheBomDataSetOfAProductStructure()
		{
			var properties = new BomTemplateProperties { FillPositions = true, PositionColumnTag = "Position", ContinueNumeration = true };
			var group = new BomGroup { Name = "Sections", Type = BomGroupType.Parameters, OutputName = "Section", FillPositions = true, PositionStep = 1, AddToPrevGroupPosition = 1 };
			properties.Groups.Add(group);
			group.Columns.Add(new BomColumn { Name = "Designation", ParameterName = "Designation" });
			var name = new BomColumn { Name = "Name", ParameterName = "Name" };
			group.Columns.Add(name);
			var amount = new BomColumn { Name = "Amount", ParameterName = "Amount", DataType = typeof(Double) };
			amount.MergeType.Kind = MergeKind.Summing;
			group.Columns.Add(amount);
			group.SortRules.Add(new SortRule { Column = name });

			var context = new TestReportContext(null, null, master =>
			{
				AddObjectColumns(master);
				AddRow(master, "Parts", "АБВГ.301000.002", "Plate", 1);
				AddRow(master, "Standard parts", "", "Bolt M10", 4);
				AddRow(master, "Standard parts", "", "Bolt M8", 2);
				AddRow(master, "Standard parts", "", "Nut M8", 4);
				AddRow(master, "Standard parts", "", "Bolt M8", 6);
				AddRow(master, "Parts", "АБВГ.301000.001", "Frame", 1);
			});
			// The generator entry asks for the positions to be written back to the objects.
			context.RefreshPositons = true;
			using (var stream = new MemoryStream())
			{
				new XmlSerializer(typeof(BomTemplateProperties)).Serialize(stream, properties);
				context.TemplateProperties = stream.ToArray();
			}

			var generator = ReportGeneratorLoader.Create(typeof(KeptBom).Assembly.GetName().Name, typeof(KeptBom).FullName);
			generator.Generate(context);

			var dataSet = KeptBom.DataSet;
			var sections = dataSet.Tables["BomGroups"].Rows.Cast<DataRow>().Select(r => r.GetString("Group")).OrderBy(s => s).ToArray();
			Assert.Equal(new[] { "Parts", "Standard parts" }, sections);
			// Bolts M8 are merged into one row of six; rows sorted by name, M8 before M10;
			// positions go on from one section to the next.
			Assert.Equal(new[] { "1 Frame 1", "2 Plate 1" }, Rows(dataSet, "Parts"));
			Assert.Equal(new[] { "3 Bolt M8 8", "4 Bolt M10 4", "5 Nut M8 4" }, Rows(dataSet, "Standard parts"));
			// The positions go back to the objects (by object id), the merged bolts both at 3.
			Assert.Equal(new[] { "1=2", "2=4", "3=3", "4=5", "5=3", "6=1" },
				context.ObjectPositions.Select(p => $"{p.ObjectId}={p.Position}").OrderBy(p => p).ToArray());
		}

		/// <summary>
		/// How a sort rule orders two rows by the part of a column it compares: as text, as numbers,
		/// or mixed (numbers inside text by value), from a character or after a separator.
		/// </summary>
		[Theory]
		[InlineData(CompareType.Literal, CompareFromKind.FromCharNumber, 0, "", "Bolt M10", "Bolt M8", -1)]
		[InlineData(CompareType.Mixed, CompareFromKind.FromCharNumber, 0, "", "Bolt M10", "Bolt M8", 1)]
		[InlineData(CompareType.Numeric, CompareFromKind.FromString, 0, ".", "АБВГ.12", "АБВГ.9", 1)]
		[InlineData(CompareType.Numeric, CompareFromKind.FromString, 0, ".", "АБВГ.012", "АБВГ.12", 0)]
		[InlineData(CompareType.Literal, CompareFromKind.FromEndCharNumber, 1, "", "A-12", "B-12", 0)]
		// Counted from the end past the start of both values: the whole values are compared.
		[InlineData(CompareType.Literal, CompareFromKind.FromEndCharNumber, 3, "", "A1", "B1", -1)]
		// A text that goes on after the other's end sorts after it.
		[InlineData(CompareType.Mixed, CompareFromKind.FromCharNumber, 0, "", "Bolt", "Bolts", -1)]
		public void SortRuleComparesTheChosenPartOfAColumn(CompareType type, CompareFromKind from, Int32 fromNumber, String fromString, String left, String right, Int32 expected)
		{
			var column = new BomColumn { Name = "Designation", ParameterName = "Designation", ColumnType = ReportColumnType.Plain };
			var rule = new SortRule { Column = column, CompareType = type, CompareFromKind = from, CompareFromNumber = fromNumber, CompareFromString = fromString };
			var table = new DataTable();
			table.Columns.Add("Designation");

			var result = rule.Compare(table.Rows.Add(left), table.Rows.Add(right));

			Assert.Equal(expected, Math.Sign(result));
		}

		/// <summary>
		/// How the values of merged rows become one value.
		/// </summary>
		[Theory]
		[InlineData(MergeKind.Summing, "", "2;x;3.5", 5.5)]
		[InlineData(MergeKind.Multiplication, "", "2;3", 6.0)]
		[InlineData(MergeKind.Join, ", ", ";2;3", "2, 3")]
		[InlineData(MergeKind.Ignore, "", "first;second", "first")]
		public void MergeTypeMakesOneValueOfTheMergedRows(MergeKind kind, String separator, String values, Object expected)
		{
			var merge = new MergeType { Kind = kind, Separator = separator };

			Assert.Equal(expected, merge.Merge(values.Split(';')));
		}

		[Fact]
		public void AMergeColumnChosenBeforeTheColumnJoinsAGroupIsListedOnce()
		{
			var designation = new BomColumn { Name = "Designation", ParameterName = "Designation" };
			var name = new BomColumn { Name = "Name", ParameterName = "Name" };
			designation.MergeColumns.Add(name);
			var group = new BomGroup();
			group.Columns.Add(designation);
			group.Columns.Add(name);

			Assert.Equal(new[] { name }, designation.MergeColumns);
		}

		[Fact]
		public void AGroupByParameterIsNamedAfterTheValueOfItsRowWhenItHasAHeader()
		{
			var group = new BomGroup { Name = "Sections", Type = BomGroupType.Parameters, OutputName = "Section", Header = "Section of the BOM" };
			// The group's column, named after its output name as a computed one.
			var table = new DataTable();
			table.Columns.Add("^Section");

			Assert.Equal("Parts", new DataSetBomGenerator.GeneratorHelper(new KeptBom()).GetGroupName(group, table.Rows.Add("Parts")));
		}

		[Fact]
		public void AFiltersListOfNumbersSavedWithCommaDecimalsIsReadBackAsSaved()
		{
			var amount = new BomColumn { Name = "Amount", ParameterName = "Amount", DataType = typeof(Double) };
			var group = new BomGroup();
			group.Columns.Add(amount);
			group.Filter.Terms.Add(new ReportParameterTerm(amount) { Operator = ComparisonOperator.IsOneOf, Value = new List<Object> { 1.5, 2.5 } });
			var serializer = new XmlSerializer(typeof(BomGroup));
			var stream = new MemoryStream();
			var culture = Thread.CurrentThread.CurrentCulture;
			try
			{
				Thread.CurrentThread.CurrentCulture = new CultureInfo("ru-RU");
				serializer.Serialize(stream, group);
			}
			finally
			{
				Thread.CurrentThread.CurrentCulture = culture;
			}

			var read = (BomGroup)serializer.Deserialize(new MemoryStream(stream.ToArray()));

			Assert.Equal(new Object[] { 1.5, 2.5 }, (List<Object>)((ReportParameterTerm)read.Filter.Terms.Single()).Value);
		}

		/// <summary>
		/// In form B the base version's row carries every version's quantity, and a row of another
		/// version is kept where its item is missing from the base version, also when that version
		/// sorts before the base one.
		/// </summary>
		[Fact]
		public void FormBKeepsTheRowOfAnItemMissingFromTheBaseVersion()
		{
			var helper = new GeneratorHelperGroupB(new KeptBom());
			var dataSet = new DataSet();
			var versions = dataSet.Tables.Add(BaseGroupGeneratorHelper.VersionsName);
			versions.Columns.Add("Id", typeof(Int32));
			versions.Columns.Add(BaseGroupGeneratorHelper.DesignationParameter);
			versions.Columns.Add(BaseGroupGeneratorHelper.VersionParameter);
			versions.Columns.Add(BaseGroupGeneratorHelper.LiteraParameter);
			var rows = dataSet.Tables.Add("Rows");
			rows.Columns.Add(BaseGroupGeneratorHelper.NameParameter);
			rows.Columns.Add(BaseGroupGeneratorHelper.DesignationParameter);
			rows.Columns.Add("Version", typeof(Int32));
			dataSet.Relations.Add(versions.Columns["Id"], rows.Columns["Version"]);
			versions.Rows.Add(1, "АБВГ.301000.000-01", "01", "");
			// The base version -02 sorts after -01; the washer is only in -01.
			var first = new VersionDesignation { FullDesignation = "АБВГ.301000.000-01", Version = "01" };
			var baseVersion = new VersionDesignation { FullDesignation = "АБВГ.301000.000-02", Version = "02" };
			var washer = new VersionInfo(2);
			washer.Quantity[0] = 2;
			var group = new VersionGroup(helper)
			{
				FormB = true,
				BaseVersion = baseVersion,
				Versions = new List<VersionDesignation> { first, baseVersion },
				ObjectVersions = new SortedDictionary<VersionKey, VersionInfo> { { new VersionKey { Name = "Washer 8", Designation = "" }, washer } }
			};

			Assert.True(group.Match(rows.Rows.Add("Washer 8", "", 1)));
		}

		// The columns 050's reader gives the rows of objects: the object, its reference, the
		// hierarchy link it was reached by, whether it was selected.
		private static void AddObjectColumns(DataTable master)
		{
			master.Columns.Add("s_Guid", typeof(Guid)).AllowDBNull = false;
			master.Columns.Add("s_ObjectId", typeof(Int32)).AllowDBNull = false;
			master.Columns.Add("s_ReferenceId", typeof(Int32)).AllowDBNull = false;
			master.Columns.Add("s_Selected", typeof(Boolean)).DefaultValue = false;
			DataSetReportGenerator.GetParentReferenceObjectColumn(master);
		}

		private static void AddRow(DataTable master, String section, String designation, String name, Double amount)
		{
			var row = master.NewRow();
			row["s_Guid"] = Guid.NewGuid();
			row["s_ObjectId"] = master.Rows.Count + 1;
			row["s_ReferenceId"] = 10;
			row["s_ParentComplexLinkId"] = Guid.NewGuid();
			var values = new Object[] { section, designation, name, amount };
			for (var i = 0; i < Columns.Length; i++)
			{
				// Columns read from the object's parameters are named by them (a leading '^' marks
				// a computed name the reader drops).
				row[master.Columns.Contains(Columns[i]) ? Columns[i] : "^" + Columns[i]] = values[i];
			}
			master.Rows.Add(row);
		}

		private static String[] Rows(DataSet dataSet, String section)
		{
			// One table of rows for each group row (section), named after it and its group.
			var table = dataSet.Tables[section + " (Sections)", "BomData"];
			return table.Rows.Cast<DataRow>().Select(r => $"{r[Position]} {r["Name"]} {r["Amount"]}").ToArray();
		}
	}

	/// <summary>
	/// The output end of a BOM generator: it keeps the data set the generator built. Its template
	/// properties are read without a session (085 reads them with the session's serializer).
	/// </summary>
	public class KeptBom : DataSetBomGenerator
	{
		public static DataSet DataSet { get; private set; }

		public override void GetSchema(DataTable masterTable, IReportGenerationContext context)
		{
			using (var stream = new MemoryStream(context.TemplateProperties))
			{
				InitializeProperties((BomTemplateProperties)new XmlSerializer(typeof(BomTemplateProperties)).Deserialize(stream));
			}
			Helper.GetSchema(masterTable, context);
		}

		public override void Generate(DataTable masterTable, IReportGenerationContext context)
		{
			base.Generate(masterTable, context);
			DataSet = masterTable.DataSet.Copy();
		}
	}
}
