/*
 * Migrates product option data from option rows kept under product classifiers into the link-based
 * model of option sets, project options and project option values, as one setup action. Run first
 * gathers every parameter group and parameter involved into one shared OptionMigrationData
 * context. It then fills in blank codes, denotations and names in place, and only then starts the
 * migration, so the filled values are the ones copied into new records. The migration loads all
 * live classifiers with their option rows and lifts options found deeper in the tree onto each
 * child of a root classifier. It gives each such classifier an option set, sets the
 * options-management flag, and creates project options and values, finally linking descendant
 * classifiers to the values they use. Many helpers return early or skip a field when a parameter
 * or link group is null.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Data.Search;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.ChangingData;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.Database.Terms;
using SelroLia.DOCs.DatabaseObjects;
using SelroLia.DOCs.DatabaseObjects.Cache.References;
using SelroLia.DOCs.DatabaseObjects.Gateways;
using SelroLia.DOCs.DatabaseObjects.Import;
using SelroLia.DOCs.ServerResources;
using Strings = SelroLia.DOCs.ServerResources.Strings;

namespace SelroLia.DOCs.ServerSetup.Actions
{
	/// <summary>
	/// Setup action whose Run drives the whole conversion. All working data lives in one
	/// OptionMigrationData instance created per run, and the class itself holds only constants and
	/// static readonly values.
	/// </summary>
	public class ConvertDataToNewLinksOptionsAction : SetupAction
	{
		/// <summary>
		/// In-memory copy of one non-deleted classifier row, looked up elsewhere by ObjectId.
		/// Options starts as an empty list and is replaced by the list from AllOptionsData when the
		/// classifier owns option rows. Because that list is shared, appending to Options also
		/// updates AllOptionsData.
		/// </summary>
		private class ClassifierObjectInfo
		{
			public Guid Guid { get; set; }
			/// <summary>
			/// Zero marks a root classifier; MigrateOptionsFromListToNewMechanism treats
			/// classifiers with ParentId 0 as the top level.
			/// </summary>
			public int ParentId { get; set; }
			public int ObjectId { get; set; }
			public string Name { get; set; }
			public string Denotation { get; set; }
			public List<OptionListObjectInfo> Options { get; set; }
		}

		/// <summary>
		/// One option row that hangs under a classifier through its ParentObjectId, combined with
		/// the product option it links to. ObjectId is the option row's id, and OptionObjectGuid is
		/// that row's own Guid, which is also the key of ProductOptionGuidToIdMap. OptionCode,
		/// OptionName and OptionComment stay null unless all three product option parameters were
		/// found.
		/// </summary>
		private class OptionListObjectInfo
		{			
			public int ObjectId { get; set; }
			public string Group { get; set; }
			public bool IsHidden { get; set; }
			public bool IsNotEditable { get; set; }
			public Guid OptionObjectGuid { get; set; }
			public string OptionCode { get; set; }
			public string OptionName { get; set; }
			public string OptionComment { get; set; }
		}

		/// <summary>
		/// Copy of one link row: its master and slave object ids, the client view and changelist
		/// ids with database nulls read as zero, and the raw Context value.
		/// </summary>
		private class OptionLinkInfo
		{
			public int MasterID { get; set; }
			public int SlaveID { get; set; }
			public int AddedClientViewID { get; set; }
			public int DeletedClientViewID { get; set; }
			public int CreatedChangelistID { get; set; }
			public int DeletedChangelistID { get; set; }
			/// <summary>
			/// Kept as the raw value from GetValue, so a database null arrives here as DBNull.Value
			/// rather than null.
			/// </summary>
			public object Context { get; set; }
		}

		/// <summary>
		/// A product option value reached from an option row through the option-to-values link.
		/// OptionLinkInfo is filled only when GetOptionValues is asked for link info or is given a
		/// project option.
		/// </summary>
		private class OptionValueInfo
		{
			public Guid Guid { get; set; }
			public int ObjectId { get; set; }
			public string Code { get; set; }
			public string Name { get; set; }
			public OptionLinkInfo OptionLinkInfo { get; set; }
		}

		/// <summary>
		/// Shared state for one run. The ParameterGroup members are set once in Run. The
		/// ParameterInfo members may be null when a group lacks the parameter, and the methods
		/// reading them test for null first. The dictionaries are filled during the migration and
		/// read by later steps, so they depend on call order: AllOptionsData and
		/// ProductOptionGuidToIdMap come from GetOptionsForClassifiers, and ObjectVersions from
		/// LoadObjectVersions. OptionListIdToProductOptionId grows in both GetOptionsForClassifiers
		/// and AddNewOptionsToParent.
		/// </summary>
		private class OptionMigrationData
		{
			/// <summary>
			/// Option row id to its option-to-product-option link row, filled by GetOptionLinkData.
			/// </summary>
			public Dictionary<int, OptionLinkInfo> OptionLinkData { get; set; } = new Dictionary<int, OptionLinkInfo>();
			public ParameterGroup ProductsClassifierReference { get; set; }
			public ParameterGroup OptionsListReference { get; set; }
			public ParameterGroup ProjectOptionsReference { get; set; }
			public ParameterGroup ProductOptionsReference { get; set; }
			public ParameterGroup OptionsSetReference { get; set; }
			public ParameterGroup ProductOptionsValuesReference { get; set; }
			public ParameterGroup ProjectOptionsValuesReference { get; set; }
			public ParameterGroup OptionsSetProductsClassifierLink { get; set; }
			public ParameterGroup ProjectOptionsProductOptionsLink { get; set; }
			public ParameterGroup ProductsClassifierOptionsToOptionLink { get; set; }
			public ParameterGroup ProjectOptionsToOptionsSetLink { get; set; }
			public ParameterGroup ProjectOptionValueToProductOptionValueLink { get; set; }
			public ParameterGroup ProjectOptionValuesOptionsSetLink { get; set; }
			public ParameterGroup ProjectOptionValuesProjectOptionsLink { get; set; }
			public ParameterGroup ProductsClassifierOptionsToOptionValuesLink { get; set; }
			public ParameterGroup ProductsClassifierProjectOptionValuesLink { get; set; }
			public ParameterInfo ProjectOptionsValuesCodeParameter { get; set; }
			public ParameterInfo ProjectOptionsValuesNameParameter { get; set; }
			public ParameterInfo ProjectOptionsGroupParameter { get; set; }
			public ParameterInfo ProjectOptionsCodeParameter { get; set; }
			public ParameterInfo ProjectOptionsMajorMinorParameter { get; set; }
			public ParameterInfo ProductOptionsNameParameter { get; set; }
			public ParameterInfo ProductOptionsCodeParameter { get; set; }
			public ParameterInfo ProductOptionsCommentParameter { get; set; }
			public ParameterInfo ProductOptionsValuesNameParameter { get; set; }
			public ParameterInfo ProductOptionsValuesCodeParameter { get; set; }
			public ParameterInfo ProductsClassifierDenotationParameter { get; set; }
			public ParameterInfo ProductsClassifierNameParameter { get; set; }
			public ParameterInfo ProductsClassifierOptionsManagementParameter { get; set; }
			public ParameterInfo OptionsSetNameParameter { get; set; }
			public ParameterInfo OptionsSetCommentParameter { get; set; }
			public ParameterInfo ProductsClassifierOptionLinkGroupParameter { get; set; }
			public ParameterInfo ProductOptionsIsHiddenParameter { get; set; }
			public ParameterInfo ProductOptionsIsNotEditableParameter { get; set; }
			/// <summary>
			/// Classifier id to the option rows it owns. These lists are the same instances
			/// attached to ClassifierObjectInfo.Options.
			/// </summary>
			public Dictionary<int, List<OptionListObjectInfo>> AllOptionsData { get; set; } = new Dictionary<int, List<OptionListObjectInfo>>();
			/// <summary>
			/// Keyed by the option row's own Guid, not the product option's Guid, and giving the
			/// linked product option id. Cleared at the start of GetOptionsForClassifiers.
			/// </summary>
			public Dictionary<Guid, int> ProductOptionGuidToIdMap { get; set; } = new Dictionary<Guid, int>();
			/// <summary>
			/// Option row id to product option id, including option rows created by
			/// AddNewOptionsToParent; never cleared during a run.
			/// </summary>
			public Dictionary<int, int> OptionListIdToProductOptionId { get; set; } = new Dictionary<int, int>();
			/// <summary>
			/// Classifier id to its current Version, cached before new option rows are inserted
			/// under that classifier.
			/// </summary>
			public Dictionary<int, int> ObjectVersions { get; set; } = new Dictionary<int, int>();
		}

		/// <summary>
		/// Fixed Guids that identify parameters inside their groups. Run resolves each one through
		/// Parameters?.Find, and the null-conditional call yields null when a group has no
		/// parameter collection.
		/// </summary>
		private static class Parameters
		{
			public static readonly Guid ProductOptionsCode = new Guid("f5ad2563-9d77-42fe-aa3f-988e7ce77e61");
			public static readonly Guid ProductOptionsName = new Guid("a4cc770c-7818-497c-a24a-115823ecb40e");
			public static readonly Guid ProductOptionsComment = new Guid("0bed278b-61a8-4f02-9e75-ad5be2d30af3");
			public static readonly Guid ProductOptionsValuesCode = new Guid("be2b7087-a11f-4d92-8852-92037c90c90f");
			public static readonly Guid ProductOptionsValuesName = new Guid("d9ad0b51-351c-4d16-a455-ca96a9c21d83");
			public static readonly Guid ProductsClassifierDenotation = new Guid("b30dfe93-bf95-43a5-b2d5-acbf057498da");
			public static readonly Guid ProductsClassifierName = new Guid("b15be7f0-42ed-4fbb-9512-818a827c82ab");
			public static readonly Guid ProductsClassifierOptionsManagement = new Guid("a5dbc3a4-eb23-4988-8299-f20c5d33c741");
			public static readonly Guid ProjectOptionsGroup = new Guid("c68c0d34-ebfd-4fdc-8265-ed36e5141edd");
			public static readonly Guid ProjectOptionsCode = new Guid("ba630b1b-5c69-4877-9964-ba17c0471b82");
			public static readonly Guid ProjectOptionsMajorMinor = new Guid("11614735-c03a-4861-bd34-d3e8c3aef4de");
			public static readonly Guid ProjectOptionsValuesCode = new Guid("dbe0a164-fc38-4c4a-a664-ffb85df351de");
			public static readonly Guid ProjectOptionsValuesName = new Guid("c9e90a36-ee33-47b1-85d0-bf82f3bc3e05");
			public static readonly Guid ProductsClassifierOptionLinkGroup = new Guid("c7dbb8f5-d9d7-46f5-b4bb-5d630c8bc4c4");
			public static readonly Guid ProductOptionsIsNotEditable = new Guid("6948e260-0ba9-43d2-9ae8-35137f1878e0");
			public static readonly Guid ProductOptionsIsHidden = new Guid("1f8725dc-24e0-42fe-ba94-b8a6afdbab37");
			public static readonly Guid OptionsSetName = new Guid("f6ce42e7-2b50-444f-8cd9-06a3231e8715");
			public static readonly Guid OptionsSetComment = new Guid("b44b636d-f120-45ac-9076-48f9057805d3");
			public static readonly Guid RevisionNamingRulesFirstRevisionName = new Guid("586bd370-ee5a-49de-a588-9a878138ca5b");
		}

		/// <summary>
		/// Maps a pair of classifier id and project option id to the product option value ids that
		/// have already produced a project option value for that pair. CreateProjectOptionValues
		/// uses it so it writes each value only once. MigrateOptionsFromListToNewMechanism creates
		/// a fresh instance for each classifier it converts.
		/// </summary>
		public class ProcessedProjectValueLinksDictionary : Dictionary<(int ClassifierId, int ProjectOptionId), HashSet<int>>
		{
			public ProcessedProjectValueLinksDictionary() : base(_defaultCapacity)
			{
			}
		}

		/// <summary>
		/// Guid of the workflow stage that new option sets are placed in.
		/// CreateNewOptionSetForObject resolves it to an id through SchemeStageGateway and uses 1
		/// when that gives 0.
		/// </summary>
		private static readonly Guid _approvedStageGuid = new Guid("a5ea2e1c-d441-42fd-8f92-49840351d6c1");
		
		/// <summary>
		/// Initial capacity hint for the working collections and for
		/// ProcessedProjectValueLinksDictionary; it does not limit how many items they hold.
		/// </summary>
		private const int _defaultCapacity = 100;

		/// <summary>
		/// The order of steps matters. Codes are generated from names, and classifier names and
		/// denotations are completed, before the migration reads them. This is needed because
		/// GetOptionsForClassifiers copies option codes into new project options, and
		/// CreateNewOptionSetForObject copies classifier names and denotations into option sets.
		/// </summary>
		protected override void Run(DatabaseSession session)
		{
			// One gateway serves all group lookups and is passed on to the helpers that create
			// records.
			var gateway = new ParameterGroupsGateway( Database, DefaultSession );

			// Every reference and link group the migration touches is fetched once here and
			// carried in the context for the rest of the run.
			var context = new OptionMigrationData
			{
				ProductsClassifierReference						= gateway.GetParameterGroup( SystemParameterGroups.ProductsClassifier, true, true, true, true ),
				OptionsListReference									= gateway.GetParameterGroup( SystemParameterGroups.ProductsClassifierOptions, true, true, true, true ),
				ProjectOptionsReference								= gateway.GetParameterGroup( SystemParameterGroups.ProjectOptions, true, true, true, true ),
				ProductOptionsReference								= gateway.GetParameterGroup( SystemParameterGroups.ProductOptions, true, true, true, true ),
				OptionsSetReference										= gateway.GetParameterGroup( SystemParameterGroups.OptionsSet, true, true, true, true ),
				ProductOptionsValuesReference						= gateway.GetParameterGroup( SystemParameterGroups.ProductOptionValues, true, true, true, true ),
				ProjectOptionsValuesReference						= gateway.GetParameterGroup( SystemParameterGroups.ProjectOptionValues, true, true, true, true ),
				OptionsSetProductsClassifierLink					= gateway.GetParameterGroup( SystemParameterGroups.OptionsSetProductsClassifierLink, true, true, true, true ),
				ProjectOptionsProductOptionsLink					= gateway.GetParameterGroup( SystemParameterGroups.ProjectOptionsProductOptionsLink, true, true, true, true ),
				ProductsClassifierOptionsToOptionLink			= gateway.GetParameterGroup( SystemParameterGroups.ProductsClassifierOptionsToOptionLink, true, true, true, true ),
				ProjectOptionsToOptionsSetLink						= gateway.GetParameterGroup( SystemParameterGroups.ProjectOptionsToOptionsSetLink, true, true, true, true ),
				ProjectOptionValueToProductOptionValueLink		= gateway.GetParameterGroup( SystemParameterGroups.ProjectOptionValueToProductOptionValueLink, true, true, true, true ),
				ProjectOptionValuesOptionsSetLink					= gateway.GetParameterGroup( SystemParameterGroups.ProjectOptionValuesOptionsSetLink, true, true, true, true ),
				ProjectOptionValuesProjectOptionsLink				= gateway.GetParameterGroup( SystemParameterGroups.ProjectOptionValuesProjectOptionsLink, true, true, true, true ),
				ProductsClassifierOptionsToOptionValuesLink		= gateway.GetParameterGroup( SystemParameterGroups.ProductsClassifierOptionsToOptionValuesLink, true, true, true, true ),
				ProductsClassifierProjectOptionValuesLink		   = gateway.GetParameterGroup( SystemParameterGroups.ProductsClassifierToProjectOptionValuesLink, true, true, true, true )
			};

			// Each parameter is resolved by Guid within its own group. A null result makes the
			// dependent step skip that field or return early.
			context.ProjectOptionsValuesCodeParameter			= context.ProjectOptionsValuesReference.Parameters?.Find(Parameters.ProjectOptionsValuesCode);
			context.ProjectOptionsGroupParameter					= context.ProjectOptionsReference.Parameters?.Find(Parameters.ProjectOptionsGroup);
			context.ProjectOptionsCodeParameter						= context.ProjectOptionsReference.Parameters?.Find(Parameters.ProjectOptionsCode);
			context.ProjectOptionsMajorMinorParameter				= context.ProjectOptionsReference.Parameters?.Find(Parameters.ProjectOptionsMajorMinor);
			context.ProductOptionsCodeParameter						= context.ProductOptionsReference.Parameters?.Find(Parameters.ProductOptionsCode);
			context.ProductOptionsNameParameter						= context.ProductOptionsReference.Parameters?.Find(Parameters.ProductOptionsName);
			context.ProductOptionsCommentParameter					= context.ProductOptionsReference.Parameters?.Find(Parameters.ProductOptionsComment);
			context.ProductOptionsValuesNameParameter				= context.ProductOptionsValuesReference.Parameters?.Find(Parameters.ProductOptionsValuesName);
			context.ProductOptionsValuesCodeParameter				= context.ProductOptionsValuesReference.Parameters?.Find(Parameters.ProductOptionsValuesCode);
			context.ProductsClassifierNameParameter					= context.ProductsClassifierReference.Parameters?.Find(Parameters.ProductsClassifierName);
			context.ProductsClassifierDenotationParameter			= context.ProductsClassifierReference.Parameters?.Find(Parameters.ProductsClassifierDenotation);
			context.ProductsClassifierOptionsManagementParameter	= context.ProductsClassifierReference.Parameters?.Find(Parameters.ProductsClassifierOptionsManagement);
			context.OptionsSetNameParameter							= context.OptionsSetReference.Parameters?.Find(Parameters.OptionsSetName);
			context.OptionsSetCommentParameter						= context.OptionsSetReference.Parameters?.Find(Parameters.OptionsSetComment);
			context.ProjectOptionsValuesNameParameter				= context.ProjectOptionsValuesReference.Parameters?.Find(Parameters.ProjectOptionsValuesName);
			context.ProjectOptionsValuesCodeParameter				= context.ProjectOptionsValuesReference.Parameters?.Find(Parameters.ProjectOptionsValuesCode);
			// These three are taken from the option list group, not the product options group,
			// because they are stored on each option row.
			context.ProductsClassifierOptionLinkGroupParameter  = context.OptionsListReference.Parameters?.Find(Parameters.ProductsClassifierOptionLinkGroup);
			context.ProductOptionsIsHiddenParameter				= context.OptionsListReference.Parameters?.Find(Parameters.ProductOptionsIsHidden);
			context.ProductOptionsIsNotEditableParameter			= context.OptionsListReference.Parameters?.Find(Parameters.ProductOptionsIsNotEditable);

			// Product options and product option values whose code is blank get a code derived
			// from their name.
			FillCodeFromName(context.ProductOptionsReference, context.ProductOptionsCodeParameter, context.ProductOptionsNameParameter);
			FillCodeFromName(context.ProductOptionsValuesReference, context.ProductOptionsValuesCodeParameter, context.ProductOptionsValuesNameParameter);
			// Classifiers that have only a name or only a denotation get the missing one copied
			// from the other.
			FillProductsClassifierParameters(context);

			MigrateOptionsFromListToNewMechanism(gateway, context);
		}

		/// <summary>
		/// Reads every row of the group in one pass. For each row whose code is empty but whose
		/// name is not, it assigns a code made from the trimmed name. codeCounters remembers codes
		/// seen so far in read order, so repeated names become distinct: three rows named Bolt with
		/// blank codes receive Bolt, Bolt 2 and Bolt 3. Rows are updated only after the reader is
		/// closed.
		/// </summary>
		private void FillCodeFromName(ParameterGroup reference, ParameterInfo codeParameter, ParameterInfo nameParameter)
		{
			if (codeParameter == null || nameParameter == null)
				return;

			var codeCounters = new Dictionary<string, int>();
			var updateData = new Dictionary<Guid, string>(_defaultCapacity);

			using (DbDataReader reader = SelectQueryBuilder.Create(reference, Database).AddField(SystemFields.Guid).AddField(codeParameter).AddField(nameParameter).ExecuteReader())
			{
				while (reader.Read())
				{
					Guid guid = reader.GetGuid(0);
					string existingCode = reader.GetString(1);
					string name = reader.GetString(2);

					// An existing code is recorded so that a later generated code with the same
					// text gets a suffix; recording it resets that code's counter to 1.
					if (!string.IsNullOrEmpty(existingCode))
					{
						codeCounters[existingCode] = 1;
					}
					else if (string.IsNullOrEmpty(existingCode) && !string.IsNullOrEmpty(name))
					{
						string newCode = GenerateUniqueCode(name.Trim(), codeCounters);
						updateData[guid] = newCode;
					}
				}
			}

			// Nothing is written when no row needed a code.
			if (updateData.Count > 0)
				UpdateParameterValues(updateData, reference, codeParameter);
		}

		/// <summary>
		/// Copies the name into an empty denotation and the denotation into an empty name. A row
		/// with both empty or both filled is left alone. For example, name Frame with an empty
		/// denotation becomes denotation Frame and name Frame. Only changed rows are queued, and
		/// they are written in batches after the reader closes.
		/// </summary>
		private void FillProductsClassifierParameters(OptionMigrationData context)
		{
			if (context.ProductsClassifierNameParameter == null || context.ProductsClassifierDenotationParameter == null)
				return;

			var updateData = new Dictionary<Guid, (string Denotation, string Name)>(_defaultCapacity);

			using (DbDataReader reader = SelectQueryBuilder.Create(context.ProductsClassifierReference, Database)
				.AddField(SystemFields.Guid)
				.AddField(context.ProductsClassifierDenotationParameter)
				.AddField(context.ProductsClassifierNameParameter)
				.ExecuteReader())
			{
				while (reader.Read())
				{
					Guid guid = reader.GetGuid(0);
					string denotation = reader.GetString(1);
					string name = reader.GetString(2);

					string newDenotation = denotation;
					string newName = name;

					if (string.IsNullOrEmpty(denotation) && !string.IsNullOrEmpty(name))
					{
						newDenotation = name;
					}

					if (string.IsNullOrEmpty(name) && !string.IsNullOrEmpty(denotation))
					{
						newName = denotation;
					}

					// Сохраняем данные для обновления, только если есть изменения
					if (newDenotation != denotation || newName != name)
					{
						updateData[guid] = (newDenotation, newName);
					}
				}
			}

			if (updateData.Count > 0)
			{
				UpdateClassifierParameters(updateData, context.ProductsClassifierReference, context.ProductsClassifierDenotationParameter, context.ProductsClassifierNameParameter);
			}
		}

		/// <summary>
		/// Writes denotation and name for many classifiers, matching rows by Guid, with one
		/// multi-row update per batch. Batch size is the database's MaxRowsPerInsert, so 250
		/// updates with a limit of 100 produce three statements of 100, 100 and 50 rows. A null
		/// value is written as the parameter's default: the null literal when the parameter is
		/// nullable, otherwise its escaped DefaultValue.
		/// </summary>
		private void UpdateClassifierParameters(Dictionary<Guid, (string Denotation, string Name)> updates, ParameterGroup reference, ParameterInfo denotationParameter, ParameterInfo nameParameter)
		{
			if (updates.IsNullOrEmpty() || denotationParameter == null || nameParameter == null)
				return;

			string denotationField = Field(denotationParameter);
			string nameField = Field(nameParameter);
			
			string mainTableAlias = Field("main");
			string dataTableAlias = Field("u_main");
			
			string nullString = Database.ValuesManager.NullValueString;
			
			string defaultDenotation = denotationParameter.Nullable
				? nullString
				: (string)Database.Escape(denotationParameter.DefaultValue);
			string defaultName = nameParameter.Nullable
				? nullString
				: (string)Database.Escape(nameParameter.DefaultValue);
			
			foreach (IReadOnlyList<KeyValuePair<Guid, (string Denotation, string Name)>> batch in updates.SplitBySegments(Database.Features.MaxRowsPerInsert))
			{
				var updateQuery = UpdateQueryBuilder.Create(reference, Database);
				updateQuery.UseMultipleOptions(batch.Count);
				updateQuery.TableAlias = mainTableAlias;
				updateQuery.MultipleOptions.DataTableAlias = dataTableAlias;
				updateQuery.MultipleOptions.AddField(SystemFields.Guid);
				updateQuery.MultipleOptions.AddField(denotationField);
				updateQuery.MultipleOptions.AddField(nameField);
				updateQuery.MultipleOptions.AddUpdateOnField(SystemFields.Guid);
				// The Guid, denotation and name values are all taken from the same batch in the
				// same order, so row i of each column belongs to the same classifier.
				updateQuery.SetFieldValues(SystemFields.Guid, batch.Select(kvp => updateQuery.Escape(kvp.Key)));
				
				updateQuery.SetFieldValues(denotationField, batch.Select(kvp =>
					kvp.Value.Denotation != null ? (string)updateQuery.Escape(kvp.Value.Denotation) : defaultDenotation));
				updateQuery.SetFieldValues(nameField, batch.Select(kvp =>
					kvp.Value.Name != null ? (string)updateQuery.Escape(kvp.Value.Name) : defaultName));
				
				updateQuery.ExecuteNonQuery();
			}
		}

		/// <summary>
		/// Универсальный метод для пакетного обновления параметров объектов.
		/// </summary>
		private void UpdateParameterValues<T>(Dictionary<Guid, T> updates, ParameterGroup reference, ParameterInfo parameter)
		{
			if (updates.IsNullOrEmpty() || parameter == null)
				return;

			string fieldName = Field(parameter);
			
			foreach ( IReadOnlyList<KeyValuePair<Guid, T>> batch in updates.SplitBySegments( Database.Features.MaxRowsPerInsert ) )
			{
				var updateQuery = CreateBatchUpdateQuery(reference, batch.Count, fieldName);

				updateQuery.SetFieldValues(SystemFields.Guid, batch.Select(kvp => updateQuery.Escape(kvp.Key)));
				
				IEnumerable<object> escapedValues = batch.Select(kvp => updateQuery.Escape(kvp.Value, parameter, true, false, false));
				updateQuery.SetFieldValues(fieldName, escapedValues);
				updateQuery.ExecuteNonQuery();
			}
		}
		
		/// <summary>
		/// Prepares a multi-row update over the group for batchSize rows with two columns, Guid and
		/// the target column, where Guid is the match key. The caller must then supply values for
		/// both columns in the same row order.
		/// </summary>
		private UpdateQueryBuilder CreateBatchUpdateQuery(ParameterGroup reference, int batchSize, string columnName)
		{
			string mainTableAlias = Field("main");
			string dataTableAlias = Field("u_main");
			
			var result = UpdateQueryBuilder.Create(reference, Database);
			result.UseMultipleOptions(batchSize);
			result.TableAlias = mainTableAlias;
			result.MultipleOptions.DataTableAlias = dataTableAlias;
			result.MultipleOptions.AddField(SystemFields.Guid);
			result.MultipleOptions.AddField(columnName);
			result.MultipleOptions.AddUpdateOnField(SystemFields.Guid);
			return result;
		}

		/// <summary>
		/// Loads every non-deleted classifier into a dictionary keyed by object id, each with an
		/// empty Options list ready to be replaced. It returns an empty dictionary when the name or
		/// denotation parameter is missing, and that ends the migration early.
		/// </summary>
		private Dictionary<int, ClassifierObjectInfo> GetAllClassifiersWithDetails(OptionMigrationData context)
		{
			var result = new Dictionary<int, ClassifierObjectInfo>(_defaultCapacity);

			if (context.ProductsClassifierNameParameter == null || context.ProductsClassifierDenotationParameter == null)
				return result;

			using (DbDataReader reader = SelectQueryBuilder.Create(context.ProductsClassifierReference, Database)
				.AddField(SystemFields.Guid)
				.AddField(SystemFields.Id)
				.AddField(SystemFields.ParentId)
				.AddField(context.ProductsClassifierNameParameter)
				.AddField(context.ProductsClassifierDenotationParameter)
				.WithTerm(SystemFields.ObjectDeleted, OperationType.Equal, 0)
				.ExecuteReader())
			{
				while (reader.Read())
				{
					var objectInfo = new ClassifierObjectInfo
					{
						Guid = reader.GetGuid(0),
						ObjectId = reader.GetInt32(1),
						ParentId = reader.GetInt32(2),
						Name = reader.GetString(3),
						Denotation = reader.GetString(4),
						Options = new List<OptionListObjectInfo>()
					};
					result[objectInfo.ObjectId] = objectInfo;
				}
			}

			return result;
		}

		/// <summary>
		/// Top-level driver. It converts the direct children of root classifiers that own option
		/// rows. Their deeper descendants feed options into them and later receive selected-value
		/// links. Options are lifted before option sets and project options are handled, because
		/// the lifted option rows are appended to the same Options lists that the later loops read.
		/// </summary>
		private void MigrateOptionsFromListToNewMechanism(ParameterGroupsGateway gateway, OptionMigrationData context)
		{
			Dictionary<int, ClassifierObjectInfo> allClassifiersDict = GetAllClassifiersWithDetails(context);
			if (allClassifiersDict.Count == 0)
				return;

			List<int> allClassifierIds = allClassifiersDict.Keys.ToList();
			// One query fetches option rows for all classifiers. The resulting lists are attached
			// by reference, so later appends through classifier.Options are also visible in
			// AllOptionsData.
			context.AllOptionsData = GetOptionsForClassifiers(allClassifierIds, context);

			foreach (ClassifierObjectInfo classifier in allClassifiersDict.Values)
			{
				if (context.AllOptionsData.TryGetValue(classifier.ObjectId, out List<OptionListObjectInfo> options))
				{
					classifier.Options = options;
				}
			}

			// Roots are classifiers with ParentId 0. The Where is lazy and is evaluated again by
			// each enumeration.
			IEnumerable<ClassifierObjectInfo> directChildren = allClassifiersDict.Values.Where(c => c.ParentId == 0);
			if (directChildren.IsNullOrEmpty())
				return;

			var allDescendantsWithOptions = new List<ClassifierObjectInfo>();

			// Only one level below each root is collected here, through a separate query per root.
			// A child without option rows is skipped.
			foreach (ClassifierObjectInfo topLevelClassifier in directChildren)
			{
				List<int> children = GetChildClassifierObjects(gateway, topLevelClassifier.ObjectId);
				foreach (int childId in children)
				{
					if (allClassifiersDict.TryGetValue(childId, out ClassifierObjectInfo child) && !child.Options.IsNullOrEmpty())
					{
						allDescendantsWithOptions.Add(child);
					}
				}
			}

			if (allDescendantsWithOptions.IsNullOrEmpty())
				return;

			// Lifts options from all deeper descendants onto each collected classifier and adds
			// the missing option-to-value links.
			AddNewOptionsToParent(allClassifiersDict, allDescendantsWithOptions, context, gateway);

			// Runs after the lift, so the link data also covers option rows created by
			// AddNewOptionsToParent.
			context.OptionLinkData = GetOptionLinkData(context, allDescendantsWithOptions);

			Dictionary<int, int> allOptionSetIds = GetExistingOptionSetIdsForObjects(allDescendantsWithOptions, context.OptionsSetReference, context.OptionsSetProductsClassifierLink);

			var allClassifierGuids = allClassifiersDict.Values.Select(c => c.Guid).ToList();
			var newlyCreatedGuids = new List<Guid>();
			// A classifier without an option set gets a new one. Only successful creations,
			// returning an id above zero, are recorded, so a classifier whose set could not be
			// created is skipped by the project option loop below.
			foreach (ClassifierObjectInfo classifierWithOptions in allDescendantsWithOptions)
			{
				if (!allOptionSetIds.ContainsKey(classifierWithOptions.ObjectId))
				{
					int newOptionSetId = CreateNewOptionSetForObject(gateway, classifierWithOptions, context);
					if (newOptionSetId > 0)
					{
						allOptionSetIds[classifierWithOptions.ObjectId] = newOptionSetId;
						newlyCreatedGuids.Add(classifierWithOptions.Guid);
					}
				}
			}

			// Newly created option sets get the flag set to true. Every other classifier,
			// including ones that already had a set, is set to false.
			IEnumerable<Guid> guidsToDisable = allClassifierGuids.Except(newlyCreatedGuids);

			SetOptionsManagementForClassifiers(newlyCreatedGuids, guidsToDisable, context);

			// Option row ids from all collected classifiers, including lifted rows, are resolved
			// to existing project options in one query.
			var optionListObjectIds = allDescendantsWithOptions.SelectMany(o => o.Options.Select(opt => opt.ObjectId)).ToHashSet();
			Dictionary<int, int> allExistingProjectOptions = GetExistingProjectOptionsForClassifier(gateway, optionListObjectIds, context);

			// Per classifier, maps option row id to existing project option id. An option row
			// missing from the inner map has no project option yet.
			var allExistingOptionValues = new Dictionary<int, Dictionary<int, int>>(_defaultCapacity);
			foreach (ClassifierObjectInfo classifierWithOptions in allDescendantsWithOptions)
			{
				if (!classifierWithOptions.Options.IsNullOrEmpty())
				{
					var optionValuesDict = new Dictionary<int, int>(_defaultCapacity);
					foreach (OptionListObjectInfo option in classifierWithOptions.Options)
					{
						if (allExistingProjectOptions.TryGetValue(option.ObjectId, out int projectOptionId))
						{
							optionValuesDict[option.ObjectId] = projectOptionId;
						}
					}

					allExistingOptionValues[classifierWithOptions.ObjectId] = optionValuesDict;
				}
			}

			// Project options are created only for option rows that lack one, each together with
			// its values and descendant links. One processed-links dictionary is shared by all
			// options of a classifier.
			foreach (ClassifierObjectInfo option in allDescendantsWithOptions)
			{
				if (!option.Options.IsNullOrEmpty() && allOptionSetIds.TryGetValue(option.ObjectId, out int optionSetId))
				{
					// A classifier with no existing project options gets an empty map, so all of
					// its option rows are converted.
					allExistingOptionValues.TryGetValue(option.ObjectId, out Dictionary<int, int> existingOptionValues);
					if (existingOptionValues == null)
						existingOptionValues = new Dictionary<int, int>();

					var processedProjectValueLinks = new ProcessedProjectValueLinksDictionary();

					foreach (OptionListObjectInfo valueInfo in option.Options)
					{
						if (!existingOptionValues.ContainsKey(valueInfo.ObjectId))
						{
							CreateProjectOptionForOptionList(gateway, context, valueInfo, optionSetId, option.ObjectId, processedProjectValueLinks);
						}
					}
				}
			}
		}

		/// <summary>
		/// Depth-first walk with an explicit stack, issuing one child query per visited classifier.
		/// The root itself is not included. Direct children come first in the list, and deeper ones
		/// follow in the order they are popped. For root 1 with children 2 and 3, and 4 under 3,
		/// the walk pushes 2 and 3, pops 3 and adds 4, and the result is 2, 3, 4.
		/// </summary>
		private List<int> GetAllDescendantClassifierObjects(ParameterGroupsGateway gateway, int rootClassifierId)
		{
			var allDescendants = new List<int>();
			var stack = new Stack<int>();
	
			foreach (int childId in GetChildClassifierObjects(gateway, rootClassifierId))
			{
				stack.Push(childId);
				allDescendants.Add(childId);
			}

			while (stack.Count > 0)
			{
				int currentId = stack.Pop();
				foreach (int childId in GetChildClassifierObjects(gateway, currentId))
				{
					stack.Push(childId);
					allDescendants.Add(childId);
				}
			}

			return allDescendants;
		}

		/// <summary>
		/// Reads option rows whose parent is one of the given classifiers, joined to their product
		/// option through the option-to-product-option link, and groups them by parent classifier
		/// id. The inner join to the link drops option rows linked to no product option. The
		/// product option join is inner when code, name and comment are all available; otherwise it
		/// is left outer and only id and Guid are selected. Returns an empty dictionary when the
		/// group, hidden or not-editable parameter is missing.
		/// </summary>
		private Dictionary<int, List<OptionListObjectInfo>> GetOptionsForClassifiers(IEnumerable<int> classifierIds, OptionMigrationData context)
		{
			if (classifierIds.IsNullOrEmpty())
				return new Dictionary<int, List<OptionListObjectInfo>>();

			var result = new Dictionary<int, List<OptionListObjectInfo>>(_defaultCapacity);

			if (context.ProductsClassifierOptionLinkGroupParameter == null || context.ProductOptionsIsHiddenParameter == null || context.ProductOptionsIsNotEditableParameter == null)
				return new Dictionary<int, List<OptionListObjectInfo>>();

			bool loadProductOptionData = context.ProductOptionsCodeParameter != null && context.ProductOptionsNameParameter != null && context.ProductOptionsCommentParameter != null;

			// Clearing the Guid map keeps it matched to this query. OptionListIdToProductOptionId
			// is not cleared here and only grows.
			context.ProductOptionGuidToIdMap.Clear();

			const string sourceTable = "opt";
			const string productOptionTable = "prod";
			const string sourceProductLinkTable = "link";

			// The column order is fixed: 0 parent id, 1 option row Guid, 2 option row id, 3 group,
			// 4 hidden, 5 not editable, 6 product option id, 7 product option Guid, and, with
			// product data, 8 code, 9 name and 10 comment. The reader below depends on these
			// positions.
			SelectQueryBuilder query = SelectQueryBuilder.Create(context.OptionsListReference, sourceTable, Database)
				.AddField(sourceTable, SystemFields.ParentObjectId)
				.AddField(sourceTable, SystemFields.Guid)
				.AddField(sourceTable, SystemFields.Id)
				.AddField(context.ProductsClassifierOptionLinkGroupParameter)
				.AddField(context.ProductOptionsIsHiddenParameter)
				.AddField(context.ProductOptionsIsNotEditableParameter)
				.WithOneOfTerm(sourceTable, SystemFields.ParentObjectId, classifierIds);

			if (loadProductOptionData)
			{
				query.AddField(productOptionTable, SystemFields.Id)
					.AddField(productOptionTable, SystemFields.Guid)
					.AddField(productOptionTable, context.ProductOptionsCodeParameter)
					.AddField(productOptionTable, context.ProductOptionsNameParameter)
					.AddField(productOptionTable, context.ProductOptionsCommentParameter);
			}
			else
			{
				query.AddField(productOptionTable, SystemFields.Id)
					.AddField(productOptionTable, SystemFields.Guid);
			}

			query.AddJoin(context.ProductsClassifierOptionsToOptionLink, sourceProductLinkTable, JoinType.Inner)
				.On
				.AddTerm(sourceTable, SystemFields.Id, OperationType.Equal, sourceProductLinkTable, LinkSystemFields.MasterID);

			Join linkTableJoin = query.AddJoin(context.ProductOptionsReference, productOptionTable, loadProductOptionData ? JoinType.Inner : JoinType.LeftOuter);

			linkTableJoin.On
				.AddTerm(sourceProductLinkTable, LinkSystemFields.SlaveID, OperationType.Equal, productOptionTable, SystemFields.Id);

			using (DbDataReader reader = query.ExecuteReader())
			{
				while (reader.Read())
				{
					int parentClassifierId = reader.GetInt32(0);
					Guid optionObjectGuid = reader.GetGuid(1);
					int optionListObjectId = reader.GetInt32(2);
					string group = reader.GetString(3);
					bool isHidden = reader.GetBoolean(4);
					bool isNotEditable = reader.GetBoolean(5);

					int productOptionId = reader.GetInt32(6);

					var optionInfo = new OptionListObjectInfo
					{
						OptionObjectGuid = optionObjectGuid,
						ObjectId = optionListObjectId,
						Group = group,
						IsHidden = isHidden,
						IsNotEditable = isNotEditable
					};

					// Both maps are keyed by the option row, not the product option. An option row
					// with several product option links therefore adds one list entry per link,
					// while the maps keep the last product option read.
					context.ProductOptionGuidToIdMap[optionObjectGuid] = productOptionId;
					context.OptionListIdToProductOptionId[optionListObjectId] = productOptionId;

					// Columns 8 to 10 exist only when the product option data was selected.
					if (loadProductOptionData)
					{
						optionInfo.OptionCode = reader.GetString(8);
						optionInfo.OptionName = reader.GetString(9);
						optionInfo.OptionComment = reader.GetString(10);
					}

					if (!result.ContainsKey(parentClassifierId))
					{
						result[parentClassifierId] = new List<OptionListObjectInfo>();
					}

					result[parentClassifierId].Add(optionInfo);
				}
			}

			return result;
		}

		/// <summary>
		/// Finds, for each option row, a project option that points to the same product option. It
		/// does this by joining the option row's link with the project option's link on their
		/// shared SlaveID. If several project options share a product option, the last row read
		/// wins.
		/// </summary>
		private Dictionary<int, int> GetExistingProjectOptionsForClassifier(
			ParameterGroupsGateway gateway,
			HashSet<int> optionListObjectIds,
			OptionMigrationData context)
		{
			var result = new Dictionary<int, int>(_defaultCapacity);

			if (optionListObjectIds.Count == 0)
				return result;

			const string optionLinkTable = "optionLink";
			const string productLinkProjectTable = "prodProjLink";

			var query = SelectQueryBuilder.Create(context.ProductsClassifierOptionsToOptionLink, optionLinkTable, Database)
				.AddField(optionLinkTable, LinkSystemFields.MasterID)
				.AddField(productLinkProjectTable, LinkSystemFields.MasterID)
				.WithOneOfTerm(optionLinkTable, LinkSystemFields.MasterID, optionListObjectIds);

			query.AddJoin(context.ProjectOptionsProductOptionsLink, productLinkProjectTable, JoinType.Inner)
				.On
				.AddTerm(optionLinkTable, LinkSystemFields.SlaveID, OperationType.Equal, productLinkProjectTable, LinkSystemFields.SlaveID);
	
			using (DbDataReader reader = query.ExecuteReader())
			{
				while (reader.Read())
				{
					int optionListObjectId = reader.GetInt32(0);
					int projectOptionObjectId = reader.GetInt32(1);
					result[optionListObjectId] = projectOptionObjectId;
				}
			}

			return result;
		}

		/// <summary>
		/// Creates one project option from an option row, then its values, then the selected-value
		/// links of descendant classifiers. Group and code are copied only when non-empty, and
		/// MajorMinor is set to 1 whenever that parameter exists. Links go to the product option
		/// and to the option set. Nothing further happens if AddRecord returns null or an id that
		/// is not positive.
		/// </summary>
		private void CreateProjectOptionForOptionList(
			ParameterGroupsGateway gateway,
			OptionMigrationData context,
			OptionListObjectInfo optionListObject,
			int optionSetObjectId,
			int classifierObjectId,
			ProcessedProjectValueLinksDictionary processedProjectValueLinksDict)
		{
			var gateway2 = new ReferenceGateway(gateway, context.ProjectOptionsReference);

			// The record uses the first class that the classes gateway returns for the project
			// options group.
			int classId = new ClassesGateway(Database, DefaultSession)
				.GetReferenceClasses(context.ProjectOptionsReference.Key.Id, true, false)
				.Classes.First().Key.Id;

			ParameterInfo groupParameter = context.ProjectOptionsGroupParameter;
			ParameterInfo codeParameter = context.ProjectOptionsCodeParameter;
			ParameterInfo majorMinorParameter = context.ProjectOptionsMajorMinorParameter;

			var record = new ReferenceDataObject
			{
				Key = new GuidKey(Guid.NewGuid()),
				ClassId = classId
			};

			if (!string.IsNullOrEmpty(optionListObject.Group) && groupParameter != null)
			{
				record.Parameters.Add(new Parameter(groupParameter.Key.Id, optionListObject.Group));
			}

			if (!string.IsNullOrEmpty(optionListObject.OptionCode) && codeParameter != null)
			{
				record.Parameters.Add(new Parameter(codeParameter.Key.Id, optionListObject.OptionCode));
			}

			if (majorMinorParameter != null)
			{
				record.Parameters.Add(new Parameter(majorMinorParameter.Key.Id, "1"));
			}

			// The Guid map is keyed by the option row's Guid, so the lookup uses OptionObjectGuid,
			// which GetOptionsForClassifiers fills from the option row.
			if (optionListObject.OptionObjectGuid != Guid.Empty && context.ProductOptionGuidToIdMap.TryGetValue(optionListObject.OptionObjectGuid, out int productOptionObjectId))
			{
				record.AddLink(context.ProjectOptionsProductOptionsLink.Key.Id, productOptionObjectId, true);
			}

			if (optionSetObjectId > 0 && context.ProjectOptionsToOptionsSetLink != null)
			{
				record.AddLink(context.ProjectOptionsToOptionsSetLink.Key.Id, optionSetObjectId, false);
			}

			GuidKey projectOption = gateway2.AddRecord(record);

			if (projectOption == null || projectOption.Id <= 0)
			{
				return;
			}

			int projectOptionObjectId = projectOption.Id;

			// Values must exist before FillSelectedValuesForChildObjects runs, because it reads
			// back the project values just created in order to link them.
			CreateProjectOptionValues(gateway, context, optionListObject.ObjectId, projectOptionObjectId, optionSetObjectId, classifierObjectId, processedProjectValueLinksDict);
			FillSelectedValuesForChildObjects(gateway, context, classifierObjectId, optionListObject.ObjectId, projectOptionObjectId);
		}

		/// <summary>
		/// Builds one Guid-to-flag map and writes it in batches. The disable list is applied after
		/// the enable list, so a Guid present in both ends up false. Returns without writing when
		/// the flag parameter is missing or both lists are empty.
		/// </summary>
		private void SetOptionsManagementForClassifiers(
			IEnumerable<Guid> guidsToEnable,
			IEnumerable<Guid> guidsToDisable,
			OptionMigrationData context)
		{
			if (context.ProductsClassifierOptionsManagementParameter == null)
				return;

			var updateData = new Dictionary<Guid, bool>(_defaultCapacity);

			if (!guidsToEnable.IsNullOrEmpty())
			{
				foreach (Guid guid in guidsToEnable)
				{
					updateData[guid] = true;
				}
			}

			if (!guidsToDisable.IsNullOrEmpty())
			{
				foreach (Guid guid in guidsToDisable)
				{
					updateData[guid] = false;
				}
			}

			if (updateData.Count == 0)
				return;

			UpdateParameterValues(updateData, context.ProductsClassifierReference, context.ProductsClassifierOptionsManagementParameter);
		}

		/// <summary>
		/// Creates one project option value for each product option value of the option row, all
		/// inserted through a single AddRecords call. The query joins project values and can return
		/// one product value on several rows. The per-pair set from processedProjectValueLinks
		/// makes sure each product value id is used only once for this classifier and project
		/// option.
		/// </summary>
		private void CreateProjectOptionValues(ParameterGroupsGateway gateway, OptionMigrationData context, int optionListObjectId, int projectOptionObjectId, int optionSetObjectId, int classifierObjectId, ProcessedProjectValueLinksDictionary processedProjectValueLinks)
		{
			(List<OptionValueInfo> optionValues, Dictionary<int, int> _) = GetOptionValues(context, optionListObjectId, projectOptionObjectId, includeLinkInfo: true);
			if (optionValues.Count == 0)
				return;

			var gateway2 = new ReferenceGateway(gateway, context.ProjectOptionsValuesReference);

			int classId = new ClassesGateway(Database, DefaultSession)
				.GetReferenceClasses(context.ProjectOptionsValuesReference.Key.Id, true, false)
				.Classes.First().Key.Id;

			ParameterInfo codeParameter = context.ProjectOptionsValuesCodeParameter;
			ParameterInfo nameParameter = context.ProjectOptionsValuesNameParameter;
			// Without both value parameters nothing is created, even when values were found.
			if (codeParameter == null || nameParameter == null)
				return;

			var recordsToInsert = new ReferenceDataObjectCollection();

			var key = (classifierObjectId, projectOptionObjectId);
			HashSet<int> processedProductValues = processedProjectValueLinks.GetOrAdd(key, new HashSet<int>());

			foreach (OptionValueInfo optionValue in optionValues)
			{
				int productOptionValueId = optionValue.ObjectId;

				if (!processedProductValues.Contains(productOptionValueId))
				{
					processedProductValues.Add(productOptionValueId);
					ReferenceDataObject record = CreateProjectOptionValueData(
						context, classId, optionValue, productOptionValueId,
						optionSetObjectId, projectOptionObjectId, classifierObjectId,
						codeParameter, nameParameter);
					recordsToInsert.Add(record);
				}
			}

			gateway2.AddRecords(recordsToInsert);
		}

		/// <summary>
		/// Returns the code unchanged the first time it is seen and records a counter of 1. Each
		/// later request for the same code increments the counter and appends it after a space.
		/// Starting from an empty map, Nut, Nut, Nut gives Nut, Nut 2, Nut 3. An empty input is
		/// returned as is and is not recorded.
		/// </summary>
		private static string GenerateUniqueCode(string originalCode, Dictionary<string, int> codeCounters)
		{
			if (string.IsNullOrEmpty(originalCode))
			{
				return originalCode;
			}

			if (!codeCounters.TryGetValue(originalCode, out int counter))
			{
				codeCounters[originalCode] = 1;
				return originalCode;
			}

			counter++;
			codeCounters[originalCode] = counter;
			return $"{originalCode} {counter}";
		}

		/// <summary>
		/// Builds, but does not save, a project option value record. Its name falls back from the
		/// product value's name, to its code, to the OptionValue resource text, so the record
		/// always carries a name when the name parameter exists. Each of the four links is added
		/// only when its target id is above zero and its link group was found.
		/// </summary>
		private static ReferenceDataObject CreateProjectOptionValueData(
			OptionMigrationData context,
			int classId,
			OptionValueInfo optionValue,
			int productOptionValueId,
			int optionSetObjectId,
			int projectOptionObjectId,
			int classifierObjectId,
			ParameterInfo codeParameter,
			ParameterInfo nameParameter)
		{
			var projectOptionValueData = new ReferenceDataObject
			{
				Key = new GuidKey(Guid.NewGuid()),
				ClassId = classId
			};

			string valueName = !string.IsNullOrEmpty(optionValue.Name) ? optionValue.Name : (!string.IsNullOrEmpty(optionValue.Code) ? optionValue.Code : Strings.Texts.OptionValue);

			if (nameParameter != null)
			{
				projectOptionValueData.Parameters.Add(new Parameter(nameParameter.Key.Id, valueName));
			}

			if (!string.IsNullOrEmpty(optionValue.Code) && codeParameter != null)
			{
				projectOptionValueData.Parameters.Add(new Parameter(codeParameter.Key.Id, optionValue.Code));
			}

			if (productOptionValueId > 0 && context.ProjectOptionValueToProductOptionValueLink != null)
			{
				projectOptionValueData.AddLink(context.ProjectOptionValueToProductOptionValueLink.Key.Id, productOptionValueId, false);
			}

			if (optionSetObjectId > 0 && context.ProjectOptionValuesOptionsSetLink != null)
			{
				projectOptionValueData.AddLink(context.ProjectOptionValuesOptionsSetLink.Key.Id, optionSetObjectId, false);
			}

			if (classifierObjectId > 0 && context.ProductsClassifierProjectOptionValuesLink != null)
			{
				projectOptionValueData.AddLink(context.ProductsClassifierProjectOptionValuesLink.Key.Id, classifierObjectId, false);
			}

			if (projectOptionObjectId > 0 && context.ProjectOptionValuesProjectOptionsLink != null)
			{
				projectOptionValueData.AddLink(context.ProjectOptionValuesProjectOptionsLink.Key.Id, projectOptionObjectId, false);
			}

			return projectOptionValueData;
		}

		/// <summary>
		/// Links each descendant classifier to the project option values it uses for the same
		/// product option. It reads back the map from product value to project value for the new
		/// project option, and finds the product option of the source option row through its Guid.
		/// For each descendant it then picks the first option row mapped to that product option and
		/// links the descendant to the project values matching that row's values.
		/// </summary>
		private void FillSelectedValuesForChildObjects(ParameterGroupsGateway gateway, OptionMigrationData context, int classifierObjectId, int optionListObjectId, int projectOptionObjectId)
		{
			List<int> allDescendantClassifierIds = GetAllDescendantClassifierObjects(gateway, classifierObjectId);
			if (allDescendantClassifierIds.IsNullOrEmpty())
				return;

			(List<OptionValueInfo> allExistingOptionValues, Dictionary<int, int> allExistingProjectValues) = GetOptionValues(context, optionListObjectId, projectOptionObjectId, includeLinkInfo: true);

			if (allExistingOptionValues.IsNullOrEmpty() || allExistingProjectValues.IsNullOrEmpty())
				return;

			Guid? productOptionGuid = null;
			// AllOptionsData lists are shared with classifier.Options, so option rows lifted onto
			// this classifier are found here too.
			if (context.AllOptionsData.TryGetValue(classifierObjectId, out List<OptionListObjectInfo> thisClassifierOptions))
			{
				productOptionGuid = thisClassifierOptions.Where(o => o.ObjectId == optionListObjectId).Select(o => o.OptionObjectGuid).FirstOrDefault();
			}

			// Guid.Empty comes from FirstOrDefault when no option row of this classifier has the
			// given id, and it ends the method.
			if (!productOptionGuid.HasValue || productOptionGuid.Value == Guid.Empty)
				return;

			if (!context.ProductOptionGuidToIdMap.TryGetValue(productOptionGuid.Value, out int productOptionId))
				return;

			foreach (int childClassifierId in allDescendantClassifierIds)
			{
				if (!context.AllOptionsData.TryGetValue(childClassifierId, out List<OptionListObjectInfo> childOptions))
					continue;

				OptionListObjectInfo matchingOption = null;
				foreach (OptionListObjectInfo option in childOptions)
				{
					// Only the first option row of the descendant that maps to the same product
					// option is used; any others are ignored.
					if (context.ProductOptionGuidToIdMap.TryGetValue(option.OptionObjectGuid, out int childProductOptionId) && childProductOptionId == productOptionId)
					{
						matchingOption = option;
						break;
					}
				}

				if (matchingOption == null)
					continue;

				// Only values that the descendant's own option row links to are selected, and only
				// those that have a project value under this project option.
				HashSet<int> descendantValueIds = GetDescendantValueIds(context, matchingOption.ObjectId);
				if (descendantValueIds.Count == 0)
					continue;

				foreach (int valueId in descendantValueIds)
				{
					if (allExistingProjectValues.TryGetValue(valueId, out int projectOptionValueId))
					{
						CreateSelectedValueLink(childClassifierId, projectOptionValueId, context.ProductsClassifierProjectOptionValuesLink);
					}
				}
			}
		}

		/// <summary>
		/// Returns the value ids linked to one option row through the option-to-values link, or an
		/// empty set when that link group was not found.
		/// </summary>
		private HashSet<int> GetDescendantValueIds(OptionMigrationData context, int optionListObjectId)
		{
			var result = new HashSet<int>();

			if (context.ProductsClassifierOptionsToOptionValuesLink == null)
				return result;

			const string valueLinkTable = "vl";

			using (DbDataReader reader = SelectQueryBuilder.Create(context.ProductsClassifierOptionsToOptionValuesLink, valueLinkTable, Database)
				.AddField(valueLinkTable, LinkSystemFields.SlaveID)
				.WithTerm(valueLinkTable, LinkSystemFields.MasterID, OperationType.Equal, optionListObjectId)
				.ExecuteReader())
			{
				while (reader.Read())
				{
					result.Add(reader.GetInt32(0));
				}
			}

			return result;
		}
		
		/// <summary>
		/// Returns the product option values linked to one option row. When a project option id is
		/// given, it also returns a map from product value id to the project value belonging to
		/// that project option. The inner join to the product values group drops links whose value
		/// row is missing. Column positions are fixed: 0 to 3 hold the value's Guid, id, code and
		/// name, 4 to 8 the link info, and 9 the project value id.
		/// </summary>
		private (List<OptionValueInfo> Values, Dictionary<int, int> ObjectIdToProductValueIdMap) GetOptionValues(OptionMigrationData context, int optionListObjectId, int? projectOptionObjectId = null, bool includeLinkInfo = false)
		{
			var result = new List<OptionValueInfo>(_defaultCapacity);
			var objectIdToProductValueIdMap = new Dictionary<int, int>(_defaultCapacity);

			if (context.ProductsClassifierOptionsToOptionValuesLink == null || context.ProductOptionsValuesCodeParameter == null || context.ProductOptionsValuesNameParameter == null)
				return (result, objectIdToProductValueIdMap); // Возвращаем пустые результаты

			const string valueLinkTable = "vl";
			const string optionValuesTable = "pv";
			const string projectToProductValueTable = "projToProdVal";
			const string projectValueToProjTable = "projValToProj";
			const string projectOptionValuesTable = "projVal";

			var query = SelectQueryBuilder.Create(context.ProductsClassifierOptionsToOptionValuesLink, valueLinkTable, Database)
				.AddField(optionValuesTable, SystemFields.Guid)
				.AddField(optionValuesTable, SystemFields.Id)
				.AddField(optionValuesTable, context.ProductOptionsValuesCodeParameter)
				.AddField(optionValuesTable, context.ProductOptionsValuesNameParameter)
				.WithTerm(valueLinkTable, LinkSystemFields.MasterID, OperationType.Equal, optionListObjectId);

			// Link columns are added whenever a project option is given, even without
			// includeLinkInfo, so the project value id always sits at index 9.
			if (includeLinkInfo || projectOptionObjectId.HasValue)
			{
				query.AddField(valueLinkTable, LinkSystemFields.AddedClientViewID)
					.AddField(valueLinkTable, LinkSystemFields.DeletedClientViewID)
					.AddField(valueLinkTable, LinkSystemFields.CreatedChangelistID)
					.AddField(valueLinkTable, LinkSystemFields.DeletedChangelistID)
					.AddField(valueLinkTable, LinkSystemFields.Context);
			}

			// The left joins go from the product value to the project values linked to it and keep
			// only those tied to the given project option. They return that project value's id, or
			// null when there is none.
			if (projectOptionObjectId.HasValue)
			{
				query.AddField(projectValueToProjTable, LinkSystemFields.MasterID, "projValId");

				query.AddJoin(context.ProjectOptionValueToProductOptionValueLink, projectToProductValueTable, JoinType.LeftOuter)
					.On
					.AddTermEquals(valueLinkTable, LinkSystemFields.SlaveID, projectToProductValueTable, LinkSystemFields.SlaveID);

				Join projectValueToProjJoin = query.AddJoin(context.ProjectOptionValuesProjectOptionsLink, projectValueToProjTable, JoinType.LeftOuter);
				projectValueToProjJoin.On
					.AddTerm(projectToProductValueTable, LinkSystemFields.MasterID, OperationType.Equal, projectValueToProjTable, LinkSystemFields.MasterID);
				projectValueToProjJoin.On.AddTerm(projectValueToProjTable, LinkSystemFields.SlaveID, OperationType.Equal, projectOptionObjectId.Value);

				query.AddJoin(context.ProjectOptionsValuesReference, projectOptionValuesTable, JoinType.LeftOuter)
					.On
					.AddTermEquals(projectValueToProjTable, LinkSystemFields.MasterID, projectOptionValuesTable, SystemFields.Id);
			}
			
			Join joinNav = query.AddJoin(context.ProductOptionsValuesReference, optionValuesTable, JoinType.Inner);
			joinNav.On
				.AddTermEquals(valueLinkTable, LinkSystemFields.SlaveID, optionValuesTable, SystemFields.Id);

			using (DbDataReader reader = query.ExecuteReader())
			{
				while (reader.Read())
				{
					int productOptionValueObjectId  = reader.GetInt32(1);
					
					var valueInfo = new OptionValueInfo
					{
						Guid = reader.GetGuid(0),
						ObjectId = productOptionValueObjectId,
						Code = reader.GetString(2),
						Name = reader.GetString(3)
					};

					if (includeLinkInfo || projectOptionObjectId.HasValue)
					{
						valueInfo.OptionLinkInfo = new OptionLinkInfo
						{
							MasterID = optionListObjectId,
							SlaveID = productOptionValueObjectId,
							AddedClientViewID = reader.GetInt32NullableAsZero(4),
							DeletedClientViewID = reader.GetInt32NullableAsZero(5),
							CreatedChangelistID = reader.GetInt32NullableAsZero(6),
							DeletedChangelistID = reader.GetInt32NullableAsZero(7),
							Context = reader.GetValue(8)
						};
					}

					if (projectOptionObjectId.HasValue)
					{
						// A null project value id reads as zero and is left out of the map.
						int projectValueId = reader.GetInt32NullableAsZero(9);
						if (projectValueId > 0)
						{
							objectIdToProductValueIdMap[productOptionValueObjectId] = projectValueId;
						}
					}

					result.Add(valueInfo);
				}
				
				return (result, objectIdToProductValueIdMap);
			}
		}
		
		/// <summary>
		/// Creates an option set for a classifier as a current first revision: version 1, a new
		/// logical object Guid, authored and edited by the administrator user, in the stage
		/// resolved from _approvedStageGuid. A zero user or stage id falls back to 1. It takes the
		/// classifier's name as its name and the denotation as its comment when non-empty, and
		/// links to the classifier. Returns the new id, or -1 when AddRecord returns null.
		/// </summary>
		private int CreateNewOptionSetForObject(ParameterGroupsGateway gateway, ClassifierObjectInfo classifierObject, OptionMigrationData context)
		{
			var gateway2 = new ReferenceGateway(gateway, context.OptionsSetReference);

			int classId = new ClassesGateway(Database, DefaultSession)
				.GetReferenceClasses(context.OptionsSetReference.Key.Id, true, false)
				.Classes.First().Key.Id;

			int approvedStageId = new SchemeStageGateway(gateway).GetStageId(_approvedStageGuid);
			int userId = GetUserIdByGuid(gateway);
			string firstRevisionName = GetFirstRevisionName(gateway);

			ParameterInfo nameParameter = context.OptionsSetNameParameter;
			ParameterInfo commentParameter = context.OptionsSetCommentParameter;

			var record = new ReferenceDataObject
			{
				Key = new GuidKey(Guid.NewGuid()),
				ClassId = classId,
				AuthorId = userId == 0 ? 1 : userId,
				EditorId = userId == 0 ? 1 : userId,
				Version = 1,
				StageId = approvedStageId == 0 ? 1 : approvedStageId,
				LogicalObjectGuid = Guid.NewGuid(),
				RevisionName = firstRevisionName,
				IsActualRevision   = true
			};

			if (nameParameter != null)
			{
				record.Parameters.Add(new Parameter(nameParameter.Key.Id, classifierObject.Name));
			}

			if (!string.IsNullOrEmpty(classifierObject.Denotation) && commentParameter != null)
			{
				record.Parameters.Add(new Parameter(commentParameter.Key.Id, classifierObject.Denotation));
			}

			int optionsSetToProductsClassifierLinkTable = context.OptionsSetProductsClassifierLink.Key.Id;
			// This link to the classifier is what GetExistingOptionSetIdsForObjects finds in a
			// later run.
			record.AddLink(optionsSetToProductsClassifierLinkTable, classifierObject.ObjectId, true);

			GuidKey result = gateway2.AddRecord(record);
			return result?.Id ?? -1;
		}

		/// <summary>
		/// Returns the first-revision name from the revision naming rules group. It falls back to
		/// the DefaultFirstNameRevision text when the group, the parameter or a non-empty value is
		/// missing. SetTop(1) without an ordering takes whichever row the database returns first.
		/// </summary>
		private string GetFirstRevisionName(ParameterGroupsGateway gateway)
		{
			ParameterGroup revisionNamingRulesRef = gateway.GetParameterGroup( SystemParameterGroups.RevisionNamingRules, true, true, true, true );
			if (revisionNamingRulesRef == null)
			{
				return Strings.Texts.DefaultFirstNameRevision;
			}

			ParameterInfo parameter = revisionNamingRulesRef.Parameters?.Find(Parameters.RevisionNamingRulesFirstRevisionName);
			if (parameter == null)
			{
				return Strings.Texts.DefaultFirstNameRevision;
			}

			string result = SelectQueryBuilder.Create(revisionNamingRulesRef, Database).AddField(parameter).SetTop(1).ExecuteScalar<string>();
			if (string.IsNullOrEmpty(result))
			{
				return Strings.Texts.DefaultFirstNameRevision;
			}

			return result;
		}

		/// <summary>
		/// Inserts one link row with the project value as master and the classifier as slave, after
		/// checking that the same pair is not already stored. The check in
		/// CheckSelectedValueLinkExists uses the same master and slave roles, so the two must stay
		/// in step.
		/// </summary>
		private void CreateSelectedValueLink(int classifierObjectId, int projectOptionValueId, ParameterGroup productsClassifierProjectOptionValuesLink)
		{
			if (CheckSelectedValueLinkExists(classifierObjectId, projectOptionValueId, productsClassifierProjectOptionValuesLink))
				return;

			InsertQueryBuilder.Create(productsClassifierProjectOptionValuesLink, Database)
				.SetFieldValue(LinkSystemFields.MasterID, projectOptionValueId)
				.SetFieldValue(LinkSystemFields.SlaveID, classifierObjectId)
				.ExecuteNonQuery();
		}
		
		/// <summary>
		/// Collects every option row id of the given classifiers and reads their
		/// option-to-product-option link rows in one query. Nulls in the view and changelist
		/// columns become zero. When an option row has several link rows, the last one read is
		/// kept.
		/// </summary>
		private Dictionary<int, OptionLinkInfo> GetOptionLinkData(OptionMigrationData context, List<ClassifierObjectInfo> allObjects)
		{
			var result = new Dictionary<int, OptionLinkInfo>(_defaultCapacity);

			var optionObjectIds = new HashSet<int>(_defaultCapacity);

			foreach (ClassifierObjectInfo obj in allObjects)
			{
				optionObjectIds.AddRange(obj.Options.Select(o => o.ObjectId));
			}

			if (optionObjectIds.Count == 0)
				return result;

			using (DbDataReader reader = SelectQueryBuilder.Create(context.ProductsClassifierOptionsToOptionLink, Database)
				.AddField(LinkSystemFields.MasterID)
				.AddField(LinkSystemFields.SlaveID)
				.AddField(LinkSystemFields.AddedClientViewID)
				.AddField(LinkSystemFields.DeletedClientViewID)
				.AddField(LinkSystemFields.CreatedChangelistID)
				.AddField(LinkSystemFields.DeletedChangelistID)
				.AddField(LinkSystemFields.Context)
				.WithOneOfTerm(LinkSystemFields.MasterID, optionObjectIds)
				.ExecuteReader())
			{
				while (reader.Read())
				{
					int masterId = reader.GetInt32(0);

					var linkData = new OptionLinkInfo
					{
						MasterID = masterId,
						SlaveID = reader.GetInt32(1),
						AddedClientViewID = reader.GetInt32NullableAsZero(2),
						DeletedClientViewID = reader.GetInt32NullableAsZero(3),
						CreatedChangelistID = reader.GetInt32NullableAsZero(4),
						DeletedChangelistID = reader.GetInt32NullableAsZero(5),
						Context = reader.GetValue(6)
					};

					result[masterId] = linkData;
				}
			}

			return result;
		}

		/// <summary>
		/// Maps classifier id to an option set linked to it. The link's slave is the classifier and
		/// its master is the option set. The inner join keeps only links whose option set row
		/// exists, and with several sets per classifier the last one read wins.
		/// </summary>
		private Dictionary<int, int> GetExistingOptionSetIdsForObjects(List<ClassifierObjectInfo> classifierObjects, ParameterGroup optionsSetRef, ParameterGroup linkClassifierOptionSetRef)
		{
			var result = new Dictionary<int, int>(_defaultCapacity);

			if (classifierObjects.IsNullOrEmpty())
				return result;

			IEnumerable<int> classifierObjectIds = classifierObjects.Select(o => o.ObjectId);

			const string optionLinkTable = "link";
			const string optionSetTable = "os";

			SelectQueryBuilder query = SelectQueryBuilder.Create(linkClassifierOptionSetRef, optionLinkTable, Database)
				.AddField(optionLinkTable, LinkSystemFields.SlaveID)
				.AddField(optionLinkTable, LinkSystemFields.MasterID)
				.WithOneOfTerm(optionLinkTable, LinkSystemFields.SlaveID, classifierObjectIds);

			Join joinNav = query.AddJoin(optionsSetRef, optionSetTable, JoinType.Inner);
			joinNav.On
				.AddTermEquals(optionLinkTable, LinkSystemFields.MasterID, optionSetTable, SystemFields.Id);

			using (DbDataReader reader = query.ExecuteReader())
			{
				while (reader.Read())
				{
					int classifierObjId = reader.GetInt32(0);
					int optionSetId = reader.GetInt32(1);
					result[classifierObjId] = optionSetId;
				}
			}

			return result;
		}

		/// <summary>
		/// True when at least one link row exists with this project value as master and this
		/// classifier as slave.
		/// </summary>
		private bool CheckSelectedValueLinkExists(int classifierObjectId, int projectOptionValueId, ParameterGroup productsClassifierProjectOptionValuesLink)
		{
			SelectQueryBuilder query = SelectQueryBuilder.Create(productsClassifierProjectOptionValuesLink, Database)
				.AddField(LinkSystemFields.MasterID);

			query.WithTerm(LinkSystemFields.MasterID, OperationType.Equal, projectOptionValueId);
			query.WithTerm(LinkSystemFields.SlaveID, OperationType.Equal, classifierObjectId);

			using (DbDataReader reader = query.ExecuteReader())
			{
				return reader.Read();
			}
		}

		/// <summary>
		/// Returns the ids of non-deleted classifiers whose ParentId equals the given id, one level
		/// only. The classifier group is fetched again on each call, and a missing group gives an
		/// empty list.
		/// </summary>
		private List<int> GetChildClassifierObjects(ParameterGroupsGateway gateway, int parentClassifierId)
		{
			ParameterGroup reference = gateway.GetParameterGroup( SystemParameterGroups.ProductsClassifier, true );
			if (reference == null)
				return new List<int>();

			return SelectQueryBuilder.Create(reference, Database)
				.AddField(SystemFields.Id)
				.WithTerm(SystemFields.ParentId, OperationType.Equal, parentClassifierId)
				.WithTerm(SystemFields.ObjectDeleted, OperationType.Equal, 0)
				.Get<List<int>>();
		}

		/// <summary>
		/// Looks up the id of the user whose Guid is SystemObjects.AdiministratorObject. Returns 0
		/// when the users group is missing, which CreateNewOptionSetForObject turns into 1.
		/// </summary>
		private int GetUserIdByGuid(ParameterGroupsGateway gateway)
		{
			ParameterGroup reference = gateway.GetParameterGroup( SystemParameterGroups.Users, true );
			if (reference == null)
				return 0;

			return SelectQueryBuilder.Create(reference, Database)
				.AddField(SystemFields.Id)
				.WithTerm(SystemFields.Guid, OperationType.Equal, Database.Escape(SystemObjects.AdiministratorObject))
				.ExecuteInt();
		}
		
		/// <summary>
		/// For each given classifier, gathers option rows from all its descendants, merges them by
		/// product option and adds them to the classifier. Example: the classifier has row 10 for
		/// product option 100 with value 1; a descendant has row 20 for 100 with values 1 and 2,
		/// and another has row 30 for 200 with value 5. This queues link (10, 2), inserts a new row
		/// such as 40 for 200, and queues (40, 5).
		/// </summary>
		private void AddNewOptionsToParent(
			Dictionary<int, ClassifierObjectInfo> allClassifiers,
			List<ClassifierObjectInfo> directChildrenWithOptions,
			OptionMigrationData context,
			ParameterGroupsGateway gateway)
		{
			if (directChildrenWithOptions.IsNullOrEmpty())
				return;
			
			var productClassifierIds = new HashSet<int>(_defaultCapacity);
			foreach (ClassifierObjectInfo option in directChildrenWithOptions)
			{
				productClassifierIds.Add(option.ObjectId);
			}
			// Versions must be cached before CreateNewOptionsLinkForParent runs, since it stamps
			// new option rows with the parent's version.
			LoadObjectVersions(productClassifierIds, context.ProductsClassifierReference, context);

			var classesGateway = new ClassesGateway(Database, DefaultSession);

			// Class id for new option rows, taken as the first class of the option list group.
			int options_class_id = classesGateway.GetReferenceClasses(context.OptionsListReference.Key.Id, true, false).Classes.First().Key.Id;

			// Both collections span all classifiers. Link pairs are deduplicated across the whole
			// call and inserted in one statement at the end.
			var processedValueLinks = new HashSet<(int, int)>(_defaultCapacity);
			var valueLinksToCreate = new List<(int, int)>(_defaultCapacity);

			foreach (ClassifierObjectInfo productClassifier in directChildrenWithOptions)
			{
				// The classifier's own option rows, regrouped below by product option so that
				// several rows for one product option share one value set.
				Dictionary<int, (int productOptionId, HashSet<int> existingValues)> existingOptionsWithValues = GetExistingOptionsDataBatch(productClassifier.ObjectId, context);

				var existingOptionsWithValuesByProductOptionId = new Dictionary<int, HashSet<int>>(_defaultCapacity);
				foreach (KeyValuePair<int, (int productOptionId, HashSet<int> existingValues)> kvp in existingOptionsWithValues)
				{
					(int productOptionId, HashSet<int> existingValues) = kvp.Value;

					if (existingOptionsWithValuesByProductOptionId.TryGetValue(productOptionId, out HashSet<int> existingSet))
					{
						existingSet.UnionWith(existingValues);
					}
					else
					{
						existingOptionsWithValuesByProductOptionId[productOptionId] = existingValues;
					}
				}

				// All descendants, not only direct children, supply options to lift.
				List<int> descendantClassifierIds = GetAllDescendantClassifierObjects(gateway, productClassifier.ObjectId);
				
				var uniqueOptionListIds = new HashSet<int>(_defaultCapacity);
				foreach (int descendantId in descendantClassifierIds)
				{
					if (allClassifiers.TryGetValue(descendantId, out ClassifierObjectInfo descendant))
					{
						foreach (OptionListObjectInfo option in descendant.Options)
						{
							uniqueOptionListIds.Add(option.ObjectId);
						}
					}
				}
				
				Dictionary<int, HashSet<int>> optionValuesMap = GetOptionValuesForOptionsBatch(context, uniqueOptionListIds);

				var uniqueOptions = new Dictionary<int, (OptionListObjectInfo option, HashSet<int> values)>(_defaultCapacity);
				// The first option row found for a product option supplies its group, flags and
				// texts. Values from all rows for that product option are unioned into its set.
				foreach (int descendantId in descendantClassifierIds)
				{
					if (allClassifiers.TryGetValue(descendantId, out ClassifierObjectInfo descendant))
					{
						foreach (OptionListObjectInfo option in descendant.Options)
						{
							if (context.OptionListIdToProductOptionId.TryGetValue(option.ObjectId, out int productOptionId))
							{
								HashSet<int> optionValues = optionValuesMap.TryGetValue(option.ObjectId, out HashSet<int> values) ? values : new HashSet<int>();

								// A tuple fetched by TryGetValue is a copy, but its values set is
								// the same object, so UnionWith changes the stored entry.
								if (uniqueOptions.TryGetValue(productOptionId, out (OptionListObjectInfo option, HashSet<int> values) existing))
								{
									existing.values.UnionWith(optionValues);
								}
								else
								{
									uniqueOptions[productOptionId] = (option, optionValues);
								}
							}
						}
					}
				}
				
				// These are the product options the classifier already has. Their existing rows
				// are looked up so that new value links can be checked against the links already
				// stored.
				var newOptions = uniqueOptions
					.Where(kvp => existingOptionsWithValuesByProductOptionId.ContainsKey(kvp.Key))
					.Select(kvp => kvp.Key)
					.ToList();

				Dictionary<int, int> parentOptionLists = GetParentOptionListIdsBatch(productClassifier.ObjectId, newOptions, context);
				HashSet<int> parentOptionListIds = parentOptionLists.Values.ToHashSet();

				HashSet<(int, int)> existingValueLinks = GetExistingOptionValueLinks(context, parentOptionListIds);

				foreach (KeyValuePair<int, (OptionListObjectInfo option, HashSet<int> values)> uniqueOption in uniqueOptions)
				{
					int productOptionId = uniqueOption.Key;
					(OptionListObjectInfo option, HashSet<int> values) = uniqueOption.Value;

					// For an existing product option, only value links that are absent from the
					// database and not yet queued are added.
					if (existingOptionsWithValuesByProductOptionId.ContainsKey(productOptionId))
					{
						if (parentOptionLists.TryGetValue(productOptionId, out int parentListId))
						{
							if (parentListId > 0)
							{
								foreach (int valueId in values)
								{
									(int, int) linkKey = (parentListId, valueId);

									// processedValueLinks spans all classifiers, so a pair queued
									// once is never queued again.
									if (!processedValueLinks.Contains(linkKey))
									{
										processedValueLinks.Add(linkKey);

										// Если связь не существует, добавляем ее для создания
										if (!existingValueLinks.Contains(linkKey))
										{
											valueLinksToCreate.Add((parentListId, valueId));
										}
									}
								}
							}
						}
					}
					else
					{
						// For a new product option, a row is inserted under the classifier and
						// mirrored in memory so later steps see it, and all its values are queued
						// as links.
						int newOptionLinkId = CreateNewOptionsLinkForParent(gateway, productClassifier.ObjectId, productOptionId, option, context, options_class_id, values, processedValueLinks, valueLinksToCreate);
						context.OptionListIdToProductOptionId[newOptionLinkId] = productOptionId;
 
						OptionListObjectInfo newOption = new OptionListObjectInfo
						{
							ObjectId = newOptionLinkId,
							OptionObjectGuid = option.OptionObjectGuid,
							Group = option.Group,
							IsHidden = option.IsHidden,
							IsNotEditable = option.IsNotEditable,
							OptionCode = option.OptionCode,
							OptionName = option.OptionName,
							OptionComment = option.OptionComment
						};
						(productClassifier.Options ??= new List<OptionListObjectInfo>()).Add(newOption);
		
						// Records that the classifier now holds this product option.
						existingOptionsWithValuesByProductOptionId[productOptionId] = new HashSet<int>(values);

						foreach (int valueId in values)
						{
							(int, int) linkKey = (newOptionLinkId, valueId);
							if (!processedValueLinks.Contains(linkKey))
							{
								valueLinksToCreate.Add((newOptionLinkId, valueId));
								processedValueLinks.Add(linkKey);
							}
						}
					}
				}
			}

			// A single multi-row insert; unlike the updates above, it is not split by
			// MaxRowsPerInsert.
			if (valueLinksToCreate.Count > 0)
			{
				InsertQueryBuilder insertQuery = InsertQueryBuilder.Create(context.ProductsClassifierOptionsToOptionValuesLink, Database);
				insertQuery.UseMultipleOptions(valueLinksToCreate.Count);
				insertQuery.SetFieldValues(LinkSystemFields.MasterID, valueLinksToCreate.Select(v => v.Item1));
				insertQuery.SetFieldValues(LinkSystemFields.SlaveID, valueLinksToCreate.Select(v => v.Item2));
				insertQuery.ExecuteNonQuery();
			}
		}
		
		/// <summary>
		/// Reads option-to-value link rows for many option rows at once and groups value ids by
		/// option row. Option rows without values are absent from the result.
		/// </summary>
		private Dictionary<int, HashSet<int>> GetOptionValuesForOptionsBatch(
			OptionMigrationData context,
			HashSet<int> optionListIds)
		{
			var result = new Dictionary<int, HashSet<int>>(_defaultCapacity);

			if (optionListIds.Count == 0)
				return result;

			using (DbDataReader reader = SelectQueryBuilder.Create(context.ProductsClassifierOptionsToOptionValuesLink, Database)
				.AddField(LinkSystemFields.MasterID)
				.AddField(LinkSystemFields.SlaveID)
				.WithOneOfTerm(LinkSystemFields.MasterID, optionListIds)
				.ExecuteReader())
			{
				while (reader.Read())
				{
					int optionListId = reader.GetInt32(0);
					int valueId = reader.GetInt32(1);

					if (!result.TryGetValue(optionListId, out HashSet<int> valueSet))
					{
						valueSet = new HashSet<int>();
						result[optionListId] = valueSet;
					}

					valueSet.Add(valueId);
				}
			}

			return result;
		}

		/// <summary>
		/// For one classifier, maps each requested product option id to the classifier's own
		/// non-deleted option row linked to it. If several rows link to the same product option,
		/// the last one read wins.
		/// </summary>
		private Dictionary<int, int> GetParentOptionListIdsBatch(
			int parentObjectId,
			IEnumerable<int> productOptionIds,
			OptionMigrationData context)
		{
			var result = new Dictionary<int, int>(_defaultCapacity);

			var productOptionIdsHashSet = productOptionIds.ToHashSet();
			if (productOptionIdsHashSet.Count == 0)
				return result;

			string navParameterGroupAlias = Alias(context.OptionsListReference);
			string plcgLinkAlias = Alias(context.ProductsClassifierOptionsToOptionLink);

			SelectQueryBuilder query = SelectQueryBuilder.Create(context.OptionsListReference, navParameterGroupAlias, Database)
				.AddField(navParameterGroupAlias, SystemFields.Id, "parentOptionListId")
				.AddField(plcgLinkAlias, LinkSystemFields.SlaveID, "productOptionId")
				.WithTerm(navParameterGroupAlias, SystemFields.ParentObjectId, OperationType.Equal, parentObjectId)
				.WithTerm(navParameterGroupAlias, SystemFields.ObjectDeleted, OperationType.Equal, 0)
				.WithOneOfTerm(plcgLinkAlias, LinkSystemFields.SlaveID, productOptionIdsHashSet);

			Join joinLink = query.AddJoin(context.ProductsClassifierOptionsToOptionLink, plcgLinkAlias, JoinType.Inner);
			joinLink.On.AddTerm(navParameterGroupAlias, SystemFields.Id, OperationType.Equal, plcgLinkAlias, LinkSystemFields.MasterID);

			using (DbDataReader reader = query.ExecuteReader())
			{
				while (reader.Read())
				{
					int parentOptionListId = reader.GetInt32(0);
					int productOptionId = reader.GetInt32(1);
					result[productOptionId] = parentOptionListId;
				}
			}

			return result;
		}
		
		/// <summary>
		/// For one classifier, maps each non-deleted option row to its product option and the value
		/// ids it links to. The inner join drops rows without a product option link. The left join
		/// keeps rows without values, whose value id reads as zero and adds nothing.
		/// </summary>
		private Dictionary<int, (int productOptionId, HashSet<int> existingValues)> GetExistingOptionsDataBatch(int parentObjectId, OptionMigrationData context)
		{
			var result = new Dictionary<int, (int productOptionId, HashSet<int> existingValues)>(_defaultCapacity);

			string optionListAlias = Alias(context.OptionsListReference);
			string productsClassifierOptionsToOptionLinkAlias = Alias(context.ProductsClassifierOptionsToOptionLink);
			string productsClassifierOptionsToOptionValuesLinkAlias = Alias(context.ProductsClassifierOptionsToOptionValuesLink);

			SelectQueryBuilder query = SelectQueryBuilder.Create(context.OptionsListReference, optionListAlias, Database)
				.AddField(optionListAlias, SystemFields.Id, "optionListId")
				.AddField(productsClassifierOptionsToOptionLinkAlias, LinkSystemFields.SlaveID, "productOptionId")
				.AddField(productsClassifierOptionsToOptionValuesLinkAlias, LinkSystemFields.SlaveID, "valueId")
				.WithTerm(optionListAlias, SystemFields.ParentObjectId, OperationType.Equal, parentObjectId)
				.WithTerm(optionListAlias, SystemFields.ObjectDeleted, OperationType.Equal, 0);

			Join joinLink = query.AddJoin(context.ProductsClassifierOptionsToOptionLink, productsClassifierOptionsToOptionLinkAlias, JoinType.Inner);
			joinLink.On.AddTerm(optionListAlias, SystemFields.Id, OperationType.Equal, productsClassifierOptionsToOptionLinkAlias, LinkSystemFields.MasterID);

			Join joinValueLink = query.AddJoin(context.ProductsClassifierOptionsToOptionValuesLink, productsClassifierOptionsToOptionValuesLinkAlias, JoinType.LeftOuter);
			joinValueLink.On.AddTerm(optionListAlias, SystemFields.Id, OperationType.Equal, productsClassifierOptionsToOptionValuesLinkAlias, LinkSystemFields.MasterID);

			using (DbDataReader reader = query.ExecuteReader())
			{
				while (reader.Read())
				{
					int optionListObjectId = reader.GetInt32(0);
					int productOptionObjectId = reader.GetInt32(1);
					int valueObjectId = reader.GetInt32NullableAsZero(2);

					if (productOptionObjectId > 0)
					{
						// data is a copy of the stored tuple, but the HashSet inside is the same
						// object, so adding to it updates the dictionary entry.
						if (!result.TryGetValue(optionListObjectId, out (int productOptionId, HashSet<int> existingValues) data))
						{
							data = (productOptionObjectId, new HashSet<int>());
							result[optionListObjectId] = data;
						}

						if (valueObjectId > 0)
						{
							data.existingValues.Add(valueObjectId);
						}
					}
				}
			}

			return result;
		}

		/// <summary>
		/// Returns the existing pairs of option row and value for the given option rows, for
		/// comparison with the links about to be queued.
		/// </summary>
		private HashSet<(int ListId, int ValueId)> GetExistingOptionValueLinks(OptionMigrationData context, HashSet<int> parentOptionListIds)
		{
			if (parentOptionListIds.Count == 0)
				return new HashSet<(int, int)>(_defaultCapacity);
			
			var query = SelectQueryBuilder.Create(context.ProductsClassifierOptionsToOptionValuesLink, Database)
				.AddField(LinkSystemFields.MasterID)
				.AddField(LinkSystemFields.SlaveID)
				.WithOneOfTerm(LinkSystemFields.MasterID, parentOptionListIds);
			
			var result = new HashSet<(int, int)>();
			foreach ((int masterObjectId, int slaveObjectId) in query.ExecuteListTuple<int, int>())
			{
				result.Add((masterObjectId, slaveObjectId));
			}

			return result;
		}

		
		/// <summary>
		/// Inserts a new option row under the parent with a fresh Guid, the given class and the
		/// parent's cached version. Group, hidden and not-editable are copied only when set. It
		/// then reads the new row's id back by that Guid and links the row to the product option.
		/// Returns 0 when the parent id is not positive or the id cannot be read back.
		/// </summary>
		private int CreateNewOptionsLinkForParent(ParameterGroupsGateway gateway, int parentObjectId, int productOptionId, OptionListObjectInfo sourceOption, OptionMigrationData context, int classId, HashSet<int> valuesToAdd, HashSet<(int, int)> processedValueLinks, List<(int, int)> newValueLinks)
		{
			if (parentObjectId <= 0)
				return 0;

			int version = GetObjectVersion(parentObjectId, context);
			Guid newGuid = Guid.NewGuid();

			InsertQueryBuilder navigationQuery = InsertQueryBuilder.Create(context.OptionsListReference, Database);
			navigationQuery.SetFieldValue(SystemFields.ParentObjectId, parentObjectId);
			navigationQuery.SetFieldValue(SystemFields.Guid, Database.Escape(newGuid));
			navigationQuery.SetFieldValue(SystemFields.ClassId, classId);
			navigationQuery.SetFieldValue(SystemFields.Version, version);
			if ( !string.IsNullOrEmpty( sourceOption.Group ) && context.ProductsClassifierOptionLinkGroupParameter != null )
			{
				navigationQuery.SetFieldValue( context.ProductsClassifierOptionLinkGroupParameter, navigationQuery.Escape( sourceOption.Group ) );
			}
			if (sourceOption.IsHidden && context.ProductOptionsIsHiddenParameter != null)
			{
				navigationQuery.SetFieldValue( context.ProductOptionsIsHiddenParameter, true );
			}

			if (sourceOption.IsNotEditable && context.ProductOptionsIsNotEditableParameter != null)
			{
				navigationQuery.SetFieldValue( context.ProductOptionsIsNotEditableParameter, true );
			}

			navigationQuery.ExecuteNonQuery();

			// The insert does not return the id, so the new Guid, unique to this row, is used to
			// find it.
			int newOptionObjectId = SelectQueryBuilder.Create( context.OptionsListReference, Database )
				.AddField( SystemFields.Id )
				.WithTerm( SystemFields.Guid, OperationType.Equal, Database.Escape( newGuid ) )
				.ExecuteInt();

			if (newOptionObjectId <= 0)
				return 0;

			InsertQueryBuilder plcgNavigationQuery = InsertQueryBuilder.Create(context.ProductsClassifierOptionsToOptionLink, Database);
			plcgNavigationQuery.SetFieldValue(LinkSystemFields.MasterID, newOptionObjectId);
			plcgNavigationQuery.SetFieldValue(LinkSystemFields.SlaveID, productOptionId);
			plcgNavigationQuery.ExecuteNonQuery();

			return newOptionObjectId;
		}
		
		/// <summary>
		/// Caches id to Version for the given non-deleted objects; deleted or missing ids get no
		/// entry.
		/// </summary>
		private void LoadObjectVersions(HashSet<int> objectIds, ParameterGroup reference, OptionMigrationData context)
		{
			if (objectIds.Count == 0) return;

			using (var reader = SelectQueryBuilder.Create(reference, Database)
				.AddField(SystemFields.Id)
				.AddField(SystemFields.Version)
				.WithOneOfTerm(SystemFields.Id, objectIds)
				.WithTerm(SystemFields.ObjectDeleted, OperationType.Equal, 0)
				.ExecuteReader())
			{
				while (reader.Read())
				{
					int id = reader.GetInt32(0);
					int version = reader.GetInt32(1);
					context.ObjectVersions[id] = version;
				}
			}
		}
		
		/// <summary>
		/// Falls back to 1 for objects not loaded by LoadObjectVersions.
		/// </summary>
		private static int GetObjectVersion(int objectId, OptionMigrationData context)
		{
			if (!context.ObjectVersions.TryGetValue(objectId, out int version))
			{
				return 1;
			}
			return version;
		}
		
		/// <summary>
		/// Text shown for this action, taken from the server resources.
		/// </summary>
		public override string ActionComment => Strings.Texts.ConvertDataToNewLinksOptionsAction;
	}
}
