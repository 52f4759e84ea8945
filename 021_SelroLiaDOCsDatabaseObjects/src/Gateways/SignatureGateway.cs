using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Data.Common;
using System.Data;

using JetBrains.Annotations;
using NotNullAttribute = JetBrains.Annotations.NotNullAttribute;

using T = System.Collections.Generic.List<SelroLia.DOCs.Data.Signature>;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Data.Logging;
using SelroLia.DOCs.Data.Search;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.ChangingData;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.Database.Terms;
using SelroLia.DOCs.DatabaseObjects.Gateways.Logging;
using SelroLia.DOCs.DatabaseObjects.Gateways.Readers;
using SelroLia.DOCs.DatabaseObjects.Import;
using SelroLia.DOCs.DatabaseObjects.Logging;
using SelroLia.DOCs.ServerResources;
using Strings = SelroLia.DOCs.ServerResources.Strings;
using SelroLia.DOCs.ServerSetup.Configuration;
using System.Collections.Concurrent;
using SelroLia.DOCs.Data.Logging.AccessesLog;

namespace SelroLia.DOCs.DatabaseObjects.Gateways
{
	/// <summary>
	/// Шлюз подписей.
	/// </summary>
	[SuppressMessage("ReSharper", "LocalizableElement")]
	public sealed class SignatureGateway : Gateway
	{
		private const string _aliasSignatures = "s";

		/// <summary>
		/// Конструктор.
		/// </summary>
		/// <param name="database"> Шлюз к базе данных. </param>
		/// <param name="session"> Данные о клиентской сессии. </param>
		public SignatureGateway( DatabaseGateway database, ClientSessionData session ) : base ( database, session )
		{
		}

		/// <summary>
		/// Конструктор.
		/// </summary>
		/// <param name="gateway"> Шлюз к базе данных. </param>
		public SignatureGateway( Gateway gateway ) : base( gateway )
		{
		}

		/// <summary>
		/// Добавляет новую подпись.
		/// </summary>
		/// <param name="signature"> Подпись. </param>
		/// <returns> Подпись. </returns>
		public Signature AddSignature( Signature signature )
		{
			return AddSignature(signature, null, true);
		}

		/// <summary>
		/// Добавляет новую подпись.
		/// </summary>
		/// <param name="signature"> Подпись. </param>
		/// <returns> Подпись. </returns>
		public Signature AddSignature( Signature signature, ImportContext importContext, bool checkAccess = true, bool refreshActual = true )
		{
			if ( signature.ObjectId <= 0 || signature.ObjectVersion <= 0 || signature.ReferenceId <= 0 || signature.TypeId <= 0 )
			{
				GatewayLogger.Error( string.Format( Strings.Texts.SignatureAddingError, signature ) );
				return null;
			}

			using ( new DatabaseSession( Database ) )
			{
				ParameterGroupsGateway ParameterGroupsGw = new ParameterGroupsGateway( this );

				ParameterGroup signedObjectGroup = ParameterGroupsGw.GetParameterGroup( signature.ReferenceId );
                if (signedObjectGroup == null)
                {
                    GatewayLogger.Error(string.Format(Strings.Texts.GroupNotFoundFormat, signature.ReferenceId));
                    return null;
                }

                if ( !signedObjectGroup.SupportsSignature )
				{
					GatewayLogger.Error( string.Format( Strings.Texts.GroupNotSupportSignatures, signature.ReferenceId ) );
					return null;
				}

				// Проверка доступности
				if (importContext == null && checkAccess)
				{
					bool useSignature = signature.State != SignatureState.Undefined;
					int[] userIds = Session.Access.UserGroupIDs.Where(x => x > 0).ToArray();
					ValidateAccess(ParameterGroupsGw, signedObjectGroup, signature.ObjectId, signature.ObjectVersion, signature.TypeId, userIds, useSignature);
				}

				if ( signature.Date == default( DateTime ) )
					signature.Date = ObjectActionDateTimeProvider.GetDateTimeNow();

				// проверяем, что текущая сессия является системной
				// если нет, то перезаписываем сессию, на которую делается подписание (иначе возможно подписание на любую сессию, что не есть хорошо)
				if (importContext == null && signature.State == SignatureState.Signed)
				{
					if (signature.UserId <= 0 || !Session.IsSystem)
						signature.UserId = UserId;
				}

				if (refreshActual)
				{
					signature.Actual = importContext == null || !importContext.IsMergeMode;
				}

				InsertSignatureToDatabase( signature, signedObjectGroup );

				if ( signature.Key <= 0 )
				{
					GatewayLogger.Error(string.Format(Strings.Texts.SignatureAddingError, signature));
					return null;
				}

				// Если подписали то заполняем поля
				if (signature.State == SignatureState.Signed)
				{
					UpdateSignatureCredentialFields(signature);
				}

				if ( UseSignaturesLog( signedObjectGroup ) )
				{
					DataLogWriteSignaturesGateway DataLogWriteGw = new DataLogWriteSignaturesGateway( this, signedObjectGroup );
					DataLogWriteGw.LogAddSignature( signature );

					if (signature.State == SignatureState.Signed)
                    {
						DataLogWriteGw.LogSetSignature(signature, signature);
					}
				}

				return signature;
			}
		}

		/// <summary>
		/// Сохраняет информацию о подписи в БД.
		/// </summary>
		/// <param name="signature"> Подпись. </param>
		public Signature EditSignature( Signature signature )
		{
			if ( signature.Key <= 0 )
			{
				GatewayLogger.Warn( Strings.Texts.SignatureWithoutKeyCantBeChanged );
				return null;
			}

			using ( new DatabaseSession( Database ) )
			{
				ParameterGroupsGateway ParameterGroupsGw = new ParameterGroupsGateway( this );

				ParameterGroup signedObjectGroup = ParameterGroupsGw.GetParameterGroup( signature.ReferenceId );
				if ( signedObjectGroup?.SupportsSignature != true )
				{
					GatewayLogger.Warn( string.Format( Strings.Texts.GroupNotFoundOtNotSupportSignatures, signature.ReferenceId ) );
					return null;
				}

				bool useSignature = signature.State != SignatureState.Undefined;
				ValidateAccess(ParameterGroupsGw, signedObjectGroup, signature.ObjectId, signature.ObjectVersion, signature.TypeId, new[] { signature.UserId }, useSignature);

				signature.Date = ObjectActionDateTimeProvider.GetDateTimeNow();

				bool useSignaturesLog = UseSignaturesLog( signedObjectGroup );
				Signature prevSignatureFromDB = null;
				if ( useSignaturesLog )
				{
					// Если логируем подписи, то необходимо получить значения из БД до обновления
					// иначе не будет известна информация о старых key, objectPK, На случай компромисса подписи
					prevSignatureFromDB = GetSignatures( signature.ReferenceId, signature.ObjectId, signature.ObjectVersion )
											.Single( prevFromDB => prevFromDB.Key == signature.Key );
				}

				if ( UpdateDatabaseSignature( signature, signedObjectGroup ) > 0 )
				{
					if (signature.State == SignatureState.Signed)
					{
						UpdateSignatureCredentialFields(signature);
					}

					if ( useSignaturesLog )
					{
						DataLogWriteSignaturesGateway dataWriteLogSignaturesGateway =
							new DataLogWriteSignaturesGateway( this, signedObjectGroup );

                        if (signature.State == SignatureState.Signed)
                        {
							dataWriteLogSignaturesGateway.LogSetSignature(prevSignatureFromDB, signature);
						}
						else
						{
							dataWriteLogSignaturesGateway.LogUpdateSignature(prevSignatureFromDB, signature);
						}
					}

					return signature;
				}

				return null;
			}
		}

