/*
 * Renumbers operations and steps of technological processes and reads tolerance data from a
 * reference parameter group. For numbering, a query builder selects the rows to number in display
 * order, each with its stored number from a separate numeration parameter group. PrepareNumber
 * walks those rows with a running counter and queues only the rows whose stored value differs.
 * SetNumber then zero-pads the queued numbers to a common width and sets them on insert or update
 * builders, and Execute runs those builders. The tolerance methods each run one filtered select
 * against the reference group and return an empty result when the group is missing or the input is
 * out of range.
 */
namespace SelroLia.DOCs.DatabaseObjects.Gateways
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Text;

	using SelroLia.DOCs.Common;
	using SelroLia.DOCs.Data;
	using SelroLia.DOCs.Database;
	using SelroLia.DOCs.Database.ChangingData;
	using SelroLia.DOCs.Database.Select;
	using SelroLia.DOCs.Database.Terms;

	using static SelroLia.DOCs.DatabaseObjects.Gateways.Reference.QueryFieldValuesManager;

	/// <summary>
	/// Helper gateways used here, for parameter groups and classes, are built from this instance,
	/// so they work on the same database and session.
	/// </summary>
	public class TechnologyGateway : Gateway
	{
		/// <summary>
		/// Keys in order of use: class trees for operations, operation groups and steps, then the
		/// tolerance reference group, then the numeration group with its number parameter and its
		/// numeration-type parameter.
		/// </summary>
		static readonly Guid _operationClass = new Guid("f53c9d73-18bb-4c59-a260-61fea65f6ed9");
		static readonly Guid _operationGroupClass = new Guid("287fcff0-ca7a-46e7-8b28-1714bd5d6fb2");
		static readonly Guid _stepClass = new Guid("fb343e29-b996-4349-a671-c02e6e70d222");
		static readonly Guid _toleranceReference = new Guid("894FC487-7C77-4E51-902B-9037AED251D5");
		static readonly Guid _numerationGroup = new Guid("91a776bc-3780-4a36-a009-f4cac6093a14");
		static readonly Guid _number = new Guid("814ba811-e651-4d5a-ba7d-29123a4e353a");
		static readonly Guid _numerationType = new Guid("d67567ad-44d9-4426-8847-5f3a98a87675");

		/// <summary>
		/// Field keys of the tolerance reference group, passed straight to the query builders'
		/// AddField, AddOrder and Where terms.
		/// </summary>
		enum ToleranceFields
		{
			Posadka,
			Kvalitet,
			IsUpperCase,
			DimensionLow,
			DimensionHigh,
			ToleranceLow,
			ToleranceHigh,
			Group,
		}

		public TechnologyGateway(DatabaseGateway database, ClientSessionData session)
		: base(database, session)
		{
		}

		public TechnologyGateway(Gateway gateway)
		: base(gateway)
		{
		}


		/// <summary>
		/// Returns the (object id, new number) pairs that were written; a zero step or no ids write
		/// nothing. One id takes the single-process path, while several ids take the grouped path,
		/// where each process is numbered from first on its own.
		/// </summary>
		public List<KeyValuePair<int, string>> UpdateOperationNumbers(List<int> processIds, int first, int step, int length)
		{
			if (step == 0)
				return new List<KeyValuePair<int, string>>();

			if (processIds.IsNullOrEmpty())
				return new List<KeyValuePair<int, string>>();

			if (processIds.Count == 1)
				return UpdateOperationNumbers(processIds[0], first, step, length);

			return UpdateOperationNumbersCore(processIds, first, step, length);
		}

		/// <summary>
		/// Numbers every eligible operation under one process in tree order as a single sequence,
		/// within one database session.
		/// </summary>
		public List<KeyValuePair<int, string>> UpdateOperationNumbers(int processId, int first, int step, int length)
		{
			if (step == 0)
				return new List<KeyValuePair<int, string>>();

			using (new DatabaseSession(Database))
			{
				var (select, parametersGroup, numberParameter) = CreateOperationNumbersQuery(
					new List<int>{processId});

				return UpdateNumbers(select, first, step, length, parametersGroup, numberParameter);
			}
		}


		/// <summary>
		/// Builds the tree query with the starting process id carried on every row, then numbers
		/// the rows grouped by that id.
		/// </summary>
		List<KeyValuePair<int, string>> UpdateOperationNumbersCore(List<int> processIds, int first, int step, int length)
		{
			using (new DatabaseSession(Database))
			{
				var (select, parametersGroup, numberParameter) = CreateOperationNumbersQuery(processIds, true);

				return MultipleUpdateNumbers(select, first, step, length, parametersGroup, numberParameter);
			}
		}

		(SelectQueryBuilder select, ParameterGroup parametersGroup, ParameterInfo numberParameter) CreateOperationNumbersQuery(
			List<int> processIds,
			bool withParent = false)
		{
			// Returns the select, the numeration group and its number parameter; the numbering
			// methods read the columns as object id, number, object state id, version state id
			// and, with withParent, the starting process id.
			var gateway = new ParameterGroupsGateway(this);

			var processesParametersGroup = gateway.GetParameterGroup(SystemParameterGroups.TechnologicalProcesses, true);
			var parametersGroup = gateway.GetParameterGroup(_numerationGroup, true, true, true, true);
			var numberParameter = parametersGroup.Parameters.Find(_number);
			var typeParameter = parametersGroup.Parameters.Find(_numerationType);

			var classesGateway = new ClassesGateway(this);
			var classIds = classesGateway.GetClassTree(new GuidKey(_operationClass), processesParametersGroup.Key.Id);
			var groupClassIds = classesGateway.GetClassTree(new GuidKey(_operationGroupClass), processesParametersGroup.Key.Id);
			// Operations are the rows that get numbers; operation group classes are added so the
			// recursion can descend through groups to reach nested operations.
			groupClassIds.AddRange(classIds);

			// TPTree is a recursive CTE holding each node's primary key, object id, a textual sort
			// path and, with withParent, the id of the process it descends from.
			var select = SelectQueryBuilder.Create(Table("TPTree", "tree"), Database);
			select.RecursiveQuery = new CTEQueryBuilder(Table("TPTree"), select);
			select.RecursiveQuery.AddField(Field("PK"));
			select.RecursiveQuery.AddField(Field("ID"));
			select.RecursiveQuery.AddField(Field("ORDER"));

			if (withParent)
				select.RecursiveQuery.AddField(Field("PARENT"));

			// Anchor rows are the requested processes themselves, limited to version type 1 and
			// object state 0, with an empty sort path and, with withParent, their own id as the
			// starting process.
			var firstQuery = select.RecursiveQuery.RecursiveUnion.AddSelect(processesParametersGroup);
			firstQuery.AddField(SystemFields.PrimaryKey);
			firstQuery.AddField(SystemFields.ObjectId);
			firstQuery.AddField(SysFunc.CastToString((string)Database.Escape(string.Empty)));

			if (withParent)
				firstQuery.AddField(SystemFields.ObjectId);

			firstQuery.Where.AddOneOfTerm(SystemFields.ObjectId, processIds);
			firstQuery.Where.AddTerm(SystemFields.VersionType, "=", 1);
			firstQuery.Where.AddTerm(SystemFields.ObjectState, "=", 0);

			var secondQuery = select.RecursiveQuery.RecursiveUnion.AddSelect(processesParametersGroup, "child");
			secondQuery.AddTemporaryTableJoin("TPTree", "parent", JoinType.Inner)
				.On.AddTerm("parent", "ID", "=", "child", SystemFields.ParentObjectId);
			secondQuery.AddField("child", SystemFields.PrimaryKey);
			secondQuery.AddField("child", SystemFields.ObjectId);
			// Each child's path extends its parent's with "/" and its Order plus 100000, so for
			// orders 0 to 899999 every segment has six digits and text order matches numeric
			// order: orders 5 and 12 give "100005" and "100012" and sort correctly, whereas "5"
			// would sort after "12".
			var order = SysFunc.Concat(
				Field("parent", "ORDER"),
				(string)Database.Escape("/"),
				SysFunc.CastToString($"({Field("child", SystemFields.Order)} + 100000)"));

			secondQuery.AddField(order);

			// The starting process id is copied down unchanged, so every descendant keeps the
			// process it belongs to.
			if (withParent)
				secondQuery.AddField(Field("parent", "PARENT"));

			secondQuery.Where.AddTerm("child", SystemFields.VersionType, "=", 1);
			secondQuery.Where.AddTerm("child", SystemFields.ObjectState, "=", 0);
			// Only operations and operation groups are followed; children of other classes end the
			// descent.
			secondQuery.Where.AddOneOfTerm("child", SystemFields.ClassId, groupClassIds);


			// The tree is joined back to the process rows and left-joined to the numeration group
			// on object, object state and version state ids, so rows without a numeration record
			// still appear with a null number.
			select.AddJoin(processesParametersGroup, "o", JoinType.Inner).On.AddTerm(
				"o", SystemFields.PrimaryKey, "=", "tree", "PK");

			var join = select.AddJoin(parametersGroup, "op", JoinType.LeftOuter);
			join.On.AddTerm("op", SystemFields.ObjectId, "=", "o", SystemFields.ObjectId);
			join.On.AddTerm("op", SystemFields.ObjectStateId, "=", "o", SystemFields.ObjectStateId);
			join.On.AddTerm("op", SystemFields.VersionStateId, "=", "o", SystemFields.VersionStateId);

			select.AddField(Field("o", SystemFields.ObjectId));
			select.AddField(Field("op", numberParameter));
			select.AddField(Field("o", SystemFields.ObjectStateId));
			select.AddField(Field("o", SystemFields.VersionStateId));

			if (withParent)
				select.AddField(Field("tree", "PARENT"));

			// Operation groups drop out here, leaving only operations; rows whose numeration type
			// is anything but 0 are excluded, and a missing record counts as 0.
			select.Where.AddOneOfTerm("o", SystemFields.ClassId, classIds);
			select.Where.AddTerm(SysFunc.IsNull(Field("op", typeParameter), "0"), "=", 0);

			// Path order is the order in which numbers are handed out.
			select.AddOrder("tree", "ORDER");

			return (select, parametersGroup, numberParameter);
		}


		/// <summary>
		/// Same guards as UpdateOperationNumbers; with several ids, each operation is numbered
		/// separately, starting again from first.
		/// </summary>
		public List<KeyValuePair<int, string>> UpdateStepNumbers(List<int> operationIds, int first, int step, int length)
		{
			if (step == 0)
				return new List<KeyValuePair<int, string>>();

			if (operationIds.IsNullOrEmpty())
				return new List<KeyValuePair<int, string>>();

			if (operationIds.Count == 1)
				return UpdateStepNumbers(operationIds[0], first, step, length);

			return UpdateStepNumbersCore(operationIds, first, step, length);
		}

		/// <summary>
		/// Numbers the eligible steps directly under one operation, in their Order, within one
		/// database session.
		/// </summary>
		public List<KeyValuePair<int, string>> UpdateStepNumbers(int operationId, int first, int step, int length)
		{
			if (step == 0)
				return new List<KeyValuePair<int, string>>();

			using (new DatabaseSession(Database))
			{
				var (select, parametersGroup, numberParameter) = CreateStepNumbersQuery(
					new List<int>{operationId});

				return UpdateNumbers(select, first, step, length, parametersGroup, numberParameter);
			}
		}


		/// <summary>
		/// Each operation gets its own session, query and write; the returned pairs are
		/// concatenated in input order.
		/// </summary>
		List<KeyValuePair<int, string>> UpdateStepNumbersCore(List<int> operationIds, int first, int step, int length)
		{
			List<KeyValuePair<int, string>> result = new List<KeyValuePair<int, string>>();

			foreach (int id in operationIds)
			{
				result.AddRange(UpdateStepNumbers(id, first, step, length));
			}

			return result;
		}

		(SelectQueryBuilder select, ParameterGroup parametersGroup, ParameterInfo numberParameter) CreateStepNumbersQuery(
			List<int> operationIds)
		{
			// Steps are read from the same technological-process group as operations, and the
			// select returns its columns in the order UpdateNumbers reads them.
			var gateway = new ParameterGroupsGateway(this);

			var operationsParametersGroup = gateway.GetParameterGroup(SystemParameterGroups.TechnologicalProcesses, true);
			var parametersGroup = gateway.GetParameterGroup(_numerationGroup, true, true, true, true);
			var numberParameter = parametersGroup.Parameters.Find(_number);
			var typeParameter = parametersGroup.Parameters.Find(_numerationType);

			var classesGateway = new ClassesGateway(this);
			var stepsClassIds = classesGateway.GetClassTree(new GuidKey(_stepClass), operationsParametersGroup.Key.Id);

			var select = SelectQueryBuilder.Create(operationsParametersGroup, "s", Database);

			var join = select.AddJoin(parametersGroup, "sp", JoinType.LeftOuter);
			join.On.AddTerm("sp", SystemFields.ObjectId, "=", "s", SystemFields.ObjectId);
			join.On.AddTerm("sp", SystemFields.ObjectStateId, "=", "s", SystemFields.ObjectStateId);
			join.On.AddTerm("sp", SystemFields.VersionStateId, "=", "s", SystemFields.VersionStateId);

			select.AddField(Field("s", SystemFields.ObjectId));
			select.AddField(Field("sp", numberParameter));
			select.AddField(Field("s", SystemFields.ObjectStateId));
			select.AddField(Field("s", SystemFields.VersionStateId));

			// Only direct children of the given operations are taken, with the same version, state
			// and numeration-type filters as the operation query.
			select.Where.AddOneOfTerm("s", SystemFields.ParentObjectId, operationIds);
			select.Where.AddOneOfTerm("s", SystemFields.ClassId, stepsClassIds);
			select.Where.AddTerm("s", SystemFields.VersionType, "=", 1);
			select.Where.AddTerm("s", SystemFields.ObjectState, "=", 0);
			select.Where.AddTerm(SysFunc.IsNull(Field("sp", typeParameter), "0"), "=", 0);

			select.AddOrder("s", SystemFields.Order);

			return (select, parametersGroup, numberParameter);
		}

		List<KeyValuePair<int, string>> UpdateNumbers(
			SelectQueryBuilder select,
			int first,
			int step,
			int length,
			ParameterGroup parametersGroup,
			ParameterInfo numberParameter)
		{
			// A length of zero or below means automatic width: the longest number written in this
			// call.
			bool autoLength = length <= 0;
			int n = first;

			var result = new List<KeyValuePair<int, string>>();
			var queryOptions = new List<bool>();

			InsertQueryBuilder insertQuery = null;
			bool canCreatePrimaryKeyValueOnInsert = false;

			UpdateQueryBuilder updateQuery = null;

			// Rows are consumed in query order, and n advances by step for every row, including
			// rows whose number is already right.
			using (var reader = select.ExecuteReader())
			{
				while (reader.Read())
				{
					int id = reader.GetInt32(0);
					string number = reader.IsDBNull(1) ? null : reader.GetString(1);
					int version = reader.GetInt32(2);
					int clientView = reader.GetInt32(3);

					PrepareNumber(id, number, version, clientView,
						ref n, first, step, ref length,
						parametersGroup, numberParameter, autoLength,
						ref insertQuery, ref canCreatePrimaryKeyValueOnInsert, ref updateQuery,
						result, queryOptions);
				}
			}

			// If no number differs, no builder was created and nothing is executed.
			if (result.Count == 0)
				return result;

			// Padding waits until all rows are seen because the automatic width is only known
			// then.
			SetNumber(length, numberParameter, insertQuery, updateQuery, result, queryOptions);
			Execute(insertQuery, updateQuery);

			return result;
		}

		List<KeyValuePair<int, string>> MultipleUpdateNumbers(
			SelectQueryBuilder select,
			int first,
			int step,
			int length,
			ParameterGroup parametersGroup,
			ParameterInfo numberParameter)
		{
			// Like UpdateNumbers, but rows are grouped by the starting process id in column 4 and
			// each group restarts the counter at first; all groups share one insert builder and
			// one update builder, which are executed once at the end.
			bool autoLength = length <= 0;

			var rows = new Dictionary<int, List<(int, string, int, int)>>();

			using (var reader = select.ExecuteReader())
			{
				while (reader.Read())
				{
					int id = reader.GetInt32(0);
					string number = reader.IsDBNull(1) ? null : reader.GetString(1);
					int version = reader.GetInt32(2);
					int clientView = reader.GetInt32(3);
					int parent = reader.GetInt32(4);

					if (!rows.TryGetValue(parent, out var children))
					{
						rows.Add(parent, children = new List<(int, string, int, int)>());
					}

					children.Add((id, number, version, clientView));
				}
			}

			if (rows.Count == 0)
				return new List<KeyValuePair<int, string>>();

			var result = new List<KeyValuePair<int, string>>(
				rows.Sum(p => p.Value.Count));

			InsertQueryBuilder insertQuery = null;
			bool canCreatePrimaryKeyValueOnInsert = false;

			UpdateQueryBuilder updateQuery = null;

			foreach (var children in rows.Values)
			{
				int n = first;

				var partialResult = new List<KeyValuePair<int, string>>(children.Count);
				var queryOptions = new List<bool>(children.Count);

				foreach (var (id, number, version, clientView) in children)
				{
					PrepareNumber(id, number, version, clientView,
						ref n, first, step, ref length,
						parametersGroup, numberParameter, autoLength,
						ref insertQuery, ref canCreatePrimaryKeyValueOnInsert, ref updateQuery,
						partialResult, queryOptions);
				}

				// length is passed by reference across groups, so with automatic width a group is
				// padded to the widest number written in it or in any group handled before it.
				SetNumber(length, numberParameter, insertQuery, updateQuery, partialResult, queryOptions);
				result.AddRange(partialResult);
			}

			Execute(insertQuery, updateQuery);

			return result;
		}

		void PrepareNumber(
			int id, string number, int version, int clientView,
			ref int n, int first, int step, ref int length,
			ParameterGroup parametersGroup, ParameterInfo numberParameter, bool autoLength,
			ref InsertQueryBuilder insertQuery, ref bool canCreatePrimaryKeyValueOnInsert, ref UpdateQueryBuilder updateQuery,
			List<KeyValuePair<int, string>> result, List<bool> queryOptions)
		{
			// -1 marks a null or empty stored number, so the row is always rewritten unless n is
			// -1.
			int nFromParameter = -1;

			// Leading zeros are trimmed before parsing, so "007" reads as 7; text that does not
			// parse, including all-zero text that trims to empty, counts as 0.
			if (!String.IsNullOrEmpty(number) && !Int32.TryParse(number.TrimStart('0'), out nFromParameter))
			{
				if (number.Length > 0)
					nFromParameter = 0;
				else
					return;
			}

			// Rows are queued only when the stored value differs numerically from the counter, so
			// a number differing only in zero padding is left alone. Example: first 10, step 10,
			// stored "10", null, "25": the first row is skipped, the second is queued as an insert
			// with 20, the third as an update with 30.
			if (nFromParameter != n)
			{
				bool isNullNumber = number == null;

				// No stored number means there is no numeration record yet, so a new one is
				// inserted with the object's ids and version type 1; otherwise the existing record
				// is updated, matched by object id.
				if (isNullNumber)
				{
					if (insertQuery == null)
						insertQuery = CreateInsertQuery(parametersGroup, ref canCreatePrimaryKeyValueOnInsert, result);

					// A primary key is generated in the insert only when CanCreatePrimaryKeyValue
					// allowed it for this group.
					if (canCreatePrimaryKeyValueOnInsert)
					{
						insertQuery.CreatePrimaryKeyValue(parametersGroup.TableName, SystemFields.PrimaryKey);
					}

					insertQuery.SetFieldValue(SystemFields.ObjectId, id);
					insertQuery.SetFieldValue(SystemFields.ObjectStateId, version);
					insertQuery.SetFieldValue(SystemFields.VersionStateId, clientView);
					insertQuery.SetFieldValue(SystemFields.VersionType, 1);
				}
				else
				{
					if (updateQuery == null)
						updateQuery = CreateUpdateQuery(parametersGroup, result);

					updateQuery.SetFieldValue(SystemFields.ObjectId, id);
				}

				// result and queryOptions stay index-aligned; SetNumber uses the flag to route
				// each number to the insert builder or the update builder.
				number = n.ToString();
				result.Add(new KeyValuePair<int, string>(id, number));
				queryOptions.Add(isNullNumber);

				// With automatic width, the width grows to the longest number queued so far, e.g.
				// to 3 once 100 is reached.
				if (autoLength && length < number.Length)
					length = number.Length;
			}

			// The counter advances for every row, whether written or not.
			n = n + step;
		}


		/// <summary>
		/// Created on the first insert only; it also sets the by-ref flag that decides whether each
		/// inserted row gets a generated primary key.
		/// </summary>
		private InsertQueryBuilder CreateInsertQuery(ParameterGroup parametersGroup, ref bool canCreatePrimaryKeyValueOnInsert,
			List<KeyValuePair<int, string>> result)
		{
			var insertQuery = InsertQueryBuilder.Create(parametersGroup, Database);
			insertQuery.UseMultipleOptions(result.Capacity);

			canCreatePrimaryKeyValueOnInsert = CanCreatePrimaryKeyValue(parametersGroup, insertQuery);

			return insertQuery;
		}

		/// <summary>
		/// Builds a multi-row update that matches numeration group rows by object id against a data
		/// table aliased u_ plus the group alias, limited to version type 1.
		/// </summary>
		UpdateQueryBuilder CreateUpdateQuery(ParameterGroup parametersGroup,
			List<KeyValuePair<int, string>> result)
		{
			string alias = Alias(parametersGroup);
			string dataAlias = $"u_{alias}";

			var updateQuery = UpdateQueryBuilder.Create(parametersGroup, Database);
			updateQuery.TableAlias = Field(alias);

			updateQuery.UseMultipleOptions(result.Capacity);
			updateQuery.MultipleOptions.DataTableAlias = dataAlias;
			updateQuery.MultipleOptions.AddUpdateOnField(SystemFields.ObjectId);

			updateQuery.WithTerm(SystemFields.VersionType, "=", 1);

			return updateQuery;
		}

		/// <summary>
		/// Pads each queued number to length, stores the padded text back into result, and sets it
		/// as the number parameter on the builder chosen by the matching flag, in the same order
		/// the row ids were set.
		/// </summary>
		static void SetNumber(int length, ParameterInfo numberParameter,
			InsertQueryBuilder insertQuery,
			UpdateQueryBuilder updateQuery,
			List<KeyValuePair<int, string>> result,
			List<bool> queryOptions)
		{
			for (int i = 0; i < result.Count; i++)
			{
				PadNumber(result, i, length, out var number);

				var query = queryOptions[i] ? (FieldValuesQueryBuilder)insertQuery : updateQuery;
				query.SetFieldValue(numberParameter, query.Escape(number));
			}
		}

		/// <summary>
		/// Writes the zero-padded value back into result, so callers receive the stored text;
		/// numbers already at or beyond length stay as they are. Example: "7" with length 3 becomes
		/// "007", while "1234" is unchanged.
		/// </summary>
		static void PadNumber(List<KeyValuePair<int, string>> result, int i, int length, out string number)
		{
			number = result[i].Value;

			if (number.Length >= length)
				return;

			int id = result[i].Key;
			result[i] = new KeyValuePair<int, string>(id, number = number.PadLeft(length, '0'));
		}

		/// <summary>
		/// When both builders exist they run together in one batch named UpdateTPNumbers; otherwise
		/// whichever exists runs alone, and with neither, nothing is sent.
		/// </summary>
		void Execute(InsertQueryBuilder insertQuery, UpdateQueryBuilder updateQuery)
		{
			bool hasInsert = insertQuery != null;
			bool hasUpdate = updateQuery != null;

			if (hasInsert && hasUpdate)
			{
				var batch = new Batch(Database);
				batch.AddQuery(insertQuery);
				batch.AddQuery(updateQuery);
				batch.Execute("UpdateTPNumbers");
			}
			else if (hasInsert)
				insertQuery.ExecuteNonQuery();
			else if (hasUpdate)
				updateQuery.ExecuteNonQuery();
		}


		/// <summary>
		/// Returns the distinct Posadka values of one tolerance group, ordered by IsUpperCase and
		/// then Posadka, with nulls skipped. Because IsUpperCase is part of the distinct row, a
		/// Posadka value stored with both flag values is returned twice. A missing reference group
		/// gives an empty list.
		/// </summary>
		public List<string> GetToleranceLetters(int group)
		{
			var result = new List<string>();
			var gateway = new ParameterGroupsGateway(this);

			var parametersGroup = gateway.GetParameterGroup(_toleranceReference, true);

			if (parametersGroup == null)
				return result;

			using (new DatabaseSession(Database))
			{
				var select = SelectQueryBuilder.Create(parametersGroup, Database);
				select.AddField(ToleranceFields.Posadka);
				select.AddField(ToleranceFields.IsUpperCase);

				select.Distinct = true;

				select.AddOrder(ToleranceFields.IsUpperCase);
				select.AddOrder(ToleranceFields.Posadka);

				select.Where.AddTerm(ToleranceFields.Group, "=", group);

				using (var reader = select.ExecuteReader())
				{
					while (reader.Read())
					{
						if (!reader.IsDBNull(0))
						{
							result.Add(reader.GetString(0));
						}
					}
				}
			}

			return result;
		}

		/// <summary>
		/// Distinct Kvalitet values of one group in ascending order, with nulls skipped; the list
		/// is empty when the reference group is missing.
		/// </summary>
		public List<int> GetToleranceDigits(int group)
		{
			var result = new List<int>();
			var gateway = new ParameterGroupsGateway(this);

			var parametersGroup = gateway.GetParameterGroup(_toleranceReference, true);

			if (parametersGroup == null)
				return result;

			using (new DatabaseSession(Database))
			{
				var select = SelectQueryBuilder.Create(parametersGroup, Database);
				select.AddField(ToleranceFields.Kvalitet);

				select.Distinct = true;

				select.AddOrder(ToleranceFields.Kvalitet);

				select.Where.AddTerm(ToleranceFields.Group, "=", group);

				using (var reader = select.ExecuteReader())
				{
					while (reader.Read())
					{
						if (!reader.IsDBNull(0))
						{
							result.Add(reader.GetInt32(0));
						}
					}
				}
			}

			return result;
		}

		/// <summary>
		/// Returns the Kvalitet values available for one letter and dimension. A missing reference
		/// group, a dimension of 0 or less, or an empty letter give an empty list.
		/// </summary>
		public List<int> GetToleranceDigits(double dimension, string letter, int group)
		{
			var result = new List<int>();
			var gateway = new ParameterGroupsGateway(this);

			var parametersGroup = gateway.GetParameterGroup(_toleranceReference, true);

			if (parametersGroup == null || dimension <= 0 || letter.Length < 1)
				return result;

			using (new DatabaseSession(Database))
			{
				System.Data.Common.DbDataReader reader = null;

				try
				{
					var select = SelectQueryBuilder.Create(parametersGroup, Database);
					select.AddField(ToleranceFields.Kvalitet);

					select.Distinct = true;

					select.Where.AddTerm(ToleranceFields.Posadka, "=", select.Escape(letter));
					// The case of the letter's first character picks the IsUpperCase side:
					// uppercase asks for rows where it is not false, lowercase for rows where it
					// is false, so "H" and "h" select different rows.
					select.Where.AddTerm(ToleranceFields.IsUpperCase, Char.IsUpper(letter[0]) ? "<>" : "=", ValuesToEscapedConverter.EscapeBool(select, false));
					// The dimension must be above DimensionLow and at or below DimensionHigh: for
					// a range of 3 to 6, a dimension of 3 is excluded and 6 is included.
					select.Where.AddTerm(ToleranceFields.DimensionLow, "<", select.Escape(dimension));
					select.Where.AddTerm(ToleranceFields.DimensionHigh, ">=", select.Escape(dimension));
					select.Where.AddTerm(ToleranceFields.Group, "=", group);

					select.AddOrder(ToleranceFields.Kvalitet);

					reader = select.ExecuteReader();

					while (reader.Read())
					{
						if (!reader.IsDBNull(0))
						{
							result.Add(reader.GetInt32(0));
						}
					}
				}
				finally
				{
					// The reader is closed even if the query or a read throws.
					if (reader != null)
						reader.Close();
				}
			}

			return result;
		}

		/// <summary>
		/// Returns the deviations for one letter, Kvalitet value and dimension, using the same
		/// letter-case and range rules as GetToleranceDigits and taking the first matching row.
		/// Invalid input, a missing group or no matching row return the Tolerance as newly
		/// constructed.
		/// </summary>
		public Tolerance GetTolerance(double dimension, string letter, int digit, int group)
		{
			var result = new Tolerance();
			var gateway = new ParameterGroupsGateway(this);

			var parametersGroup = gateway.GetParameterGroup(_toleranceReference, true);

			if (parametersGroup == null || dimension <= 0 || letter.Length < 1 || digit <= 0)
				return result;

			using (new DatabaseSession(Database))
			{
				var select = SelectQueryBuilder.Create(parametersGroup, Database);
				select.AddField(ToleranceFields.ToleranceLow);
				select.AddField(ToleranceFields.ToleranceHigh);

				select.Where.AddTerm(ToleranceFields.Posadka, "=", select.Escape(letter));
				select.Where.AddTerm(ToleranceFields.IsUpperCase, Char.IsUpper(letter[0]) ? "<>" : "=", ValuesToEscapedConverter.EscapeBool(select, false));
				select.Where.AddTerm(ToleranceFields.Kvalitet, "=", digit);
				select.Where.AddTerm(ToleranceFields.DimensionLow, "<", select.Escape(dimension));
				select.Where.AddTerm(ToleranceFields.DimensionHigh, ">=", select.Escape(dimension));
				select.Where.AddTerm(ToleranceFields.Group, "=", group);

				select.Top = 1;

				using (var reader = select.ExecuteReader())
				{
					if (reader.Read())
					{
						if (!reader.IsDBNull(0))
						{
							// Stored integers are divided by 1000, so 25 becomes 0.025 and -12
							// becomes -0.012; a null leaves that deviation unset.
							result.DeviationLow = reader.GetInt32(0) / 1000.0;
						}

						if (!reader.IsDBNull(1))
						{
							result.DeviationHigh = reader.GetInt32(1) / 1000.0;
						}
					}
				}
			}

			return result;
		}
	}
}
