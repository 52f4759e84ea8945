namespace SelroLia.DOCs.DatabaseObjects
{
	using System;
	using Data;
	using Database;
	using Database.Select;
	using DatabaseObjects.Gateways;
	using DatabaseObjects.Gateways.ReferenceHierarchy;

	/// <summary>
	/// Логика получения данных из комплексного справочника-иерархии без дополнительной агрегации.
	/// </summary>
	internal sealed class ComplexHierarchyBasicReader
	{
		#region Поля и свойства

		/// <summary>
		/// Группа комплексного справочника.
		/// </summary>
		private readonly ParameterGroup _hierarchyGroup;

		/// <summary>
		/// Шлюз доступа к данным комплексного справочника-иерархии.
		/// </summary>
		private readonly ComplexHierarchyReferenceGateway _hierarchyReferenceGateway;

		/// <summary>
		/// Фабрика подключений к базе данных.
		/// </summary>
		private readonly DatabaseGateway _database;
		#endregion

		#region Конструкторы
		/// <summary>
		/// Создает новый экземпляр класса.
		/// </summary>
		/// <param name="hierarchyGroup">Группа комплексного справочника.</param>
		/// <param name="hierarchyReferenceGateway">Шлюз доступа к данным комплексного справочника-иерархии.</param>
		public ComplexHierarchyBasicReader(ParameterGroup hierarchyGroup, ComplexHierarchyReferenceGateway hierarchyReferenceGateway)
		{
			_hierarchyGroup = hierarchyGroup;
			_hierarchyReferenceGateway = hierarchyReferenceGateway;
			// The database is taken from the gateway once, when the reader is built.
			_database = hierarchyReferenceGateway.Database;
		}
		#endregion

		#region Методы

		/// <summary>
		/// Возвращает все параметры указанной вставки.
		/// </summary>
		/// <param name="linkId">Идентификатор вставки.</param>
		public HierarchyLinkData GetLinkParameters(Guid linkId)
		{
			// If no row matches, this empty instance is returned rather than null, so callers
			// cannot test for null.
			HierarchyLinkData link = new HierarchyLinkData();
			using (DatabaseSession dbSession = new DatabaseSession(_database))
			{
				SelectQueryBuilder queryBuilder = SelectQueryBuilder.Create(_hierarchyGroup, _database);
				// Encryption support is copied from the gateway so the builder follows the same
				// setting as the reference.
				queryBuilder.EncryptionSupported = _hierarchyReferenceGateway.EncryptionSupported;
				ParametersBuilder.AddFields(_hierarchyReferenceGateway, queryBuilder, false, true);

				// The link id is passed through Escape rather than spliced into the SQL as raw
				// text.
				queryBuilder.Where.AddTerm(Common.SystemFields.LinkId, "=", queryBuilder.Escape(linkId));

				using (var reader = queryBuilder.ExecuteReader())
				{
					// Only the first row is read. Any further rows with the same link id are
					// ignored.
					if (reader.Read())
					{
						link = LinksReader.CreateLink(_hierarchyReferenceGateway, reader);
					}
				}
			}

			return link;
		}

		#endregion
	}
}