		/// <summary>
		/// Проверяет если такая подпись.
		/// </summary>
		bool TryCheckSignExists(Signature signature)
        {
			// Если ключ не заполнен, значит изменить нельзя
			if (signature.Key <= 0)
			{
				GatewayLogger.Warn(Strings.Texts.SignatureWithoutKeyCantBeChanged);
				return false;
			}

			if (!Session.IsSystem && signature.UserId != UserId)
			{
				GatewayLogger.Warn(string.Format(Strings.Texts.AttemptToAddSingnateOnBehalfOfOtherUser, signature.UserId, UserId));
				return false;
			}
			return true;
		}

		/// <summary>
		/// Получить Primary key для объекта, которому выполняется подпись.
		/// </summary>
		bool TryGetSignPK(Signature signature, out int signedObjectPK, out ParameterGroup signedObjectGroup, out AllowedObjectInfo allowedObject, out Signature result)
        {
			signedObjectPK = 0;
			allowedObject = null;
			result = null;

			ParameterGroupsGateway ParameterGroupsGw = new ParameterGroupsGateway(this);
			signedObjectGroup = ParameterGroupsGw.GetParameterGroup(signature.ReferenceId);
			if (signedObjectGroup?.SupportsSignature != true)
			{
				GatewayLogger.Warn(string.Format(Strings.Texts.GroupNotFoundOtNotSupportSignatures, signature.ReferenceId));
				return false;
			}
			// Проверка доступности выполняется по сигнатуре для которой выполняется подпись
			allowedObject = ValidateAccess(ParameterGroupsGw, signedObjectGroup, signature.ObjectId, signature.ObjectVersion, signature.TypeId, new[] { signature.UserId }, false);

			// получения primary key - он меняется при авторевизии
			signedObjectPK = SelectQueryBuilder.Create(signedObjectGroup, Database)
										.AddField(SystemFields.PrimaryKey)
										.WithTerm(SystemFields.VersionNumber, OperationType.Equal, signature.ObjectVersion)
										.WithTerm(SystemFields.ObjectID, OperationType.Equal, signature.ObjectId)
										.ExecuteInt();
			if (signedObjectPK <= 0)
			{
				GatewayLogger.Warn(string.Format(Strings.Texts.ObjectToSignNotFound, signature));
				result = signature;
				return false;

			}

			return true;
		}

		/// <summary>
		/// Обновляет дату электронной подписи.
		/// </summary>
		/// <param name="signature"> Подпись. </param>
		public Signature UpdateDate(Signature signature)
        {
			if (!TryCheckSignExists(signature))
            {
				return null;
            }
			using (new DatabaseSession(Database))
			{
				// получения primary key - он меняется при авторевизии
				if (!TryGetSignPK(
					signature,
					out int signedObjectPK,
					out ParameterGroup signedObjectGroup,
					out AllowedObjectInfo allowedObject,
					out Signature result
				))
				{
					return result;
				}

				signature.Date = ObjectActionDateTimeProvider.GetDateTimeNow();

				// Если разрешено логировать и группа разрешена для объекта, то пишем лог
				bool useSignaturesLog = UseSignaturesLog(signedObjectGroup);
				Signature prevSignatureFromDB = null;
				if (useSignaturesLog)
				{
					// Если логируем подписи, то необходимо получить значения из БД до обновления
					// иначе не будет известна информция о старых ObjectPK
					prevSignatureFromDB = GetSignatures(signature.ReferenceId, signature.ObjectId, signature.ObjectVersion)
											.Single(prevFromDB => prevFromDB.Key == signature.Key);
				}

				// Устанавливаем новую дату для объекта
				UpdateDate(signature, signedObjectPK);

				// Записываем действия в лог
				if (useSignaturesLog)
				{
					DataLogWriteSignaturesGateway dataWriteLogSignaturesGateway =
						new DataLogWriteSignaturesGateway(this, signedObjectGroup);
					dataWriteLogSignaturesGateway.LogUpdateSignature(prevSignatureFromDB, signature);
				}
				
				UpdateSignatureCredentialFields(signature);

                return signature;
			}
		}

		/// <summary>
		/// Изменяет у подписи дату
		/// </summary>
		/// <param name="signature"> Подпись. </param>
		/// <param name="objectPK"> Primary key для объекта, которому поставлена подпись. </param>
		private void UpdateDate( Signature signature, int objectPK )
		{
			UpdateQueryBuilder query = UpdateQueryBuilder.Create( SystemTables.Signatures, Database ).SetQueryName( "2A90D660-449B-465F-8AA2-75318FE0015B" )
				.UpdateWithRowLock();

			query.SetFieldValue( Fields.Signatures.SignatureDate, query.Escape( signature.Date ) );

			query.Where
				.AddTerm( Fields.Signatures.ObjectPK, OperationType.Equal, objectPK )
				.AddTerm( Fields.Signatures.ReferenceID, OperationType.Equal, signature.ReferenceId )
				.AddTerm( Fields.Signatures.SignatureID, OperationType.Equal, signature.TypeId )
				.AddTerm( Fields.Signatures.State, OperationType.Equal, (int)SignatureState.Signed ) // только подписанные подписи
				.AddTerm(Fields.Signatures.UserID, OperationType.Equal, signature.UserId)
				.AddTerm( Fields.Signatures.Actual, OperationType.NotEqual, 0 );

			query.ExecuteNonQuery();
		}

		/// <summary>
		/// Создает подпись заново и сохраняет в БД.
		/// </summary>
		/// <param name="signature"> Информация о подписи. </param>
		/// <returns> Подпись после внесения в БД. </returns>
		[CanBeNull]
		public Signature CreateNewVersionOfSignature( Signature signature )
		{
			if (!TryCheckSignExists(signature))
            {
				return null;
            }
			using ( new DatabaseSession( Database ) )
			{
				// получения primary key - он меняется при авторевизии
				if (!TryGetSignPK(
					signature,
					out int signedObjectPK,
					out ParameterGroup signedObjectGroup,
					out AllowedObjectInfo allowedObject,
					out Signature result
				))
				{
					return result;
				}

				// Если разрешено логировать и группа разрешена для объекта, то пишем лог
				bool useSignaturesLog = UseSignaturesLog( signedObjectGroup );
				Signature prevSignatureFromDB = null;
				if ( useSignaturesLog )
				{
					// Если логируем подписи, то необходимо получить значения из БД до обновления
					// иначе не будет известна информция о старых key, objectPK
					prevSignatureFromDB = GetSignatures( signature.ReferenceId, signature.ObjectId, signature.ObjectVersion )
											.Single( prevFromDB => prevFromDB.Key == signature.Key );
				}

				using (var session = new DatabaseSession(Database, "CreateNewVersionOfSignature", true, IsolationLevel.Unspecified))
				{
					// Сначала все уже имеющиеся подписи объекта помечаем как неактуальные
					MakeNotActual(signature, signedObjectPK);

					// Затем создаем новую подпись как копию старой, но подписанную текущим пользователем. Сохраняем ее в БД
					signature.Date = default;
					signature.Key = 0;
					signature = AddSignature( signature );
					if (signature == null)
						return null;

					session.Commit();
				}

				// Если разрешено логировать и группа разрешена для объекта, то пишем лог
				if ( useSignaturesLog )
				{
					DataLogWriteSignaturesGateway dataWriteLogSignaturesGateway = new DataLogWriteSignaturesGateway( this, signedObjectGroup );
					dataWriteLogSignaturesGateway.LogCreateSignatureNewVersion(prevSignatureFromDB, signature);
				}

				UpdateSignatureCredentialFields(signature);

				return signature;
			}
		}

