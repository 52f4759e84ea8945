using System;
using System.Text;
using SelroLia.DOCs.Database.Select;

namespace SelroLia.DOCs.Database.Oracle
{
	/// <summary>
	/// Finds tables in the current user's schema that have no key-generation trigger and creates
	/// the trigger for each one.
	/// </summary>
	public class OracleRestoreIdentityTriggers
	{
	        private readonly DatabaseGateway gateway;

		/// <summary>
		/// Запрос возвращает имена таблиц с их типами первичного ключа, у которых нет тригеров для формирования ключа
		/// </summary>
		private const string queryRestoreIdentityTriggers =
        @"WITH TablesPK(table_name, column_name) 
        AS( 
            SELECT cols.table_name, MAX(cols.column_name) 
            FROM all_constraints cons, all_cons_columns cols 
            WHERE cons.constraint_type = 'P'  
              AND cons.constraint_name = cols.constraint_name  
              AND cons.owner = cols.owner  
              AND cons.owner = '{0}' 
            GROUP BY cols.table_name 
            HAVING COUNT(cols.table_name) = 1)  
  
        SELECT DISTINCT tpk.table_name, cols.COLUMN_NAME FROM TablesPK tpk   
            INNER JOIN all_tab_columns cols    
            ON tpk.table_name = cols.TABLE_NAME 
        WHERE cols.DATA_TYPE = 'NUMBER'   
          AND cols.NULLABLE = 'N'   
          AND cols.COLUMN_NAME = tpk.column_name   
          AND cols.DEFAULT_LENGTH IS NULL   
          AND cols.OWNER = '{0}'  
        ORDER BY tpk.table_name";

		public OracleRestoreIdentityTriggers(DatabaseGateway gateway)
		{
			this.gateway = gateway;
		}

		/// <summary>
		/// Восстанавливает триггеры для колонки первичного ключа, в случае если нет триггеров для этой колонки
		/// Добавлен по той причине, что при создании колонки идентификатора несколько разных таблиц 
		/// есть ошибки которые не дают отменить транзацкцию. При этом идентификатор создается, но транзакция не завершается из-за этой ошибки
		/// </summary>
		public void RestoreIdentityTriggers()
		{
			using (var session = new DatabaseSession(gateway))
			{
				// The schema owner is taken from the gateway user name, and the columns map by
				// position to TableName and PK.
				var tablesToRestoreIdentity = new RawQuery(gateway,
					String.Format(queryRestoreIdentityTriggers, gateway.UserName), true)
					.ExecuteList<TablePK>(new[] { "TableName", "PK" }, Array.Empty<object>());


				var identityTriggerSb = new StringBuilder();

				tablesToRestoreIdentity.ForEach(tpk =>
				{
					Structure.CreateTableQueryBuilder.BuildIdentityTrigger(gateway, identityTriggerSb, tpk.TableName, tpk.PK);

					// A failing table is skipped so the others are still restored.
					try
					{
						new RawQuery(gateway, identityTriggerSb.ToString(), false).ExecuteNonQuery(false);
					}
					catch
					{
						// При ошибках не следует прерывать выполнение работы запроса, поэтому игнорируется выполнение
					}

					// The builder is reused, so it is cleared after each table to keep trigger
					// texts from piling up.
					identityTriggerSb.Clear();
				});

				// Everything runs in one session and is committed once at the end.
				session.Commit();
			}
		}

		private class TablePK
		{
			public string TableName { get; set; }
			public string PK { get; set; }
		}
	}
}
