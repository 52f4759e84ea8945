using System;
using SelroLia.DOCs.Common;
using static SelroLia.DOCs.Data.ExtendedParameters;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.ChangingData;
using SelroLia.DOCs.Database.Select;
using static SelroLia.DOCs.Data.ExtendedParameters.Fields;
using SelroLia.DOCs.ServerResources.Strings;

namespace SelroLia.DOCs.ServerSetup.Actions
{
	/// <summary>
	/// Создание хранилища дополнительных параметров по умолчанию
	/// </summary>
	public class CreateDefaultExtParametersStorage : SetupAction
	{
		/// <summary>
		/// Seeds the default storage for extra attributes with Id 0 and the fixed default-values
		/// Guid.
		/// </summary>
		protected override void Run(DatabaseSession session)
		{
			var db = session.Database;
            var existingStoragesCount = SelectQueryBuilder
                .Create(DatabaseObjects.SystemTables.ExtendedParametersStorages, db)
                .AddField(ExtendedParametersStorages.PK)
                .WithTerm(ExtendedParametersStorages.PK, "=", 0)
                .First()
                .ExecuteInt();

			// Если в системе есть хранилища, то пропускаем их создание и просто выходим
			if (existingStoragesCount == 0)
			{
				return;
			}

            // Unlike the access-level action, this checks the table itself and not sequence
            // support, so IDENTITY_INSERT is toggled on MSSql only where the table has an identity.
            if (db.DatabaseServer == DatabaseServerType.SqlServer )
			{
                new RawQuery(db, string.Format("IF OBJECTPROPERTY(OBJECT_ID('{0}'), 'TableHasIdentity') = 1 SET IDENTITY_INSERT {0} ON", DatabaseObjects.SystemTables.ExtendedParametersStorages)).ExecuteNonQuery();
			}

			// Id 0 and the Guid from Consts.DefaultValuesStorageGuid are both fixed, so this
			// storage has the same key on every installation.
			InsertQueryBuilder
				.Create(DatabaseObjects.SystemTables.ExtendedParametersStorages, db)
				.SetFieldValue(ExtendedParametersStorages.PK, db.Escape(0))
				.SetFieldValue(ExtendedParametersStorages.Guid, db.Escape(Consts.DefaultValuesStorageGuid))
				.SetFieldValue(ExtendedParametersStorages.Name, db.Escape(Texts.ExtendedParameterDefaultStorageName))
				.SetFieldValue(ExtendedParametersStorages.Comment, db.Escape(Texts.ExtendedParameterDefaultStorageComment))
				.ExecuteNonQuery();

            // Switched off straight after the insert, because MSSql allows IDENTITY_INSERT on only
            // one table per session.
            if (db.DatabaseServer == DatabaseServerType.SqlServer )
			{
				new RawQuery(db, string.Format("IF OBJECTPROPERTY(OBJECT_ID('{0}'), 'TableHasIdentity') = 1 SET IDENTITY_INSERT {0} OFF", DatabaseObjects.SystemTables.ExtendedParametersStorages)).ExecuteNonQuery();
			}
		}

		#region Конфигурация

		/// <summary>Невидимое действие</summary>
		public override bool Visible
		{
			get { return false; }
		}

		/// <summary>Текст операции, для отображения во вложенных действиях</summary>
		public override string ActionComment
		{
			get { return Texts.CreateDefaultExtParametersStorageAction; }
		}

		#endregion
	}
}