		/// <summary>
		/// Удаляет подпись.
		/// </summary>
		/// <param name="signature"> Подпись. </param>
		public bool DeleteSignature( Signature signature )
		{
			if ( signature.Key <= 0 )
			{
				GatewayLogger.Warn( Strings.Texts.SignatureWithoutKeyCantBeDeleted );
				return false;
			}

			using ( new DatabaseSession( Database ) )
			{
				ParameterGroupsGateway ParameterGroupsGw = new ParameterGroupsGateway( this );

				ParameterGroup signedObjectGroup = ParameterGroupsGw.GetParameterGroup( signature.ReferenceId );
				if ( signedObjectGroup?.SupportsSignature != true )
				{
					GatewayLogger.Warn( string.Format( Strings.Texts.GroupNotSupportSignatures, signature.ReferenceId ) );
					return false;
				}

				ValidateAccess(ParameterGroupsGw, signedObjectGroup , signature.ObjectId, signature.ObjectVersion, signature.TypeId, new[] { signature.UserId }, false);

                bool result = DeleteDatabaseSignature(signature, signedObjectGroup) > 0;

                // Если разрешено логировать и группа разрешена для объекта, то пишем лог
				if (result && UseSignaturesLog( signedObjectGroup ) )
				{
					DataLogWriteSignaturesGateway dataWriteLogSignaturesGateway = new DataLogWriteSignaturesGateway(this, signedObjectGroup);
					dataWriteLogSignaturesGateway.LogDeleteSignature( signature );
				}

				if (result)
				{
					UpdateSignatureCredentialFields(signature);
				}
				
				return result;
			}
		}

		/// <summary>
		/// Получает для объектов из набора данных все актуальные подписи.
		/// </summary>
		/// <param name="objectTables"> Список таблиц с выборками объектов. </param>
		/// <returns> Словарь таблиц подписей. </returns>
		public Dictionary<int, SignatureCollection> GetSignatures( DynamicDataSet objectTables )
		{
			if ( objectTables?.Tables == null ) throw new ArgumentNullException( nameof(objectTables) );

			Dictionary<int, SignatureCollection> result =
				new Dictionary<int, SignatureCollection>( objectTables.Tables.Count );

			foreach ( DynamicDataTable objectTable in objectTables.Tables )
			{
				if ( int.TryParse( objectTable?.Name, out int referenceId ) && !result.ContainsKey( referenceId ) )
				{
					List<Signature> signatures = GetSignatures( referenceId, objectTable );
					if ( signatures != null )
					{
						SignatureCollection collection = new SignatureCollection();
						foreach ( Signature signature in signatures )
							collection.Add( signature );

						result.Add( referenceId, collection );
					}
				}
			}

			return result;
		}

		/// <summary>
		/// Получает актуальные подписи для объекта.
		/// </summary>
		/// <param name="referenceId"> Primary key группы, к которой принадлежит объект. </param>
		/// <param name="objectId"> Идентификатор объекта. </param>
		/// <param name="objectVersion"> Номер версии объекта. </param>
		/// <returns> Список подписей объекта. </returns>
		[NotNull]
		public List<Signature> GetSignatures( int referenceId, int objectId, int objectVersion )
		{
			var listObjectVersion = new List<ObjectWithVersion>
			{
				new ObjectWithVersion
				{
					ObjectId = objectId,
					ObjectVersion = objectVersion
				}
			};

			return GetSignatures(Database, referenceId, (query, refGroupAlias) =>
			{
				BuildSelectBlock(query, refGroupAlias, listObjectVersion);
			});
		}

		/// <summary>
		/// Получает список актуальных подписей для объектов в таблице.
		/// </summary>
		/// <param name="referenceId"> Primary key группы, к которой принадлежат объекты. </param>
		/// <param name="objectTable">
		///		Таблица с выборкой объектов. Должна иметь в составе два или более столбцов, из которых первые два буедут
		///		трактоваться как идентификаторы объектов и версии, а остальные игнорироваться. Имена таблиц имеют значения не важно, но
		///		имена столбцов должны совпадать с именами полей в таблице БД, так как по ним идет сопоставление.
		/// </param>
		/// <returns> Список подписей объекта. </returns>
		[NotNull]
		public List<Signature> GetSignatures(int referenceId, DynamicDataTable objectTable)
		{
			if (objectTable == null)
			{
				throw new ArgumentNullException(nameof(objectTable));
			}
			if (objectTable.RowCount < 1)
			{
				return new T();
			}
			if (objectTable.Columns == null || objectTable.Columns.Count < 2)
			{
				throw new InvalidOperationException(nameof(objectTable));
			}
			if (objectTable.Find<int>("s_ObjectID") == null)
			{
				throw new InvalidOperationException("objectIdColumn");
			}
			if (objectTable.Find<int>("s_Version") == null)
			{
				throw new InvalidOperationException("versionColumn");
			}

			return GetSignatures(Database, referenceId, (query, refGroup) =>
			{
				BuildSelectBlock(query, refGroup, objectTable);
			});
		}

		private static void BuildSelectBlock(
			SelectQueryBuilder query,
			string refGroupAlias,
			DynamicDataTable objectTable
		)
		{
			const string objectsAlias = "d";

			objectTable.Name = objectsAlias;
			ConstantSelectQueryBuilder objectsSelect = ConstantSelectQueryBuilder.Create(query.Database, objectTable);
			Join join = query.AddJoinQuery(objectsSelect, objectsAlias, JoinType.Inner);
			join.On.AddTerm(refGroupAlias, SystemFields.ObjectID, OperationType.Equal, objectsAlias, SystemFields.ObjectID);
			join.On.AddTerm(refGroupAlias, SystemFields.VersionNumber, OperationType.Equal, objectsAlias, SystemFields.VersionNumber);
		}

		private static void BuildSelectBlock(
				SelectQueryBuilder query,
				string refGroupAlias,
				IReadOnlyCollection<ObjectWithVersion> objects
		)
		{
			TermBlock blockObjects = query.Where.AddBlock(LogicalOperatorType.Or);
			var grObjectsById = objects.GroupBy(x => x.ObjectVersion);
			foreach (var item in grObjectsById)
			{
				TermBlock blockObjectsById = blockObjects.AddBlock(LogicalOperatorType.And);
				if (item.CountMoreThan(1))
				{
					blockObjectsById.AddOneOfTerm(refGroupAlias, SystemFields.ObjectID, item.Select(x => x.ObjectId));
					blockObjectsById.AddTerm(refGroupAlias, SystemFields.VersionNumber, OperationType.Equal, item.Key);
					continue;
				}
				blockObjectsById.AddTerm(refGroupAlias, SystemFields.ObjectID, OperationType.Equal, item.First().ObjectId); // optimized trivial case
				blockObjectsById.AddTerm(refGroupAlias, SystemFields.VersionNumber, OperationType.Equal, item.Key);
			}
		}

		private struct ObjectWithVersion
		{
			public int ObjectId;
			public int ObjectVersion;
		}

