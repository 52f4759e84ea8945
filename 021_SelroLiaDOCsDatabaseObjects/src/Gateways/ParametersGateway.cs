/*
 * Reads parameter definitions and saves them while keeping each group's physical table column in
 * step with the stored metadata. Reads go straight to ParametersReader, passing this gateway so it
 * uses the same database and session. SaveParameterInfo validates the parameter, checks group
 * access and activity, and writes the metadata row. When an existing parameter is renamed, it also
 * builds DDL through BuildUpdateParametersQuery. BuildQuerySaveModifiedParameter compares the
 * parameter's serialized previous state with its current values, then queues column add, resize,
 * retype, nullability, default-constraint, index and denormalization queries into a Batch.
 * Encryption changes are the exception: they run at once in their own committed session.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Data.Search;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.Caches;
using SelroLia.DOCs.Database.ChangingData;
using SelroLia.DOCs.Database.DatabaseObjects;
using SelroLia.DOCs.Database.Extensions;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.Database.Structure;
using SelroLia.DOCs.Database.Terms;
using SelroLia.DOCs.DatabaseObjects.Cache;
using SelroLia.DOCs.DatabaseObjects.Gateways.Logging;
using SelroLia.DOCs.DatabaseObjects.Gateways.Parameters;
using SelroLia.DOCs.DatabaseObjects.Import;
using SelroLia.DOCs.DatabaseObjects.Logging.Objects;
using SelroLia.DOCs.DatabaseObjects.Queries;
using SelroLia.DOCs.ServerResources.Strings;
using ParameterActivityStatus = SelroLia.DOCs.Model.Structure.ParameterActivityStatus;

namespace SelroLia.DOCs.DatabaseObjects.Gateways
{
	/// <summary>
	/// Менеджер для работы с исходными данными
	/// </summary>
	public partial class ParametersGateway : BaseParametersGateway
	{
		/// <summary>
		/// Static and shared by every instance, so column-existence answers are reused across
		/// gateways; the checks below always pass true as the last argument.
		/// </summary>
		private static readonly ITableColumnsExistCache _columnsCache = TableColumnsExistCache.Instance;
		private static readonly IParameterInfoTypeHelperWrapper _parameterInfoTypeHelperWrapper = ParameterInfoTypeHelperWrapper.Instance;
		private static readonly IParametersWriterWrapper _parametersWriterWrapper = ParametersWriterWrapper.Instance;

		/// <summary> Менеджер для работы с исходными данными </summary>
		public ParametersGateway( DatabaseGateway database, ClientSessionData session = null ) : base( database, session )
		{
			// List values live in the ParameterListValues system table and use the same database
			// and session as this gateway.
			ListValuesGateway = new ParameterListValuesGateway<SystemTables>( database, session, SystemTables.ParameterListValues );
			RangesGateway = new ParameterRangesGateway( database, session );
		}

		/// <summary> Менеджер для работы с исходными данными </summary>
		public ParametersGateway( Gateway gateway ) : base( gateway )
		{
			// Same wiring as the other constructor, but built from an existing Gateway instead of
			// a database and session.
			ListValuesGateway = new ParameterListValuesGateway<SystemTables>( gateway, SystemTables.ParameterListValues );
			RangesGateway = new ParameterRangesGateway( gateway );
		}

		#region Parameters

		/// <summary>
		/// Each read below forwards this gateway to ParametersReader, so the reader runs against
		/// this gateway's Database and session.
		/// </summary>
		public override ParameterInfoCollection GetGroupParameters( int group )
		{
			return ParametersReader.GetGroupParameters( this, group );
		}

		public override Dictionary<int, ParameterInfoCollection> GetGroupParameters( IEnumerable<int> groups )
		{
			return ParametersReader.GetGroupParameters( this, groups );
		}

		/// <summary>
		/// Uses the reader's not-cached lookup; the Try/Get variants below go through
		/// TryGetParameter instead.
		/// </summary>
		public override ParameterInfo GetNotCachedParameter( int id )
		{
			return ParametersReader.GetNotCachedParameter( this, id );
		}

		public override ParameterInfo GetNotCachedParameter( Guid guid )
		{
			return ParametersReader.GetNotCachedParameter( this, guid );
		}

		public override ParameterInfo GetParameter( int id )
		{
			// TryGetParameter gives null for an unknown id, and this turns that null into a
			// ParameterNotFound fault; TryGetParameter itself returns the null unchanged.
			return ParametersReader.TryGetParameter( this, id ) ?? throw Fault.Build( FaultType.ParameterNotFound );
		}

		public override ParameterInfo GetParameter( Guid guid )
		{
			return ParametersReader.TryGetParameter( this, guid ) ?? throw Fault.Build( FaultType.ParameterNotFound );
		}

		public override ParameterInfo TryGetParameter( int id )
		{
			return ParametersReader.TryGetParameter( this, id );
		}

		public override ParameterInfo TryGetParameter( Guid guid )
		{
			return ParametersReader.TryGetParameter( this, guid );
		}

		public override ParameterInfoCollection GetParameters()
		{
			return ParametersReader.GetParameters( this );
		}

		public override ParameterInfoCollection GetParameters( IEnumerable<int> ids )
		{
			return ParametersReader.GetParameters( this, ids );
		}

		public override ParameterInfoCollection GetParameters( IEnumerable<Guid> guids )
		{
			return ParametersReader.GetParameters( this, guids );
		}

		#endregion

		#region SaveListValues

		/// <inheritdoc cref="ParameterListValuesGateway{T}.SaveListValues(ParameterInfo,ParameterListValueCollection,bool)" />
		public override void SaveListValues( int parameterId, ParameterListValueCollection values )
		{
			// Loads the parameter first, so an unknown id fails with ParameterNotFound before any
			// list value is touched; this public path passes true to the list gateway, the private
			// overload below passes false.
			var parameter = GetParameter( parameterId );

			ListValuesGateway.SaveListValues( parameter, values, true );
		}

		/// <summary>
		/// Used by SaveParameterInfo outside import, with an already loaded parameter.
		/// </summary>
		private void SaveListValues( ParameterInfo parameter, ParameterListValueCollection values )
		{
			ListValuesGateway.SaveListValues( parameter, values, false );
		}

		/// <inheritdoc cref="ParameterListValuesGateway{T}.SaveListValues(ParameterInfo,IEnumerable{UpdatedParameterListValue},IImportContext)" />
		public void SaveListValues( ParameterInfo parameter, IEnumerable<UpdatedParameterListValue> values, ImportContext importContext )
		{
			ListValuesGateway.SaveListValues( parameter, values, importContext );
		}

		#endregion

		#region SaveRangeInfo

		/// <summary>
		/// The returned id is what SaveParameterInfo stores in RangeId before writing the
		/// parameter.
		/// </summary>
		public int SaveRangeInfo( RangeInfo rangeInfo )
		{
			return RangesGateway.SaveRangeInfo( rangeInfo );
		}

		#endregion

		#region SaveParameterInfo

		/// <summary>
		/// Reports whether stored values are longer than the parameter's declared length. It runs
		/// under a long-operation command timeout and a session, resolves the group's table,
		/// returns false if the table or column does not exist, and otherwise runs a one-row probe
		/// query.
		/// </summary>
		internal virtual Boolean ExistsValuesWithLengthGreaterThan( ParameterInfo parameter )
		{
			var fieldName = parameter.FieldName;
			using( new FixValue<Int32>( Database, nameof( DatabaseGateway.CommandTimeout ), Timeouts.LongOperationTimeout ) )
			using( new DatabaseSession( Database ) )
			{
				var tableName = GetTableName( parameter.GroupId );
				if( !TableAndColumnExists( fieldName, tableName ) )
					return false;

				// DATALENGTH on SQL Server counts bytes, so a Unicode length of 100 characters
				// becomes a threshold of 200 bytes; other servers measure characters and keep 100.
				var bytesLength = GetBytesLength( parameter.Length, ParameterTypeInfo.IsUnicode( parameter.ParameterType ) );
				var query = BuildCheckLengthQuery( fieldName, tableName, bytesLength );

				return query.ExecuteScalar<Int32>() > 0;
			}
		}

		private String GetTableName( Int32 groupID )
		{
			// Reads the physical table name of the group from the ParameterGroups system table by
			// its primary key.
			return SelectQueryBuilder.Create<SystemTables>( SystemTables.ParameterGroups, Database )
					.AddField( Fields.ParameterGroups.TableName )
					.WithTerm( Fields.ParameterGroups.PK, OperationType.Equal, groupID )
					.ExecuteScalar<String>();
		}

		private Boolean TableAndColumnExists( String fieldName, String tableName )
		{
			// Both caches are consulted, so a missing table short-circuits before the column
			// lookup.
			return TableExistCache.Instance.CheckTableExists( Database, tableName )
					&& _columnsCache.CheckColumnExists( Database, tableName, fieldName, true );
		}

		/// <summary>
		/// Получить длину в байтах
		/// </summary>
		private Int32 GetBytesLength( Int32 length, Boolean isUnicode )
		{
			// Doubling applies only to SQL Server with a Unicode type, matching the DATALENGTH
			// choice in BuildCheckLengthQuery.
			if( ( DatabaseServer == DatabaseServerType.SqlServer ) && isUnicode )
				length *= 2;
			return length;
		}

		internal SelectQueryBuilder BuildCheckLengthQuery( String fieldName, String tableName, Int32 bytesLength )
		{
			var functions = Database.SystemFunctions;
			// SQL Server measures with DataLength (bytes), every other server with Length, which
			// is why GetBytesLength only scales for SQL Server.
			Func<String, String> length = DatabaseServer == DatabaseServerType.SqlServer ? new Func<String, String>( functions.DataLength ) : functions.Length;
			var naming = Database.Naming;

			// On Oracle the column is cast to a string before its length is taken.
			if( DatabaseServer == DatabaseServerType.Oracle )
				fieldName = functions.CastToString( naming.GetFieldName( fieldName ) );
			else
				fieldName = naming.GetFieldName( fieldName );

			// Selects the constant 1 from at most one row whose length exceeds the threshold, so
			// any returned row proves that a too-long value exists.
			return SelectQueryBuilder.Create( naming.GetTableName( tableName ), Database )
					.SetTop( 1 )
					.AddValueField( 1 )
					.WithTerm( length( fieldName ), OperationType.GreaterThan, bytesLength );
		}

		public override Int32 SaveParameterInfo( ParameterInfo info )
		{
			// Plain saves run outside import, with no known existing parameter and without
			// searching for a free column name.
			return SaveParameterInfo( info, null, null, false );
		}

		public Int32 SaveParameterInfo( ParameterInfo parameterInfo, ImportContext importContext, ParameterInfo existingParameter, Boolean findAvailableColumnName )
		{
			// Extended parameters are rejected, and fixable errors are repaired in place before
			// anything reaches the database.
			ExtendedParameterInfoValidator.ThrowIfExtendedParameter( parameterInfo );
			ParameterInfoValidator.FixErrors( parameterInfo );

			var parameterGroupsGateway = CreateParameterGroupsGateway();

			// A missing group raises ParameterGroupNotFound; the caller then needs
			// structure-change access on that group.
			var targetParameterGroup = parameterGroupsGateway.GetParameterGroup( parameterInfo.GroupId, true, true, true )
				?? throw Fault.Build( FaultType.ParameterGroupNotFound );
			parameterGroupsGateway.CheckSaveParameterGroupAccess( targetParameterGroup, AccessCommandId.ReferenceChangeStructure );

			// A group waiting for regeneration accepts no parameter changes.
			if( targetParameterGroup.ActivityStatus == GroupActivityStatus.NeedRegenerate )
				throw Fault.Build( FaultType.ReferenceIsNotActiveError );

			// Stored copy of the parameter taken before it is modified; the structure log compares
			// it with the saved result.
			ParameterInfo structureLogPreparedParameter = null;

			using( new DatabaseSession( Database ) )
			{
				// An empty key means a new parameter and gets a fresh Guid. A non-empty key is
				// still treated as new when GetParameterInfoType finds nothing stored for it, for
				// example a key that arrives with imported data.
				var isNew = parameterInfo.Key.IsEmpty;

				if( isNew )
					parameterInfo.Key.Guid = Guid.NewGuid();
				else
					isNew = GetParameterInfoType( parameterInfo.Key ) == ParameterInfoType.None;

				// The prior state is read only when structure logging is on and the parameter
				// already exists.
				if( StructureLogContext.EnableStructureLog && !isNew )
					structureLogPreparedParameter = GetParameter( parameterInfo.Key.Id );

				if( String.IsNullOrEmpty( parameterInfo.FieldName ) )
					parameterInfo.FieldName = isNew ? String.Empty : parameterInfo.AutoGeneratedFieldName;
				else if( ( importContext == null || isNew ) && parameterInfo.FieldName.StartsWith( "s_" ) )
					return 0;

				// A given name passes through the generator, which may replace it, for instance
				// when findAvailableColumnName asks for a free column.
				if( !String.IsNullOrEmpty( parameterInfo.FieldName ) )
					parameterInfo.FieldName = _parameterInfoTypeHelperWrapper.GenerateParameterInfoFieldName( Database, parameterInfo, isNew, findAvailableColumnName );

				var existingFieldName = (String)null;
				if( !isNew )
				{
					// The column name currently stored for this parameter; an existing parameter
					// with no stored name cannot be updated.
					existingFieldName = _parameterInfoTypeHelperWrapper.ReadParameterInfoFieldName( Database, parameterInfo );

					if( String.IsNullOrEmpty( existingFieldName ) )
						throw new InvalidOperationException();
				}

				// The range is saved first so the RangeId written with the parameter points at a
				// stored range.
				if( parameterInfo.RangeInfo != null )
					parameterInfo.RangeId = SaveRangeInfo( parameterInfo.RangeInfo );

				if( isNew )
				{
					// New parameters are inserted by the writer; their column is created outside
					// this method.
					_parametersWriterWrapper.SaveNewParameterInfo( this, parameterInfo );
				}
				else
				{
					// During import, shrinking a string column is refused when stored values would
					// not fit; the message names table, field and the new length.
					if( IsParameterTruncationNotAllowed( importContext, parameterInfo, existingParameter ) )
						throw new InvalidOperationException( String.Format( Texts.ColumnContainsTooLongValuesException, targetParameterGroup.TableName, parameterInfo.FieldName, parameterInfo.Length ) );

					// The metadata update and any column DDL share one batch and run together at
					// the end of this branch.
					var batch = CreateBatch();

					// Targets the row by both group and primary key.
					var updateMetaParameter = UpdateQueryBuilder.Create<SystemTables>( SystemTables.Parameters, Database )
						.SetQueryName( "1A38DF51-1D40-4538-AD64-EF62061B84E0" )
						.WithTerm( Fields.Parameters.GroupID, OperationType.Equal, parameterInfo.GroupId )
						.WithTerm( Fields.Parameters.PK, OperationType.Equal, parameterInfo.Key.Id );

					_parametersWriterWrapper.SetQueryValues( updateMetaParameter, parameterInfo, true );

					batch.AddQuery( updateMetaParameter );

					var newFieldName = parameterInfo.FieldName;

					// A changed non-empty name is written to metadata. If the old column still
					// exists physically, it is renamed through the DDL builder.
					if( !String.IsNullOrEmpty( newFieldName ) && existingFieldName != newFieldName )
					{
						updateMetaParameter.SetFieldValue( Fields.Parameters.FieldName, updateMetaParameter.Escape( newFieldName ) );

						if( _columnsCache.CheckColumnExists( Database, targetParameterGroup.TableName, existingFieldName, true ) )
						{
							// The FixValue scopes restore PreviousState and FieldName when
							// disposed. Inside them PreviousState is serialized with the old
							// column name, so the delta later reads FieldName as changed from the
							// old name to the new one; the inner scope has already restored the
							// new name by the time the DDL is built.
							using( new FixValue<String>( parameterInfo, nameof( ParameterInfo.PreviousState ), parameterInfo.PreviousState ) )
							{
								using( new FixValue<String>( parameterInfo, nameof( ParameterInfo.FieldName ), parameterInfo.FieldName ) )
								{
									parameterInfo.FieldName = existingFieldName;
									parameterInfo.PreviousState = parameterInfo.Serialize();
								}

								// Passing an explicit one-item list makes
								// BuildUpdateParametersQuery handle just this parameter and skip
								// the group-wide status reset.
								BuildUpdateParametersQuery(
									targetParameterGroup,
									batch,
									importContext,
									new List<Batch>(),
									new List<ParameterInfo>( 1 ) { parameterInfo } );
							}
						}
					}

					batch.Execute( $"{nameof( SaveParameterInfo )}" );
				}

				// A new parameter without a name gets one generated from the inserted row, which
				// needs its Key.Id, and that name is written back to metadata.
				if( isNew && String.IsNullOrEmpty( parameterInfo.FieldName ) )
				{
					var newFieldName = ObjectNameGenerator.GetTableColumnName( parameterInfo, Database );
					UpdateQueryBuilder.Create<SystemTables>( SystemTables.Parameters, Database )
						.SetQueryName( "79D3D84F-F706-44DB-9B5A-85AC2254FE2C" )
						.SetFieldValue( Fields.Parameters.FieldName, Database.Escape( newFieldName ) )
						.WithTerm( Fields.Parameters.PK, OperationType.Equal, parameterInfo.Key.Id ).ExecuteNonQuery();

					parameterInfo.FieldName = newFieldName;
				}

				// Switching the list type to None deletes an existing parameter's list values.
				// Otherwise supplied values are saved in full, or, during import, only the updated
				// ones.
				if( parameterInfo.ListType == ParameterValueListType.None )
				{
					if( !isNew )
						ListValuesGateway.DeleteListValues( parameterInfo.Key.Id );
				}
				else if( parameterInfo.ListValues != null )
				{
					if( importContext == null )
						SaveListValues( parameterInfo, parameterInfo.ListValues );
					else
						SaveListValues( parameterInfo, parameterInfo.ListValues.GetUpdatedValues(), importContext );
				}

				// The group's cached parameters are dropped so the next read reloads them.
				ParameterGroupCache.Remove( parameterInfo.GroupId );
			}

			// Logged after the session ends, comparing the earlier snapshot with the saved
			// parameter.
			WriteStructureLogEventSaveReferenceParameter( this, targetParameterGroup, parameterInfo, structureLogPreparedParameter );

			// Imports record the id and Guid pair, but only when an id was assigned.
			if( importContext != null && parameterInfo.Key.Id != 0 )
				importContext.RegisterNewImportedObject( new GuidKey( parameterInfo.Key.Id, parameterInfo.Key.Guid ), ImportedObjectType.Parameter );

			// The "s_" early return yields 0 instead of an id.
			return parameterInfo.Key.Id;
		}

		/// <summary>
		/// Applies only to an import with a known existing string parameter and a positive new
		/// length. Old 200 and new 50 checks the data; old -1 also checks; old 50 and new 200
		/// returns false without a query.
		/// </summary>
		internal Boolean IsParameterTruncationNotAllowed( ImportContext importContext, ParameterInfo parameter, ParameterInfo existingParameter )
		{
			if( importContext != null && existingParameter != null && ParameterTypeInfo.IsString( parameter.ParameterType ) && parameter.Length > 0 )
			{
				if( existingParameter.Length > parameter.Length || existingParameter.Length == -1 )
					return ExistsValuesWithLengthGreaterThan( parameter );
			}

			return false;
		}

		#endregion

		#region Import

		/// <summary>
		/// Without an explicit list, only the group's non-extended parameters are taken whose
		/// activity status is not Normal and whose calculation type is not ExpressionS. Because ??
		/// binds looser than member access, an explicit list is used unfiltered.
		/// </summary>
		internal virtual void BuildUpdateParametersQuery( ParameterGroup group, Batch batch, ImportContext importContext, List<Batch> batches, List<ParameterInfo> parameters = null )
		{
			var modifiedParameters = parameters ?? ( group.Parameters ?? new ParameterInfoCollection() )
				.Where( x => !x.IsExtended && x.ActivityStatus != ParameterActivityStatus.Normal && x.CalculationType != ParameterCalculationType.ExpressionS )
				.ToList();

			// The first and last flags become disableIndexes and enableIndexes. With three
			// parameters the first gets (true, false), the middle (false, false) and the last
			// (false, true); a single parameter gets (true, true).
			foreach( var parameter in modifiedParameters )
				BuildQuerySaveModifiedParameter(
					parameter,
					group,
					batch,
					importContext,
					batches,
					parameter == modifiedParameters[ 0 ],
					parameter == modifiedParameters[ modifiedParameters.Count - 1 ] );

			// Only the group-wide mode resets every parameter of the group to Normal afterwards.
			if( parameters != null )
				return;

			BuildQueryUpdateParametersTableAfterActivate( group, batch );
		}

		/// <summary>
		/// Builds all column changes one parameter needs by comparing its previous and current
		/// state. Most work is queued in batch, while index queries go to batches.
		/// clearFieldExistence forces the add-column path, which the retype recursion uses to
		/// obtain an ADD in the new type.
		/// </summary>
		private void BuildQuerySaveModifiedParameter( ParameterInfo parameter, ParameterGroup group, Batch batch, ImportContext importContext, List<Batch> batches,
			Boolean disableIndexes = true, Boolean enableIndexes = true, Boolean clearFieldExistence = false )
		{
			var tableName = group.TableName;
			var fieldName = parameter.FieldName;
			var parameterTypeId = parameter.RealParameterType;

			// The delta maps property names to value pairs taken from PreviousState and the
			// current object; null or empty means nothing changed.
			var parameterDelta = parameter.GetDeltaFromStates();

			// Drops entries needing no DDL and reports a previous column name only when that old
			// column still exists.
			PrepareParameterDelta( Database, tableName, parameterDelta, out var previousFieldName );

			// Null when no column with the current name exists, which means the column has to be
			// added.
			var targetFieldName = _columnsCache.CheckColumnExists( Database, tableName, fieldName, true ) ? fieldName : null;
			var addParameterField = targetFieldName == null;

			// Any remaining delta or a performed encryption change counts as a data change, which
			// later enables replacing nulls.
			var addCharacterTypeParameterInfoForImport = !parameterDelta.IsNullOrEmpty();
			var isEncrypted = ProcessEncryptedParameter( group, parameterDelta, parameter, targetFieldName, out var prevFieldLength, out var columnEncrypted );

			addCharacterTypeParameterInfoForImport |= isEncrypted;

			addParameterField |= clearFieldExistence;

			var needEncryptField = !addParameterField && addCharacterTypeParameterInfoForImport;
			// Rename case: the old column exists and the new one does not, so nothing is added and
			// the column is renamed in the default-constraint block below.
			var addParameterFieldWithRename = previousFieldName != null && targetFieldName == null;

			// Only a real add, not a rename, starts out needing an alter query.
			var alterField = addParameterField && !addParameterFieldWithRename;

			// alterNullable starts as the parameter's current nullability and is overridden by the
			// delta's first Nullable value when present.
			var needNotNullConstraint = !parameter.Nullable;
			var alterNullable = !needNotNullConstraint;

			ParameterInfo parameterInfo = null;
			Batch createNewTypedParameterQuery = null;

			if( !parameterDelta.IsNullOrEmpty() )
			{
				// The index is dropped when the delta's first IsIndexed value is true and its
				// second is false.
				if( parameterDelta.TryGetValue( nameof( ParameterInfo.IsIndexed ), out var isIndexed ) && (Boolean)isIndexed.Item1 && !(Boolean)isIndexed.Item2 )
				{
					ParameterGroupIndexesBuilder.DropParameterIndex( Database, group, parameter, batches );
				}

				if( parameterDelta.TryGetValue( nameof( ParameterInfo.Nullable ), out var nullable ) )
				{
					alterNullable = (Boolean)nullable.Item1;

					var parameterNullable = (Boolean)nullable.Item2;
					// An alter is needed when the two Nullable values differ.
					alterField = alterField || alterNullable && !parameterNullable || !alterNullable && parameterNullable;
				}

				// A type change on an existing column clones the parameter and recurses with
				// clearFieldExistence set, so createNewTypedParameterQuery holds an ADD of the
				// column in its new type.
				if( !addParameterField && parameterDelta.TryGetValue( nameof( ParameterInfo.ParameterType ), out var parameterType ) )
				{
					parameterInfo = (ParameterInfo)parameter.Clone();
					createNewTypedParameterQuery = new Batch( Database );

					BuildQuerySaveModifiedParameter(
						parameterInfo,
						group,
						createNewTypedParameterQuery,
						importContext,
						new List<Batch>( 1 ),
						true,
						true,
						true );
				}
			}

			// Denormalization queries go into the batch ahead of the column changes.
			var denormalizationAdded = TryAddDenormalizationQueries( batch, group, parameter, parameterDelta );

			// Column objects are dropped before altering an existing column with a real change,
			// unless encryption already rebuilt it or only NormalizedFieldName changed.
			if( !columnEncrypted && needEncryptField && CanDropColumnObjects( parameterDelta ) )
				batch.AddQuery( new DropColumnObjectsQuery( tableName, fieldName, Database ).SetQueryName( "AAF2B4EC-56BB-499E-B0E8-E54DEEE9232B" ) );

			// A retype is finished by the rename, copy and drop sequence, so size, nullability,
			// default and index handling is skipped here.
			if( null != parameterInfo )
			{
				AddChangeParameterTypeQueries( parameter, batch, createNewTypedParameterQuery, tableName, fieldName );
				return;
			}

			AlterFieldQueryBuilder alterFieldQuery = null;
			AlterFieldQueryBuilder alterNullableQuery = null;
			AlterFieldQueryBuilder alterFieldSizeQuery = null;

			EscapedValue defaultValue = null;

			// A default is needed only for NOT NULL: the parameter's own parsed default first,
			// otherwise the default of its type.
			if( needNotNullConstraint && !Database.TryParseDefaultValue( parameter, null, out defaultValue ) )
				defaultValue = Database.Escape( ParameterTypeInfo.GetDefaultValue( parameter.ParameterType ) );

			if( alterField )
			{
				// The column is first altered or added as nullable. For an existing column, NOT
				// NULL comes in a second alter after nulls have been replaced.
				alterFieldQuery = new AlterFieldQueryBuilder( tableName, fieldName, parameterTypeId, Database )
				{
					Add = addParameterField,
					ColumnEncrypted = columnEncrypted,
					Size = parameter.RealLength,
					Nullable = true
				}.SetQueryName( "69AA941C-11A7-42EB-B6A6-DC71D808B545" );

				if( !addParameterField && needNotNullConstraint )
				{
					alterNullableQuery = new AlterFieldQueryBuilder( tableName, fieldName, parameterTypeId, Database )
					{
						Add = false,
						ColumnEncrypted = columnEncrypted,
						DefaultValue = (String)defaultValue,
						Size = parameter.RealLength,
						Nullable = false
					}.SetQueryName( "36EDC8AD-7482-4E9A-BE0C-FD3ACCFC50B0" );
				}
			}

			if( addParameterField )
			{
				// A freshly added column takes its default and final nullability directly in the
				// single ADD query.
				if( !addParameterFieldWithRename )
				{
					alterFieldQuery.DefaultValue = (String)defaultValue;
					alterFieldQuery.Nullable = !needNotNullConstraint;

					batch.AddQuery( alterFieldQuery );
				}
			}
			else if( !columnEncrypted )
			{
				// Size changes on existing string columns are skipped for encrypted parameters.
				// Previous 100 and new 50 truncates values and then shrinks; previous 50 and new
				// 100 only widens; a previous -1 truncates; a new length 0 changes nothing.
				var parameterSize = parameter.Length;

				if( ParameterTypeInfo.IsString( parameter.ParameterType ) )
				{
					if( parameterSize > 0 )
					{
						if( !parameter.Encrypted )
						{
							String queryName = null;

							if( parameterSize < prevFieldLength || prevFieldLength < 0 )
							{
								BuildTruncateParameterQuery( group, parameter, prevFieldLength, batch );
								queryName = "BE4910A1-D276-44BB-A4B4-22149D1C8FFA";
							}
							else if( parameterSize > prevFieldLength )
							{
								queryName = "2DAFD8A7-C350-4E78-AF95-49F823819969";
							}

							if( queryName != null )
							{
								alterFieldSizeQuery = CreateChangeFieldSizeQuery( tableName, parameter, parameterSize, (String)defaultValue );
								batch.AddQuery( alterFieldSizeQuery.SetQueryName( queryName ) );
							}
						}
					}
					else if( parameterSize < 0 && prevFieldLength > 0 )
					{
						alterFieldSizeQuery = CreateChangeFieldSizeQuery( tableName, parameter, parameterSize, (String)defaultValue );
						batch.AddQuery( alterFieldSizeQuery.SetQueryName( "6547D089-E974-47F3-93AB-75B98B394E96" ) );
					}
				}

				if( alterFieldQuery != null )
					batch.AddQuery( alterFieldQuery );

				if( needNotNullConstraint )
				{
					// Nulls are replaced only after a real change and when the column was nullable
					// before.
					var needUpdateNullValues = addCharacterTypeParameterInfoForImport && alterNullable;

					if( needUpdateNullValues )
					{
						var updateNullValuesQuery = ReplaceAllNullValues( group, parameter, defaultValue );

						if( updateNullValuesQuery != null )
						{
							// Runs at batch execution time. Indexes are disabled only for the
							// first parameter and re-enabled only for the last. On an exception,
							// indexes are re-enabled through a cloned Database and restoreIndexes
							// is cleared so finally does not repeat it; the exception is not
							// rethrown.
							var updateAction = new ActionQuery( Database, () =>
							{
								var groupTableName = group.TableName;
								var restoreIndexes = enableIndexes;

								try
								{
									if( disableIndexes )
										DisableTableIndexesQueryBuilder.Create( groupTableName, true, Database );

									updateNullValuesQuery.ExecuteNonQuery();
								}
								catch( Exception )
								{
									var dataBase = Database.Clone();
									DisableTableIndexesQueryBuilder.Create( groupTableName, false, dataBase );
									restoreIndexes = false;
								}
								finally
								{
									if( restoreIndexes )
										DisableTableIndexesQueryBuilder.Create( groupTableName, false, Database );
								}
							} );

							batch.AddQuery( updateAction );
						}
					}

					// The NOT NULL alter comes after null replacement, so no null remains when the
					// constraint is applied.
					if( alterNullableQuery != null )
						batch.AddQuery( alterNullableQuery );
				}
			}

			// Defaults are reset either on a rename or on an existing column whose DefaultValue
			// changed and which received no size or nullability alter. Example: only DefaultValue
			// changed gives true; a resize together with a default change gives false.
			var needSetDefaultConstraint = ( !addParameterField && alterFieldSizeQuery == null && alterNullableQuery == null || addParameterFieldWithRename )
				&& ( parameterDelta.ContainsKey( nameof( ParameterInfo.DefaultValue ) ) || addParameterFieldWithRename );

			if( needSetDefaultConstraint )
			{
				var dropDefaultTargetFieldName = addParameterFieldWithRename ? previousFieldName : fieldName;
				var defaultConstraintName = GetDefaultConstraintName( tableName, dropDefaultTargetFieldName );

				// The constraint is first dropped by its generated name, tolerating failure, then
				// dropped again by column. After that the column is renamed if needed, re-altered
				// with its final nullability, and given the new default.
				var dropDefaultConstraint = new ActionQuery( Database, () =>
				{
					new DropDefaultConstraintQueryBuilder( tableName, dropDefaultTargetFieldName, defaultConstraintName, Database ).TryExecuteNonQuery();
				} );

				batch.AddQuery( dropDefaultConstraint );
				batch.AddQuery( new DropDefaultConstraintQueryBuilder( tableName, dropDefaultTargetFieldName, Database ) );

				if( addParameterFieldWithRename )
					batch.AddQuery( new ActionQuery( Database, () => { new RenameFieldQueryBuilder( tableName, previousFieldName, fieldName, Database ).ExecuteNonQuery(); } ) );

				alterFieldQuery = new AlterFieldQueryBuilder( tableName, fieldName, parameterTypeId, Database )
				{
					Add = false,
					ColumnEncrypted = columnEncrypted,
					Size = parameter.RealLength,
					Nullable = parameter.Nullable
				}.SetQueryName( "DA6C774C-990A-4A5E-B491-CD0C4F9AFFEE" );

				batch.AddQuery( alterFieldQuery );

				if( defaultValue != null )
				{
					// On SQL Server the new constraint name comes from MsSqlExtensions, elsewhere
					// from the "DF_" generator.
					defaultConstraintName = GetDefaultConstraintName( tableName, fieldName, DatabaseServer == DatabaseServerType.SqlServer );
					batch.AddQuery( new AddDefaultConstraintQueryBuilder( tableName, fieldName, defaultConstraintName, (String)defaultValue, Database ) );
				}
			}

			// The index is rebuilt when requested and possible, but not for a column just rebuilt
			// by encryption.
			if( parameter.IsIndexed && parameter.CanBeIndexed && !columnEncrypted )
				ParameterGroupIndexesBuilder.BuildParameterIndex( Database, group, parameter, batches );

			if( denormalizationAdded )
			{
				// Cleared so the normalize batch builds from the parameter without its old
				// normalized field.
				parameter.NormalizedFieldName = null;
				batch.AddBatch( new NormalizedParametersGateway( this ).BuildNormalizeParameterBatch( group.Key.Id, parameter, false ) );
			}
		}

		private String GetDefaultConstraintName( String targetTableName, String targetFieldName, Boolean forSqlServer = false )
		{
			// Non-SQL-Server names use the "DF_" prefix pattern from DbSystemObjectsNameFactory.
			if( !forSqlServer )
				return DbSystemObjectsNameFactory.GenerateDefaultConstraintName( Database, targetTableName, targetFieldName, "DF_" );

			return MsSqlExtensions.GetDefaultConstraintName( Database, targetTableName, targetFieldName );
		}

		/// <summary>
		/// True for any real change except a delta that holds only NormalizedFieldName.
		/// </summary>
		private static Boolean CanDropColumnObjects( ObjectStatesDelta parameterDelta )
		{
			if( parameterDelta.IsNullOrEmpty() )
				return false;

			if( parameterDelta.ContainsKey( nameof( ParameterInfo.NormalizedFieldName ) ) && parameterDelta.Count == 1 )
				return false;

			return true;
		}

		/// <summary>
		/// Retypes a column in place. The old column is renamed to a unique "abc" name, the clone's
		/// queries re-create the original name in the new type, values are copied back (cast to
		/// string for string types), and the temporary column is dropped. Example: Price becomes
		/// abcN, a new Price is added, Price is set to abcN, and abcN is dropped.
		/// </summary>
		private void AddChangeParameterTypeQueries( ParameterInfo parameterInfo, Batch batch, Batch createNewTypedParameterBatch, String tableName, String fieldName )
		{
			var sourceFieldIdentifier = Field( fieldName );
			var newFieldName = "abc" + UniqueNaming.GenerateGlobalUniqueNumber();
			var newFieldIdentifier = Field( newFieldName );
			var newFieldString = ParameterTypeInfo.IsString( parameterInfo.ParameterType ) ? SysFunc.CastToString( newFieldIdentifier ) : newFieldIdentifier;

			batch.AddQuery( new RenameFieldQueryBuilder( tableName, sourceFieldIdentifier, newFieldIdentifier, Database ) );

			ActionQuery actionQuery;

			foreach( var execution in createNewTypedParameterBatch )
			{
				var query = execution.Query;
				var alterFieldQuery = query as AlterFieldQueryBuilder;

				// The clone's ADD is wrapped so it runs through ExecuteNonQuery(true) at batch
				// time; every other query is reused as is.
				if( alterFieldQuery != null && alterFieldQuery.Add )
				{
					actionQuery = new ActionQuery( Database,
						() =>
						{
							alterFieldQuery.ExecuteNonQuery( true );
						} );

					batch.AddQuery( actionQuery.SetQueryName( "701E7127-D71C-461A-9397-B3C67DFF918E" ) );
				}
				else
				{
					batch.AddQuery( query );
				}
			}

			var updateNewTypeParameterValuesQuery = UpdateQueryBuilder.Create( Table( tableName ), Database )
					.SetFieldValue( sourceFieldIdentifier, newFieldString );

			actionQuery = new ActionQuery( Database,
				() =>
				{
					// The copy uses TryExecuteNonQuery(true) rather than ExecuteNonQuery.
					updateNewTypeParameterValuesQuery.TryExecuteNonQuery( true );
				} );

			batch.AddQuery( actionQuery.SetQueryName( "1021C90C-C205-4041-86A2-196E64D5485B" ) );

			batch.AddQuery( new DropFieldQueryBuilder( tableName, newFieldName, Database ) );

			// UserControl is reset to the empty string value in metadata after a type change.
			var updateMetaParameter = UpdateQueryBuilder.Create<SystemTables>( SystemTables.Parameters, Database )
				.SetFieldValue( Fields.Parameters.UserControl, Database.ValuesManager.EmptyStringValue )
				.WithTerm( Fields.Parameters.PK, OperationType.Equal, parameterInfo.Key.Id );

			batch.AddQuery( updateMetaParameter );
		}

		/// <summary>
		/// Returns true when denormalization queries were added or considered. The id-based path is
		/// tried first. Otherwise the delta's length and normalized name, falling back to current
		/// values, are compared with the current ones; equal values return false. Different values
		/// denormalize a clone carrying those values when allowed, and return true either way.
		/// </summary>
		private Boolean TryAddDenormalizationQueries( Batch batch, ParameterGroup group, ParameterInfo parameterInfo, ObjectStatesDelta parameterDelta )
		{
			var gateway = new NormalizedParametersGateway( this );

			if( gateway.CanDenormalizeParameter( group.Key.Id, parameterInfo.Key.Id, false ) )
			{
				batch.AddBatch( gateway.BuildDenormalizeParameterBatch( group.Key.Id, parameterInfo.Key.Id ) );
			}
			else
			{
				var length = ValuesHelper.GetInt32Value( parameterDelta[ nameof( ParameterInfo.Length ) ], parameterInfo.Length );
				var normalizedFieldName = ValuesHelper.GetStringValue( parameterDelta[ nameof( ParameterInfo.NormalizedFieldName ) ], parameterInfo.NormalizedFieldName );

				if( length == parameterInfo.Length && normalizedFieldName == parameterInfo.NormalizedFieldName )
					return false;

				var parameter = (ParameterInfo)parameterInfo.Clone();

				parameter.Length = length;
				parameter.NormalizedFieldName = normalizedFieldName;

				if( gateway.CanDenormalizeParameter( parameter, false ) )
					batch.AddBatch( gateway.BuildDenormalizeParameterBatch( parameter ) );
			}

			return true;
		}

		/// <summary>
		/// FieldName is always removed after it is captured, so renames never reach the generic
		/// change checks. previousFieldName survives only if it is non-empty and that column
		/// exists.
		/// </summary>
		private void PrepareParameterDelta( DatabaseGateway database, String tableName, ObjectStatesDelta parameterDelta, out String previousFieldName )
		{
			previousFieldName = null;

			if( parameterDelta.IsNullOrEmpty() )
				return;

			if( parameterDelta.TryGetValue( nameof( ParameterInfo.FieldName ), out var item ) )
			{
				previousFieldName = (String)parameterDelta[ nameof( ParameterInfo.FieldName ) ];
				if( String.IsNullOrEmpty( previousFieldName ) || !_columnsCache.CheckColumnExists( database, tableName, previousFieldName, true ) )
					previousFieldName = null;

				parameterDelta.Remove( nameof( ParameterInfo.FieldName ) );
			}

			if( parameterDelta.TryGetValue( nameof( ParameterInfo.ParameterType ), out item ) )
			{
				var parameterType = (ParameterTypeId)parameterDelta[ nameof( ParameterInfo.ParameterType ) ];
				var prevParameterType = (ParameterTypeId)parameterDelta[ nameof( ParameterInfo.ParameterType ), false ];

				// A type change is dropped when the two types are compatible and map to the same
				// language type name, so no retype sequence is built.
				if( ParameterTypeInfo.GetTypesCompatibility( parameterType, prevParameterType ) == TypesCompatibility.Compatible )
				{
					if( String.Equals( ParameterTypeInfo.GetLanguageType( parameterType ).Name, ParameterTypeInfo.GetLanguageType( prevParameterType ).Name ) )
						parameterDelta.Remove( nameof( ParameterInfo.ParameterType ) );
				}
			}

			if( parameterDelta.TryGetValue( nameof( ParameterInfo.NormalizedFieldName ), out item ) )
			{
				var normalizedFieldName = (String)parameterDelta[ nameof( ParameterInfo.NormalizedFieldName ) ];
				var prevNormalizedFieldName = (String)parameterDelta[ nameof( ParameterInfo.NormalizedFieldName ), false ];

				// A NormalizedFieldName change between two empty values is not a change.
				if( String.IsNullOrEmpty( normalizedFieldName ) && String.IsNullOrEmpty( prevNormalizedFieldName ) )
					parameterDelta.Remove( nameof( ParameterInfo.NormalizedFieldName ) );
			}
		}

		/// <summary>
		/// Resizes without changing encryption; Nullable is left at the builder's default.
		/// </summary>
		private AlterFieldQueryBuilder CreateChangeFieldSizeQuery( String tableName, ParameterInfo parameter, Int32 length, String defaultValue )
		{
			return new AlterFieldQueryBuilder( tableName, parameter.FieldName, parameter.RealParameterType, Database )
			{
				Add = false,
				ColumnEncrypted = false,
				Size = length,
				DefaultValue = defaultValue
			};
		}

		private UpdateQueryBuilder ReplaceAllNullValues( ParameterGroup group, ParameterInfo parameter, EscapedValue defaultValue )
		{
			// Without a usable default, nulls cannot be replaced, so any existing null aborts the
			// save and no update is returned.
			if( defaultValue == null || defaultValue.IsNull )
			{
				ThrowIfColumnContainNull( group, parameter );
				return null;
			}

			var updateNullValues = UpdateQueryBuilder.Create( group, Database )
				.SetQueryName( "BuildQuerySaveModifiedParameter::Replace all null values" );

			ParameterTypeId parameterType;
			// When the column exists and its stored type is the same type as the parameter's, the
			// default is replaced by the default of the stored type.
			var fieldDescription = GetFieldDescriptionQuery.GetDescription( group.TableName, parameter.FieldName, Database );

			if( fieldDescription != null )
			{
				parameterType = fieldDescription.FieldType;

				if( ParameterTypeInfo.GetTypesCompatibility( parameterType, parameter.ParameterType ) == TypesCompatibility.SameType )
				{
					var existingDefaultValue = ParameterTypeInfo.GetDefaultValue( parameterType );
					defaultValue = updateNullValues.Escape( existingDefaultValue, parameterType );
				}
			}
			else
			{
				parameterType = parameter.ParameterType;
			}

			updateNullValues.SetFieldValue( parameter, defaultValue );
			// Updates only rows where the column IS NULL.
			updateNullValues.Where.AddTerm( parameter, OperationType.Is, Database.ValuesManager.NullValueString );

			// String columns also have their empty strings replaced, decided by the stored type
			// when it is known.
			if( ParameterTypeInfo.IsString( parameterType ) )
				ReplaceEmptyStringValuesToDefaultValue( updateNullValues, parameter );

			return updateNullValues;
		}

		private void ThrowIfColumnContainNull( ParameterGroup parameterGroup, ParameterInfo parameter )
		{
			// Fetches the ObjectID of the first row where the column is null; a result greater
			// than 0 means such a row exists.
			var nullCount = SelectQueryBuilder.Create( parameterGroup, Database )
				.First()
				.AddField( SystemFields.ObjectID )
				.WhenIsNull( parameter )
				.ExecuteInt();

			if( nullCount > 0 )
				throw new InvalidOperationException( String.Format( Texts.ColumnContainNullException, parameterGroup.TableName, parameter.FieldName ) );
		}

		private void ReplaceEmptyStringValuesToDefaultValue( UpdateQueryBuilder updateNullValues, ParameterInfo parameter )
		{
			if( DatabaseServer != DatabaseServerType.Oracle )
			{
				// The WHERE switches to OR, so rows that are null or equal to the empty string are
				// updated.
				updateNullValues.Where.LogicalOperator = LogicalOperatorType.Or;
				updateNullValues.Where.AddTerm( parameter, OperationType.Equal, updateNullValues.Escape( String.Empty ) );
			}
			else
			{
				ReplaceOracleEmptyStringValuesToDefaultValue( updateNullValues, parameter );
			}
		}

		/// <summary>
		/// Oracle keeps an empty string as NULL, which the IS NULL term already takes; an empty CLOB
		/// is not NULL, so a CLOB column is also matched on a zero length.
		/// </summary>
		private void ReplaceOracleEmptyStringValuesToDefaultValue( UpdateQueryBuilder updateNullValues, ParameterInfo parameter )
		{
			if( !parameter.IsClob() )
				return;

			updateNullValues.Where.LogicalOperator = LogicalOperatorType.Or;
			updateNullValues.Where.AddTerm( Database.SystemFunctions.TextBlobLength( Field( parameter.FieldName ) ), OperationType.Equal, 0 );
		}

		/// <summary>
		/// Marks every parameter of the group Normal once the DDL is queued. PreviousState is
		/// cleared only when that column exists, which ends any pending delta.
		/// </summary>
		private void BuildQueryUpdateParametersTableAfterActivate( ParameterGroup group, Batch batch )
		{
			var updateParametersTable = UpdateQueryBuilder.Create<SystemTables>( SystemTables.Parameters, Database )
				.SetQueryName( "BuildQueryUpdateParametersTableAfterActivate" )
				.SetFieldValue( Fields.Parameters.ActivityStatus, (Int32)ParameterActivityStatus.Normal )
				.WithTerm( Fields.Parameters.GroupID, OperationType.Equal, group.Key.Id );

			if( _columnsCache.CheckColumnExists<SystemTables, Fields.Parameters>( Database, SystemTables.Parameters, Fields.Parameters.PreviousState ) )
				updateParametersTable.SetFieldValue( Fields.Parameters.PreviousState, Database.ValuesManager.NullValueString );

			batch.AddQuery( updateParametersTable );
		}

		private void BuildTruncateParameterQuery( ParameterGroup group, ParameterInfo parameter, Int32 prevFieldLength, Batch batch )
		{
			// Nothing is truncated when growing from a known length; a previous -1 or any shrink
			// proceeds.
			if( parameter.Length > prevFieldLength && prevFieldLength >= 0 )
				return;

			switch( DatabaseServer )
			{
				case DatabaseServerType.SqlServer:
				case DatabaseServerType.PostgreSql:
				{
					var updateQuery = UpdateQueryBuilder.Create( group, Database );
					// Cuts values to the new length with LEFT, only on rows whose LENGTH is
					// longer.
					updateQuery.SetFieldValue( parameter, SysFunc.Left( Field( parameter ), parameter.Length ) );
					updateQuery.Where.AddTerm( SysFunc.Length( Field( parameter ) ), OperationType.GreaterThan, parameter.Length );
					batch.AddQuery( updateQuery );
					break;
				}

				case DatabaseServerType.Oracle:
				{
					BuildOracleTruncateParameterQuery( group, parameter, prevFieldLength, batch );
					break;
				}

				default:
					// Only SQL Server, PostgreSQL and Oracle are handled.
					throw new NotSupportedException( DatabaseServer.ToString() );
			}
		}

		private void BuildOracleTruncateParameterQuery( ParameterGroup group, ParameterInfo parameter, Int32 prevFieldLength, Batch batch )
		{
			if( parameter.Length > prevFieldLength && prevFieldLength >= 0 )
				return;

			String fieldDataType;

			using( var existingFieldDescription = new GetFieldDescriptionQuery( group.TableName, parameter.FieldName, Database ).ExecuteReader() )
			{
				// The second column of the field description gives the stored data type.
				existingFieldDescription.Read();
				fieldDataType = existingFieldDescription.GetString( 1 );
			}

			// NCLOB columns are measured with the text-blob length function, and other types with
			// LENGTH.
			var functionName = "NCLOB".Equals( fieldDataType, StringComparison.CurrentCultureIgnoreCase ) ? SysFunc.TextBlobLength( Field( parameter ) ) : SysFunc.Length( Field( parameter ) );

			var updateQuery = UpdateQueryBuilder.Create( group, Database );
			updateQuery.SetFieldValue( parameter, SysFunc.Left( Field( parameter ), parameter.Length ) );
			updateQuery.Where.AddTerm( functionName, OperationType.GreaterThan, parameter.Length );
			batch.AddQuery( updateQuery );
		}

		/// <summary>
		/// Returns false when there is no existing column or neither certificate is set. Otherwise
		/// it rebuilds the column: values are encrypted, decrypted or re-encrypted into a temporary
		/// column, the original column is dropped, and the temporary one is renamed to the
		/// original. This runs immediately, and columnEncrypted is then set. prevFieldLength comes
		/// from the delta's Length, falling back to the current length.
		/// </summary>
		private Boolean ProcessEncryptedParameter( ParameterGroup group, ObjectStatesDelta delta, ParameterInfo parameter, string existingFieldName, out Int32 prevFieldLength, out Boolean columnEncrypted )
		{
			columnEncrypted = false;

			var hasDelta = delta != null;
			prevFieldLength = hasDelta ? ValuesHelper.GetInt32Value( delta[ nameof( ParameterInfo.Length ) ], parameter.Length ) : parameter.Length;

			// Оригинальный сертификат (БД)
			var oldCertificateGuid = hasDelta ? ValuesHelper.GetGuidValue( delta[ nameof( ParameterInfo.CertificateGuid ) ], Guid.Empty ) : Guid.Empty;

			// Изменённый сертификат (Параметр)
			var newCertificate = hasDelta ? ValuesHelper.GetGuidValue( delta[ nameof( ParameterInfo.CertificateGuid ), false ], Guid.Empty ) : Guid.Empty;

			// existingFieldName takes precedence over the delta or current name for reading source
			// values.
			var fieldName = hasDelta ? ValuesHelper.GetStringValue( delta[ nameof( ParameterInfo.FieldName ) ], parameter.FieldName ) : parameter.FieldName;

			if( !String.IsNullOrEmpty( existingFieldName ) )
				fieldName = existingFieldName;

			if( existingFieldName == null || ( Guid.Empty.Equals( oldCertificateGuid ) && Guid.Empty.Equals( newCertificate ) ) )
				return false;

			var createNewFieldQuery = new Batch( Database );
			var encryptFieldQuery = new Batch( Database );

			// Операция Encrypt
			// -- Сертификата не было, а теперь указан => Шифруем
			var encryptParameter = Guid.Empty.Equals( oldCertificateGuid ) && !Guid.Empty.Equals( newCertificate );

			// Операция Decrypt
			// -- Сертификат существовал, но был удалён => Дешифруем
			var decryptParameter = !Guid.Empty.Equals( oldCertificateGuid ) && Guid.Empty.Equals( newCertificate );

			// Операция изменения
			// -- Сертификат существовал и был изменён => Декодируем предыдущим сертификатом и Шифруем новым
			var reencryptParameter = !Guid.Empty.Equals( oldCertificateGuid ) && !Guid.Empty.Equals( newCertificate );

			// The temporary name is "Col_" followed by a new Guid's bytes written as decimal
			// numbers and joined, so bytes 12 and 200 contribute "12200".
			var tempFieldName = $"Col_{String.Join( String.Empty, Guid.NewGuid().ToByteArray() )}";

			var fieldParameterType = parameter.RealParameterType;
			var fieldParameterLength = parameter.RealLength;
			// Decryption creates the column with the declared type and length; the other cases use
			// RealParameterType and RealLength.
			if( decryptParameter )
			{
				fieldParameterType = parameter.ParameterType;
				fieldParameterLength = parameter.Length;
			}

			var addNewField = new AlterFieldQueryBuilder( group.TableName, tempFieldName, fieldParameterType, Database )
			{
				Add = true,
				Size = fieldParameterLength,
				Nullable = !decryptParameter && parameter.Nullable,
			};

			EscapedValue defaultValue = null;
			// A NOT NULL column needs a default, either the parameter's parsed default or its type
			// default.
			if( !parameter.Nullable || !addNewField.Nullable )
			{
				if( !Database.TryParseDefaultValue( parameter, null, out defaultValue ) )
					defaultValue = addNewField.Escape( ParameterTypeInfo.GetDefaultValue( parameter.ParameterType ) );
			}

			addNewField.DefaultValue = (String)defaultValue;

			createNewFieldQuery.AddQuery( addNewField );

			if( encryptParameter )
			{
				var updateNewFieldQueryBuilder = ObjectsUpdateQueryBuilder.Create( Table( group.TableName ), Database );
				updateNewFieldQueryBuilder.EncryptionSupported = false;
				// The authenticator is each row's Key column when the group has that system field,
				// otherwise the group's Guid as a lowercase literal.
				updateNewFieldQueryBuilder.Authenticator = group.SystemParameters?.Contains( SystemFields.Key ) == true ? Field( group.TableName, SystemFields.Key ) : (String)Database.Escape( group.Key.Guid.ToString().ToLowerInvariant() );
				updateNewFieldQueryBuilder.SetFieldValue( Field( tempFieldName ), Database.GetEncryptionFieldValue( fieldName, parameter, updateNewFieldQueryBuilder.Authenticator, Field( parameter.FieldName ) ) );

				updateNewFieldQueryBuilder.FromTable = Table( group.TableName );
				encryptFieldQuery.AddQuery( updateNewFieldQueryBuilder );
			}

			if( decryptParameter )
			{
				var updateNewFieldQueryBuilder = ObjectsUpdateQueryBuilder.Create( Table( group.TableName ), Database );
				updateNewFieldQueryBuilder.EncryptionSupported = false;
				updateNewFieldQueryBuilder.Authenticator = group.SystemParameters?.Contains( SystemFields.Key ) == true ? Field( group.TableName, SystemFields.Key ) : (String)Database.Escape( group.Key.Guid.ToString().ToLowerInvariant() );
				updateNewFieldQueryBuilder.SetFieldValue( Field( tempFieldName ), Database.GetDecryptionSelectFieldName( fieldName, string.Empty, parameter, updateNewFieldQueryBuilder.Authenticator ) );

				updateNewFieldQueryBuilder.FromTable = Table( group.TableName );
				encryptFieldQuery.AddQuery( updateNewFieldQueryBuilder );
			}

			if( reencryptParameter )
			{
				var updateNewFieldQueryBuilder = ObjectsUpdateQueryBuilder.Create( Table( group.TableName ), Database );
				updateNewFieldQueryBuilder.EncryptionSupported = false;
				updateNewFieldQueryBuilder.Authenticator = group.SystemParameters?.Contains( SystemFields.Key ) == true ? Field( group.TableName, SystemFields.Key ) : (String)Database.Escape( group.Key.Guid.ToString().ToLowerInvariant() );

				// The source is rebuilt from PreviousState, or copied from the parameter if that
				// yields null, and given the old certificate. Values are decrypted with it and
				// then encrypted with the new one.
				var sourceParameter = ParameterInfoSerializationExtension.Deserialize<ParameterInfo>( parameter.PreviousState ) ?? new ParameterInfo( parameter );
				sourceParameter.CertificateGuid = oldCertificateGuid;

				updateNewFieldQueryBuilder.SetFieldValue( Field( tempFieldName ), Database.GetEncryptionFieldValue( fieldName, parameter, updateNewFieldQueryBuilder.Authenticator, Database.GetDecryptionSelectFieldName( fieldName, string.Empty, sourceParameter, updateNewFieldQueryBuilder.Authenticator ) ) );

				updateNewFieldQueryBuilder.FromTable = Table( group.TableName );
				encryptFieldQuery.AddQuery( updateNewFieldQueryBuilder );
			}

			if( encryptParameter || decryptParameter || reencryptParameter )
			{
				// Drops the original column's objects and the column itself, then moves the
				// temporary column into its name.
				encryptFieldQuery.AddQuery( new DropColumnObjectsQuery( group.TableName, parameter.FieldName, Database ) );
				encryptFieldQuery.AddQuery( new DropFieldQueryBuilder( Table( group.TableName ), parameter.FieldName, Database ) );
				encryptFieldQuery.AddQuery( new RenameFieldQueryBuilder( Table( group.TableName ), tempFieldName, parameter.FieldName, Database ) );
			}

			if( !encryptFieldQuery.IsEmpty )
			{
				// The batches run right away in their own committed session rather than in the
				// caller's batch, so the column is already rebuilt when the later queries run.
				using( var session = new DatabaseSession( Database, $"ActivateReference - {DateTime.UtcNow}", true ) )
				{
					createNewFieldQuery.Execute();
					encryptFieldQuery.Execute();
					session.Commit();
				}

				columnEncrypted = true;
			}

			return true;
		}

		/// <summary>
		/// Virtual so a subclass can supply a different group gateway or batch.
		/// </summary>
		internal virtual IParameterGroupsGateway CreateParameterGroupsGateway()
		{
			return new ParameterGroupsGateway( this );
		}

		internal virtual Batch CreateBatch()
		{
			return new Batch( Database );
		}
		#endregion

		#region DeleteParameterInfo

		/// <summary>
		/// Applies the same extended-parameter, group, access and activity checks as saving, then
		/// lets the writer delete the parameter. After that the group cache is cleared and the
		/// deletion is logged when structure logging is on.
		/// </summary>
		public override void DeleteParameterInfo( Int32 id )
		{
			var parameterInfo = GetParameter( id ) ?? throw Fault.Build( FaultType.ParameterNotFound );

			ExtendedParameterInfoValidator.ThrowIfExtendedParameter( parameterInfo );

			var parameterGroupsGateway = CreateParameterGroupsGateway();

			var parameterGroup = parameterGroupsGateway.GetParameterGroup( parameterInfo.GroupId, true, true, true ) ?? throw Fault.Build( FaultType.ParameterGroupNotFound );
			parameterGroupsGateway.CheckSaveParameterGroupAccess( parameterGroup, AccessCommandId.ReferenceChangeStructure );

			if( parameterGroup.ActivityStatus == GroupActivityStatus.NeedRegenerate )
				throw Fault.Build( FaultType.ReferenceIsNotActiveError );

			_parametersWriterWrapper.DeleteParameterInfo( this, parameterGroup, parameterInfo );

			using( new DatabaseSession( Database ) )
			{
				ParameterGroupCache.Remove( parameterInfo.GroupId );

				if( StructureLogContext.EnableStructureLog )
				{
					var messageWriter = new StructureLogWriteGateway( this );
					messageWriter.WriteEventDeleteReferenceParameter( parameterGroup, parameterInfo );
				}
			}
		}

		#endregion

		/// <summary>
		/// Returns ParameterInfoType.None for an unknown parameter, which SaveParameterInfo treats
		/// as new.
		/// </summary>
		public override ParameterInfoType GetParameterInfoType( Int32 id )
		{
			return _parameterInfoTypeHelperWrapper.GetParameterInfoType( Database, id );
		}

		public override ParameterInfoType GetParameterInfoType( GuidKey key )
		{
			return _parameterInfoTypeHelperWrapper.GetParameterInfoType( this, key );
		}
	}
}