		private static T GetSignatures(DatabaseGateway database, int referenceId, Action<SelectQueryBuilder, string> objectsBlock)
		{
			database = database.Clone();
			ParameterGroupsGateway ParameterGroupsGw = new ParameterGroupsGateway(database, null);

			ParameterGroup referenceSignatures = ParameterGroupsGw.GetParameterGroup(referenceId);
			ParameterGroup userGroup = ParameterGroupsGw.GetParameterGroup(SystemParameterGroups.Users, true, true, true, true);

			string refSignaturesAlias = AliasBuilder.BuildForGroup(referenceSignatures);
			string userGroupAlias = AliasBuilder.BuildForGroup(userGroup);
			string signaturesTypesAlias = AliasBuilder.BuildForEnumTable(SystemTables.SignatureTypes);

			if (referenceSignatures?.SupportsSignature != true)
				return null;

			ParameterInfo userFullNameParameter = userGroup.Parameters.Find(SystemObjects.UserFullName);
			if (userFullNameParameter == null)
				return null;

			// Строим запрос
			// Основной запрос возвращает подписи актуальные для данного объекта из группы со справочником подписей, 
			//	вместе с полным именем пользователя из группы системных объектов
			SelectQueryBuilder query = SelectQueryBuilder.Create( SystemTables.Signatures, _aliasSignatures, database ).SetQueryName( "9C4EC5CF-213C-4B5C-ADCF-0B1FAA102507" );

			// Связываем основную таблицу с таблицей объектов, подписи которых нужны
			query.AddJoin( referenceSignatures, refSignaturesAlias, JoinType.Inner ).JoinWithNoLock().On.AddTerm( _aliasSignatures, Fields.Signatures.ObjectPK, OperationType.Equal, referenceSignatures, SystemFields.PrimaryKey );
			// Связываем основную таблицу с группой системных объектов
			query.AddJoin( userGroup, userGroupAlias, JoinType.LeftOuter ).JoinWithNoLock().On.AddTerm( _aliasSignatures, Fields.Signatures.UserID, OperationType.Equal, userGroup, SystemFields.ObjectID );
			query.AddJoin( userGroup, "obou", JoinType.LeftOuter ).JoinWithNoLock().On.AddTerm( _aliasSignatures, Fields.Signatures.s_OnBehalfOf, OperationType.Equal, "obou", SystemFields.ObjectID );
			// Связываем основную таблицу с справочником подписей
			query.AddJoin( SystemTables.SignatureTypes, signaturesTypesAlias, JoinType.Inner, false ).JoinWithNoLock().On.AddTerm( _aliasSignatures, Fields.Signatures.SignatureID, OperationType.Equal,
			signaturesTypesAlias, Fields.SignatureTypes.PK );

			// выбираем поля
			query.AddField( _aliasSignatures, Fields.Signatures.PK );
			query.AddField( refSignaturesAlias, SystemFields.ObjectID );
			query.AddField( refSignaturesAlias, SystemFields.VersionNumber );
			query.AddField( _aliasSignatures, Fields.Signatures.SignatureID );
			query.AddField( _aliasSignatures, Fields.Signatures.SignatureDate );
			query.AddField( _aliasSignatures, Fields.Signatures.UserID );
			query.AddField( userGroupAlias, userFullNameParameter );
			query.AddField( _aliasSignatures, Fields.Signatures.State );
			query.AddField( _aliasSignatures, Fields.Signatures.WorkflowID );
			query.AddField( _aliasSignatures, Fields.Signatures.Resolution );
			query.AddField( _aliasSignatures, Fields.Signatures.Actual );
			query.AddField( _aliasSignatures, Fields.Signatures.DigitalSignature );
			query.AddField( _aliasSignatures, Fields.Signatures.SignedParameters );
			query.AddField( signaturesTypesAlias, Fields.SignatureTypes.Guid );
			query.AddField( _aliasSignatures, Fields.Signatures.s_OnBehalfOf );
			query.AddField( "obou", userFullNameParameter );
			query.AddField( _aliasSignatures, Fields.Signatures.s_CredentialId );

			// Ограничиваем
			query.Where.AddTerm( _aliasSignatures, Fields.Signatures.ReferenceID, OperationType.Equal, referenceId );

			// Дополняем блоком WHERE, по которому идет отбор подписей
			objectsBlock(query, refSignaturesAlias);

			// Сортируем сразу, чтобы потом не приходилось заниматься сортировкой в коде
			query.AddOrder( refSignaturesAlias, SystemFields.ObjectID );
			query.AddOrder( refSignaturesAlias, SystemFields.VersionNumber );
			query.AddOrder( _aliasSignatures, Fields.Signatures.SignatureDate );

			T result = new T();

			using ( new DatabaseSession( database ) )
			using ( DbDataReader reader = query.ExecuteReader() )
			{
				while ( reader.Read() )
				{
					Signature signature = new Signature
					{
						Key = reader.GetInt32( 0 ),
						ObjectId = reader.GetInt32( 1 ),
						ObjectVersion = reader.GetInt32( 2 ),
						ReferenceId = referenceId,
						TypeId = reader.GetInt32( 3 ),
						Date = reader.GetDateTime( 4 ),
						UserId = reader.GetInt32( 5 ),
						State = (SignatureState)reader.GetInt32( 7 ),
						WorkflowId = reader.GetInt32( 8 ),
						Resolution = reader.GetString( 9 ),
						Actual = reader.GetInt32( 10 ) != 0,
						TypeGuid = reader.GetGuid( 13 ),
						OnBehalfOf = reader.GetInt32( 14 ),
						CredentialId = reader.GetInt32( 16 )
					};
					if (!reader.IsDBNull(6))
						signature.UserName = reader.GetString(6);

					if (!reader.IsDBNull(11))
                    {
						signature.DigitalSignature = (byte[])reader.GetValue(11);
						signature.SignedParameters = Convert.ToString(reader.GetValue(12));
					}
					if ( !reader.IsDBNull(15) )
						signature.OnBehalfOfName = reader.GetString(15);

					result.Add( signature );
				}
			}

			return result;
		}

		/// <summary>
		/// Признак ведения журнала подписей для группы.
		/// </summary>
		private static bool UseSignaturesLog( ParameterGroup signedObjectGroup )
		{
			return signedObjectGroup.LogData;
		}

		/// <summary>
		/// Получает подписи для объектов выборки.
		/// </summary>
		/// <param name="reference"> Группа объектов. </param>
		/// <param name="objects">
		///		Объекты, для которых нужно получить подписи. Должны принадлежать одной группе.
		///		Подписи попадают в свойства объектов из коллекции.
		/// </param>
		/// <param name="parameterGroupsGateway">
		///		Gateway групп параметров.
		///		Если передан null, то создастся новый внутри функции, если он нужен.
		///		Используется только в рекурсии.
		/// </param>
		public void ReadObjectSignatures(ParameterGroup reference, List<ReferenceDataObject> objects, ParameterGroupsGateway parameterGroupsGateway = null)
        {
			if (objects.Count == 0)
				return;

			if (reference.SupportsSignature)
				ReadObjectSignaturesCore(reference, objects);

			foreach (ReferenceDataObject obj in objects)
			{
				if (!obj.LinkedObjects.IsNullOrEmpty())
					ReadLinkedObjectSignaturesCore(obj, ref parameterGroupsGateway);
			}
		}

		/// <summary>
		/// Заполняет подписи для выборки объектов.
		/// </summary>
        private void ReadObjectSignaturesCore(ParameterGroup reference, List<ReferenceDataObject> objects)
        {
			var objectsWithVersions = objects
										  .Select(obj => new ObjectWithVersion
										  {
											  ObjectId = obj.Key.Id,
											  ObjectVersion = obj.Version
										  })
										  .ToList();

			List<Signature> signatures = GetSignatures(Database, reference.Key.Id, (query, refGroupAlias) =>
			{
				BuildSelectBlock(query, refGroupAlias, objectsWithVersions);
			});

			if (signatures.Count == 0)
				return;

			// Создаем словарь объектов по Id для удобства заполнения
			var objectsById = objects.ToDictionary(obj => obj.Key.Id);

			// Набиваем все объекты подписями
			signatures.ForEach(signature => objectsById[signature.ObjectId].AddSignature(signature));
		}

		/// <summary>
		///Заполняет подписи для объектов из коллекции связанных объектов.
		/// </summary>
		private void ReadLinkedObjectSignaturesCore(ReferenceDataObject obj, ref ParameterGroupsGateway parameterGroupsGateway)
        {
			if (parameterGroupsGateway == null)
				parameterGroupsGateway = new ParameterGroupsGateway(this);

			foreach (GroupObjects<ReferenceDataObject> linkedGroup in obj.LinkedObjects)
			{
				ParameterGroup linkedReference = parameterGroupsGateway.GetParameterGroup(linkedGroup.GroupId);
				ReadObjectSignatures(linkedReference, linkedGroup.Objects, parameterGroupsGateway);
			}
		}

		/// <summary>
		/// Удаляет у подписей основных записей информацию об ЭП.
		/// </summary>
		/// <param name="referenceId"> Primary key группы, к которой принадлежит объект. </param>
		/// <param name="objectId"> Идентификатор объекта. </param>
		/// <param name="objectVersion"> Номер версии объекта. </param>
		public bool ClearObjectSignatures( int referenceId, int objectId, int objectVersion, bool setNotActual )
		{
			// Получаем primary key объекта, для которого подпись

			ParameterGroupsGateway ParameterGroupsGw = new ParameterGroupsGateway( this );

			// Получаем обертку для таблицы объектов
			ParameterGroup referenceGroup = ParameterGroupsGw.GetParameterGroup( referenceId );
			if ( referenceGroup?.SupportsSignature != true )
			{
				GatewayLogger.Warn( string.Format( Strings.Texts.GroupNotSupportSignatures, referenceId ) );
				return false;
			}

			// Запрос на основной primary key
			int objectPK = SelectQueryBuilder.Create(base.Table(referenceGroup), Database)
						   .WithNoLock()
						   .AddField(SystemFields.PrimaryKey)
						   .WithTerm(SystemFields.VersionNumber, OperationType.Equal, objectVersion)
						   .WithTerm(SystemFields.ObjectID, OperationType.Equal, objectId)
						   .ExecuteInt(true);

			if (!Session.Access.IsAdministrator)
				return false;

			if (!setNotActual || referenceGroup.SupportsDesktop)
				return ClearSignaturesOnObject(referenceGroup, objectPK);

			return UpdateSignaturesOnObject(referenceGroup, objectPK);
		}

		/// <summary>
		/// Изменяет у подписей основных записей информацию об ЭП на заглушку.
		/// </summary>
		private bool UpdateSignaturesOnObject(ParameterGroup reference, int objectPK)
		{
			// Запрос на обновления данных о подписи
			FieldValuesQueryBuilder query = 
				UpdateQueryBuilder.Create( SystemTables.Signatures, Database ).SetQueryName( "D965C1EE-0C12-4F3F-90D8-5FB261EA789E" )
				.UpdateWithRowLock()
				.WithTerm( Fields.Signatures.ReferenceID, OperationType.Equal, reference.Key.Id )
				.WithTerm( Fields.Signatures.ObjectPK, OperationType.Equal, objectPK )
				.SetFieldValue( Fields.Signatures.Actual, 0 );

			IsolationLevel isolationLevel = Database.DatabaseServer == DatabaseServerType.SqlServer
				? IsolationLevel.ReadUncommitted
				: IsolationLevel.Unspecified;

			return ServerRequest.Execute( () => query.ExecuteNonQuery(true, isolationLevel) > 0 , RequestHandler.Retry(Database, 4, 4000) );
		}

		/// <summary>
		/// Удаляет у подписей основных записей информацию об ЭП.
		/// </summary>
		private bool ClearSignaturesOnObject(ParameterGroup reference, int objectPK)
		{
			// Запрос на удаление данных о подписи
			DeleteQueryBuilder query = 
				DeleteQueryBuilder.Create( SystemTables.Signatures, Database ).SetQueryName( "42AF5AEB-9CD4-45C6-9E4D-B18A148BF0BC" )
				.DeleteWithRowLock()
				.WithTerm( Fields.Signatures.ReferenceID, OperationType.Equal, reference.Key.Id )
				.WithTerm( Fields.Signatures.ObjectPK, OperationType.Equal, objectPK );

			// Устанавливаем уровень изоляции
			IsolationLevel isolationLevel = Database.DatabaseServer == DatabaseServerType.SqlServer
				? IsolationLevel.ReadUncommitted
				: IsolationLevel.Unspecified;

			return ServerRequest.Execute( () => query.ExecuteNonQuery(true, isolationLevel) > 0, RequestHandler.Retry(Database, 4, 4000) );
		}

		/// <summary>
		/// Копирует информацию об ЭП в другой объект.
		/// </summary>
		/// <param name="referenceId"> Primary key группы, к которой принадлежит объект. </param>
		/// <param name="clearDestSignatures"> Полностью заменить подписи при копировании. </param>
		/// <param name="sourceObjectId"> Идентификатор объекта, откуда копируется информация. </param>
		/// <param name="sourceObjectVersion"> Номер версии объекта, откуда копируется информация. </param>
		/// <param name="destObjectId"> Идентификатор объекта, куда копируется информация. </param>
		/// <param name="destObjectVersion"> Номер версии объекта, куда копируется информация. </param>
		public void CopyObjectSignatures(int referenceId, bool clearDestSignatures, int sourceObjectId, int sourceObjectVersion, int destObjectId, int destObjectVersion)
		{
			using (new DatabaseSession(Database))
			{
				ParameterGroupsGateway ParameterGroupsGw = new ParameterGroupsGateway(this);

				// Получаем обертку для таблицы объектов
				ParameterGroup referenceGroup = ParameterGroupsGw.GetParameterGroup(referenceId);
				if (referenceGroup?.SupportsSignature != true)
				{
					return;
				}

				using (var session = new DatabaseSession(Database, "CopyObjectSignatures", true, IsolationLevel.Unspecified))
				{
					if (clearDestSignatures)
						ClearSignaturesOnCopy(referenceId, referenceGroup, destObjectId, destObjectVersion);

					//Запрос группы source_group
					SelectQueryBuilder source_group = SelectQueryBuilder.Create(referenceGroup, Database)
						.AddField( SystemFields.PrimaryKey )
						.WithTerm( SystemFields.ObjectID, OperationType.Equal, sourceObjectId )
						.WithTerm( SystemFields.VersionNumber, OperationType.Equal, sourceObjectVersion );

					InsertSelectQueryBuilder signatures = InsertSelectQueryBuilder.Create(Table(SystemTables.Signatures), Table(SystemTables.Signatures, "source"), Database);

					signatures.SetFieldValue(Fields.Signatures.SignatureID, Field("source", Fields.Signatures.SignatureID));
					signatures.SetFieldValue(Fields.Signatures.UserID, Field("source", Fields.Signatures.UserID));
					signatures.SetFieldValue(Fields.Signatures.ReferenceID, Field("source", Fields.Signatures.ReferenceID));
					signatures.SetFieldValue(Fields.Signatures.ObjectPK, Field("dest", SystemFields.PrimaryKey));
					signatures.SetFieldValue(Fields.Signatures.SignatureDate, Field("source", Fields.Signatures.SignatureDate));
					signatures.SetFieldValue(Fields.Signatures.State, Field("source", Fields.Signatures.State));
					signatures.SetFieldValue(Fields.Signatures.WorkflowID, Field("source", Fields.Signatures.WorkflowID));
					signatures.SetFieldValue(Fields.Signatures.Resolution, Field("source", Fields.Signatures.Resolution));
					signatures.SetFieldValue(Fields.Signatures.Actual, Field("source", Fields.Signatures.Actual));

					// Таблица с целевыми объектами
					 signatures.Select.AddJoin(referenceGroup, "dest")
						.On
						 .AddTerm("dest", SystemFields.ObjectID, OperationType.Equal, destObjectId)
						 .Parent.AddTerm("dest", SystemFields.VersionNumber, OperationType.Equal, destObjectVersion);

					signatures.Where
						.AddTerm( "source", Fields.Signatures.ReferenceID, OperationType.Equal, referenceId )
						.Parent.AddOneOfTerm( "source", Fields.Signatures.ObjectPK, source_group );

					signatures.ExecuteNonQuery();
					session.Commit();
				}
			}
		}

		/// <summary>
		/// Возвращает данные для аутентификации в формате Json
		/// </summary>
		/// <param name="groupId">Primary key группы.</param>
		/// <param name="classId">Primary key таблицы с справочником типов подписей.</param>
		public string GetSigningParametersData(int groupId, int classId)
        {
			// Собираем запрос
			SelectQueryBuilder query = SelectQueryBuilder.Create( SystemTables.SigningParameters, Database )
				.SetTop( 1 )
				.AddField( Fields.SigningParameters.Data )
				.WithTerm(Fields.SigningParameters.GroupID, OperationType.Equal, groupId)
				.WithTerm(Fields.SigningParameters.ClassID, OperationType.Equal, classId);

			return query.ExecuteScalar<string>(true);
		}

		public bool SetSigningParametersData(int groupId, int classId, string signingParametersData)
        {
            using (Database.CreateSession())
            {
                if (string.IsNullOrEmpty(signingParametersData))
                {
					// Запрос на удаление данных
					DeleteQueryBuilder deleteBuilder = DeleteQueryBuilder.Create( SystemTables.SigningParameters, Database )
						.WithTerm( Fields.SigningParameters.GroupID, OperationType.Equal, groupId )
						.WithTerm( Fields.SigningParameters.ClassID, OperationType.Equal, classId );

					deleteBuilder.ExecuteNonQuery();
					return false;
                }
                else
				{ 
					FieldValuesQueryBuilder builder;
					// Смотрим есть ли данные в БД
					if (BuildSigningParametersDataExistsQuiery(groupId, classId).ExecuteInt() > 0)
                    {
						// Запрос на обновления данных
						builder = UpdateQueryBuilder.Create( SystemTables.SigningParameters, Database )
							.WithTerm( Fields.SigningParameters.GroupID, OperationType.Equal, groupId )
							.WithTerm( Fields.SigningParameters.ClassID, OperationType.Equal, classId );
					}
					else
					{
						// Запрос на добавление данных
						builder = ((FieldValuesQueryBuilder)InsertQueryBuilder.Create( SystemTables.SigningParameters, Database ))
							.SetFieldValue( Fields.SigningParameters.GroupID, groupId )
							.SetFieldValue( Fields.SigningParameters.ClassID, classId );
					}

					builder.SetFieldValue(Fields.SigningParameters.Data, builder.Escape(signingParametersData));

					return builder.ExecuteNonQuery() > 0;
				}
			}
        }

		/// <summary>
		/// Создает запрос для проверки наличия данных в таблице параметров аутенфикации.
		/// </summary>
		private SelectQueryBuilder BuildSigningParametersDataExistsQuiery(int groupId, int classId)
        {
			// Собираем запрос
			SelectQueryBuilder query = SelectQueryBuilder.Create( SystemTables.SigningParameters, Database )
				.SetTop( 1 )
				.AddField( Fields.SigningParameters.GroupID )
				.WithTerm(Fields.SigningParameters.GroupID, OperationType.Equal, groupId)
				.WithTerm(Fields.SigningParameters.ClassID, OperationType.Equal, classId);


			return query;
		}

		
		/// <summary>
		/// Очищает информацию об ЭП у объекта перед копированием.
		/// </summary>
		/// <param name="referenceId"> Primary key группы, к которой принадлежит объект. </param>
		/// <param name="referenceGroup"> Группа, к которой принадлежит объект. </param>
		/// <param name="destObjectId"> Идентификатор объекта, куда копируется информация. </param>
		/// <param name="destObjectVersion"> Номер версии объекта, куда копируется информация. </param>
		private void ClearSignaturesOnCopy( int referenceId, ParameterGroup referenceGroup,
			int destObjectId, int destObjectVersion )
		{
			// primary key объекта, для которого подпись, надо определить, т.к. он меняется при авторевизии
			// Used for AddOneOfTerm()
			//Запрос группы dest_group
			SelectQueryBuilder dest_group = SelectQueryBuilder.Create( referenceGroup, Database )
				.AddField( SystemFields.PrimaryKey )
				.WithTerm( SystemFields.ObjectID, OperationType.Equal, destObjectId )
				.WithTerm( SystemFields.VersionNumber, OperationType.Equal, destObjectVersion );

			IsolationLevel isolationLevel = Database.DatabaseServer == DatabaseServerType.SqlServer
				? IsolationLevel.ReadUncommitted
				: IsolationLevel.Unspecified;

			DeleteQueryBuilder deleteSignatures = 
				DeleteQueryBuilder.Create( SystemTables.Signatures, Database ).SetQueryName( "4FBF4D1D-831C-45F9-A16C-0563416F3ABC" )
				.DeleteWithRowLock()
				.WithTerm( Fields.Signatures.ReferenceID, OperationType.Equal, referenceId )
				.WithOneOfTerm( Fields.Signatures.ObjectPK, dest_group );

			ServerRequest.Execute( () => deleteSignatures.ExecuteNonQuery(false, isolationLevel), RequestHandler.Retry(Database, 4, 4000));
		}

		/// <summary>
		/// Осуществляет добавление записи подписи в БД.
		/// </summary>
		private void InsertSignatureToDatabase( Signature signature, ParameterGroup signedObjectGroup )
		{
			bool actual = signature.Actual;

			InsertSelectQueryBuilder addSignatureQuery = InsertSelectQueryBuilder.Create( Table( SystemTables.Signatures ), Table(signedObjectGroup), Database );
			addSignatureQuery.Select.WithNoLock();
			addSignatureQuery.ReturnIdentity = true;

			// задаем параметры добавляемого значения
			addSignatureQuery.SetFieldValue( Fields.Signatures.ObjectPK, SystemFields.PrimaryKey );
			addSignatureQuery.SetFieldValue( Fields.Signatures.ReferenceID, signature.ReferenceId.ToString() );
			addSignatureQuery.SetFieldValue( Fields.Signatures.SignatureID, signature.TypeId.ToString() );
			addSignatureQuery.SetFieldValue( Fields.Signatures.SignatureDate, addSignatureQuery.Escape( signature.Date ) );
			addSignatureQuery.SetFieldValue( Fields.Signatures.UserID, signature.UserId.ToString() );
			addSignatureQuery.SetFieldValue( Fields.Signatures.State, ((int)signature.State).ToString() );
			addSignatureQuery.SetFieldValue( Fields.Signatures.WorkflowID, signature.WorkflowId.ToString() );
			addSignatureQuery.SetFieldValue( Fields.Signatures.Resolution, addSignatureQuery.Escape( signature.Resolution ) );
			addSignatureQuery.SetFieldValue( Fields.Signatures.Actual, Convert.ToInt32( actual ).ToString() );
			addSignatureQuery.SetFieldValue(Fields.Signatures.s_OnBehalfOf, signature.OnBehalfOf.ToString());
			addSignatureQuery.SetFieldValue(Fields.Signatures.s_CredentialId, signature.CredentialId.ToString());

			if (signature.DigitalSignature != null)
            {
				addSignatureQuery.SetFieldValue(Fields.Signatures.DigitalSignature, addSignatureQuery.Escape(signature.DigitalSignature));
				addSignatureQuery.SetFieldValue(Fields.Signatures.SignedParameters, addSignatureQuery.Escape(signature.SignedParameters));
			}

			addSignatureQuery.Select.Where
				.AddTerm( SystemFields.ObjectID, OperationType.Equal, signature.ObjectId )
				.AddTerm( SystemFields.VersionNumber, OperationType.Equal, signature.ObjectVersion )
				.Parent.AddOneOfTerm( SystemFields.State, new[] { 0, base.ClientViewId } );

			// задаем параметры выборки - "что не было добавлено"
			SelectQueryBuilder notExists = SelectQueryBuilder.Create( SystemTables.Signatures, Database );
			notExists.AddField( Fields.Signatures.ObjectPK );
			notExists.Where
				.AddTerm( Fields.Signatures.ReferenceID, OperationType.Equal, signature.ReferenceId )
				.AddTerm( Fields.Signatures.UserID, OperationType.Equal, signature.UserId )
				.AddTerm( Fields.Signatures.SignatureID, OperationType.Equal, signature.TypeId )
				.AddTerm( Fields.Signatures.Actual, OperationType.Equal, Convert.ToInt32( actual ).ToString() );

			// если не актуально, то проверяем дату подписания
			if ( !actual )
				notExists.Where.AddTerm( Fields.Signatures.SignatureDate, OperationType.Equal, notExists.Escape( signature.Date ) );

			addSignatureQuery.Where.AddOneOfTerm( SystemFields.PrimaryKey, notExists ).Not = true;
			
			// выполняем запрос и забираем значение ключа из БД
			signature.Key = addSignatureQuery.ExecuteInt();
		}

		/// <summary>
		/// Осуществляет обновление записи подписи в БД.
		/// </summary>
		private int UpdateDatabaseSignature(Signature signature, ParameterGroup signedObjectGroup)
		{
			// Обновлем дату
			signature.Date = ObjectActionDateTimeProvider.GetDateTimeNow();

			UpdateQueryBuilder query = UpdateQueryBuilder.Create( SystemTables.Signatures, Database ).SetQueryName( "1B238893-ED1A-42CB-B7E7-85640FA30FBC" )
				.UpdateWithRowLock();

			query.SetFieldValue( Fields.Signatures.SignatureID, signature.TypeId );
			query.SetFieldValue( Fields.Signatures.SignatureDate, query.Escape( signature.Date ) );

            if (signature.State == SignatureState.Signed)
            {
				if (signature.UserId <= 0 || !Session.IsSystem)
					signature.UserId = UserId;

				if (signature.DigitalSignature != null)
                {
					query.SetFieldValue(Fields.Signatures.DigitalSignature, query.Escape(signature.DigitalSignature));
					query.SetFieldValue(Fields.Signatures.SignedParameters, query.Escape(signature.SignedParameters));
				}
			}

			query.SetFieldValue( Fields.Signatures.UserID, signature.UserId );
			query.SetFieldValue( Fields.Signatures.State, (int)signature.State );
			query.SetFieldValue( Fields.Signatures.WorkflowID, signature.WorkflowId );
			query.SetFieldValue( Fields.Signatures.Resolution, query.Escape( signature.Resolution ) );

			query.Where
				.AddTerm( Fields.Signatures.PK, OperationType.Equal, signature.Key );

			// Редактируем только подписи в исходном состоянии
			query.Where.AddTerm( Fields.Signatures.State, OperationType.Equal, 0 );

			// Актуальные подписи
			query.Where.AddTerm( Fields.Signatures.Actual, OperationType.NotEqual, 0 );

			// Подпись актуальна для объекта, состоянии, которым обладает объект
			{
				query.CheckNotExistsSelect = SelectQueryBuilder.Create( signedObjectGroup, Database );
				query.CheckNotExistsSelect.Top = 1;
				query.CheckNotExistsSelect.AddField( SystemFields.PrimaryKey );
				query.CheckNotExistsSelect.Where
					.AddTerm( SystemFields.ObjectID, OperationType.Equal, signature.ObjectId )
					.Parent.AddOneOfTerm( SystemFields.State, new[] { 0, base.ClientViewId } )
					.Not = true;
			}

			return query.ExecuteNonQuery();
		}

		private int DeleteDatabaseSignature(Signature signature, ParameterGroup signedObjectGroup )
		{
			DeleteQueryBuilder deleteSignatureQuery = 
				DeleteQueryBuilder.Create( SystemTables.Signatures, Database ).SetQueryName( "A85F276A-A673-4EAF-839F-571642E95B05" )
				.DeleteWithRowLock()
				.WithTerm( Fields.Signatures.PK, OperationType.Equal, signature.Key )
				// Не администратор удаляет только подписи в исходном состоянии
				.WithTermIf( !Session.Access.IsAdministrator, Fields.Signatures.State, OperationType.Equal, 0 );

			// Непомеченные подписи
			{
				deleteSignatureQuery.CheckNotExistsSelect = SelectQueryBuilder.Create( signedObjectGroup, Database ).SetTop( 1 )
					.AddField( SystemFields.PrimaryKey )
					.WithTerm( SystemFields.ObjectID, OperationType.Equal, signature.ObjectId )
					.WithNotOneOfTerm( SystemFields.State, new[] { 0, base.ClientViewId } );
			}

			IsolationLevel isolationLevel = Database.DatabaseServer == DatabaseServerType.SqlServer
				? IsolationLevel.ReadUncommitted
				: IsolationLevel.Unspecified;

			return ServerRequest.Execute( () => deleteSignatureQuery.ExecuteNonQuery(false, isolationLevel), RequestHandler.Retry(Database, 4, 4000) );
		}

		/// <summary>
		/// Отмечает подписи объекта как неактуальные, для того чтобы можно было поставить новую.
		/// </summary>
		/// <param name="signature"> Информация о подписи. </param>
		/// <param name="objectPK"> Primary key объекта. </param>
		private void MakeNotActual( Signature signature, int objectPK )
		{
			UpdateQueryBuilder query = UpdateQueryBuilder.Create( SystemTables.Signatures, Database ).SetQueryName( "EDC3625E-BAC0-4595-A689-C394F66312B3" )
				.UpdateWithRowLock();

			query.SetFieldValue( Fields.Signatures.Actual, 0 );

			query.Where
				.AddTerm( Fields.Signatures.ObjectPK, OperationType.Equal, objectPK )
				.AddTerm( Fields.Signatures.ReferenceID, OperationType.Equal, signature.ReferenceId )
				.AddTerm( Fields.Signatures.SignatureID, OperationType.Equal, signature.TypeId )
				.AddTerm( Fields.Signatures.State, OperationType.Equal, (int)SignatureState.Signed ) // только подписанные подписи
				.AddTerm( Fields.Signatures.UserID, OperationType.Equal, signature.UserId )
				.AddTerm( Fields.Signatures.Actual, OperationType.NotEqual, 0 );

			query.ExecuteNonQuery();
		}

		/// <summary>
		/// Проверяет, есть ли среди указанных пользователей тот, кто может использовать подпись данного типа.
		/// </summary>
		/// <param name="signatureType">Тип подписи.</param>
		/// <param name="userIds">Пользователь.</param>
		/// <returns>Проверка наличия прав использовать подпись данного типа.</returns>
		private bool CanUserUseSignature(int signatureType, int[] userIds)
		{
			string userNameField = base.Field( "Users", SystemFields.Guid );
			string accessUserGuidField = base.Field( SystemTables.SignatureTypeAccessUsers, Fields.SignatureTypeAccessUsers.UserGuid );

			// no user and no rights to sign (required for current user sign and signature date change)
			if ( !Session.Access.IsCurrentUserSystem && userIds.Any( uid => !Session.Access.UserGroupIDs.Contains( uid ) ) )
			{
				return false;
			}

			// signature requires users acceess check ?
			int usersAccessType = SelectQueryBuilder.Create( SystemTables.SignatureTypes, Database )
				.AddField( Fields.SignatureTypes.UsersAccessType )
				.WithTerm(Fields.SignatureTypes.PK, OperationType.Equal, signatureType) // by signature type
				.ExecuteInt();

			// selecting user names
			SelectQueryBuilder selectQuery = SelectQueryBuilder.Create( SystemTables.SignatureTypeAccessUsers, Database )
				.AddField( Fields.Users.s_ObjectID )
				.WithTerm(Fields.SignatureTypeAccessUsers.SignatureTypeID, OperationType.Equal, signatureType) // by signature type
				.WithOneOfTerm(Fields.Users.s_ObjectID, userIds); // by user ids

			// join with ...
			selectQuery.AddJoin( base.Table( "Users" ), JoinType.Inner )
				.On
				.AddTerm( userNameField, OperationType.Equal, accessUserGuidField )
				;

			int usersCount = selectQuery.ExecuteInt();

			if ( usersAccessType == 1 )
			{
				return usersCount >= 0;
			}
			else
			{
				return usersCount < 0;
			}
		}

        private AllowedObjectInfo ValidateAccess(ParameterGroupsGateway groupsGateway, ParameterGroup group, int objectId, int version, int signatureType, int[] userIds, bool useSignature)
        {
			if (useSignature && !CanUserUseSignature(signatureType, userIds))
				throw Fault.Build(FaultType.AccessDenied);

			AccessGateway gw = new AccessGateway( this );

			int workObjectId = objectId;

			// Если объект - ссылка на актуальную ревизию, то определяем реальный объект
			ParameterGroup masterGroup = groupsGateway.GetMasterGroup(group);
			if ( masterGroup.IsAccessEnabled() )
			{
				// Если ссылка для этой группы, то определяем мастер группу
				if ( masterGroup.Key.Id != group.Key.Id )
				{
					SelectQueryBuilder selectQuery = SelectQueryBuilder.Create( group, Alias( group ), Database );
					selectQuery.Top = 1;
					selectQuery.Where.AddTerm( group, SystemFields.ObjectID, OperationType.Equal, objectId );

					for ( ParameterGroup currGroup = group; ; currGroup = masterGroup )
					{
						masterGroup = groupsGateway.GetParameterGroup( currGroup.MasterGroupId );

						Join join = selectQuery.AddJoin( masterGroup, Alias( masterGroup ), JoinType.Inner );
						join.On.AddTerm( masterGroup, SystemFields.ObjectID, OperationType.Equal, currGroup, SystemFields.MasterObjectID );
						join.On.AddTerm( masterGroup, SystemFields.VersionNumber, OperationType.Equal, currGroup, SystemFields.VersionNumber );

						if ( masterGroup.GroupType == ParameterGroupType.Reference )
						{
							if (version == 0)
								selectQuery.Where.AddTerm(masterGroup, SystemFields.ActualVersion, OperationType.Equal, 1);
							else
								selectQuery.Where.AddTerm(masterGroup, SystemFields.VersionNumber, OperationType.Equal, version);

							selectQuery.AddField( masterGroup, SystemFields.ObjectID );
							break;
						}
					}

					workObjectId = selectQuery.ExecuteInt();
				}
			}
			else
			{
				workObjectId = 0;
			}

			// Если доступ закрыт, то вносим информацию в лог и вызываем исключение
			if ( !gw.IsCommandAllowed( AccessCommandId.ObjectRead, masterGroup.Key.Id, workObjectId, out AllowedObjectInfo obj ) )
			{
				AccessesLogRecord logRecord = new AccessesLogRecord(
					SelroLia.DOCs.Data.Logging.AccessesLog.AccessesLogEventType.ReadReferenceObjectDenied, Session.UserId, Session.HostId, group.Key.Guid, objectId );

				WriterAccessesLogRecord logRecordWriter = new WriterAccessesLogRecord();
				logRecordWriter.WriteLogRecord( logRecord );

				throw Fault.Build( FaultType.AccessDenied );
			}

			return obj;
		}
        private void UpdateSignatureCredentialFields(Signature signature)
        {
			if (signature.UserId == 0)
				return;

			AccessGateway gw = new AccessGateway(this);
			var obj = gw.GetAllowedObjectsForUser(AccessCommandId.ObjectRead, signature.ReferenceId, new[] { signature.ObjectId }, signature.UserId, AccessTypeID.Object).FirstOrDefault(x => x.ObjectId == signature.ObjectId);
			if (obj == null)
				return;

			if (obj.OnBehalfOf <= 0 || obj.CredentialId <= 0)
				return;

			if (CredentialAccessRightsManager.GetUserCredentialAccessState(Database, signature.UserId, AccessCommandId.ObjectRead, CredentialTargetTypes.ReferenceObjects) != AccessRightsManager.CredentialAccessState.Assigned)
				return;

			int? rc = CredentialAccessManagerQueryBuilders.BuildUpdateSignatureCredentialsInfo(Database, signature.UserId, signature.Key, obj.ObjectId, obj.OnBehalfOf, obj.CredentialId)?.TryExecuteNonQuery(false, true, IsolationLevel.Unspecified);
			if (rc != null && rc > 0)
			{
				var usersGateway = new UsersGateway(Database, Session);
				string userName = usersGateway.GetUserNameById(obj.OnBehalfOf);
				signature.OnBehalfOfName = userName;
				signature.OnBehalfOf = obj.OnBehalfOf;
				signature.CredentialId = obj.CredentialId;
			}
        }
    }
}
