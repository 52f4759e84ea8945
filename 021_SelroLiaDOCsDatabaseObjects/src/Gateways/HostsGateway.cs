/*
 * Maps host names to integer ids in the Hosts system table and creates a row the first time a name
 * is seen. Each query runs inside its own DatabaseSession, and AddHost calls GetHostId while its
 * own session is still open, so the sessions nest. GetHostIdAddIfNotExist ties the steps together:
 * it looks the name up, inserts it when no positive id comes back, and then reads the stored id
 * back by name.
 */
using System;
using System.Collections.Generic;
using SelroLia.DOCs.Data.Search;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.ChangingData;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.ServerResources;
using Strings = SelroLia.DOCs.ServerResources.Strings;

namespace SelroLia.DOCs.DatabaseObjects.Gateways
{
    public class HostsGateway : Gateway
    {
        public HostsGateway( DatabaseGateway database, ClientSessionData session ) : base( database, session )
        {
        }

        /// <summary>
        /// Returns every host name in the table sorted by name, reading only the first selected
        /// column of each row.
        /// </summary>
        public List<string> GetHosts()
        {
            SelectQueryBuilder selectQueryBuilder = SelectQueryBuilder.Create( SystemTables.Hosts, Database );
            selectQueryBuilder.AddField( Fields.Hosts.HostName );
            selectQueryBuilder.AddOrder( Fields.Hosts.HostName );

            List<string> names = new List<string>();

            using ( new DatabaseSession( Database ) )
            using ( var dataReader = selectQueryBuilder.ExecuteReader() )
            {
                while ( dataReader.Read() )
                {
                    names.Add( dataReader.GetString( 0 ) );
                }
            }

            return names;
        }

        public int GetHostId( string hostName )
        {
            using ( new DatabaseSession( Database ) )
            {
                SelectQueryBuilder qb = SelectQueryBuilder.Create( SystemTables.Hosts, Database );
                qb.AddField( Fields.Hosts.HostID );
                // The name is matched with a LIKE term against the value returned by Escape, which
                // is given 255 as its second argument.
                qb.Where.AddTerm( Fields.Hosts.HostName, "LIKE", qb.Escape( hostName, 255 ) );

                // The HostID read by ExecuteInt is returned as is; GetHostIdAddIfNotExist treats
                // any value below 1 as "not found".
                return qb.ExecuteInt( false );
            }
        }

        /// <summary>
        /// Добавление имени хоста.
        /// </summary>
        /// <param name="hostName">Имя хоста</param>
        /// <returns>Сгенерированный идентификатор</returns>
        public int AddHost( string hostName )
        {
            using ( new DatabaseSession( Database ) )
            {
                InsertQueryBuilder qb = InsertQueryBuilder.Create( SystemTables.Hosts, Database );
                qb.SetFieldValue( Fields.Hosts.HostName, qb.Escape( hostName, 255 ) );
                // Each new host row also gets a freshly generated Guid alongside its name.
                qb.SetFieldValue( Fields.Hosts.s_Guid, qb.Escape( Guid.NewGuid() ) );
                // HostID is given no value here; AddGenerateKey leaves it to the key generator.
                qb.AddGenerateKey( Fields.Hosts.HostID );
                qb.ExecuteNonQuery();
                // Необходимо вернуть записанный идентификатор, т.к. генератор мог поменяться из-за блокировок во время записи
                return GetHostId( hostName );
            }
        }

        /// <summary>
        /// Получение идентификатора имени хоста из таблицы <see cref="SystemTables.Hosts"/> с созданием записи в случае отсутствия.
        /// </summary>
        /// <param name="hostName">Имя хоста для поиска</param>
        public int GetHostIdAddIfNotExist( string hostName )
        {
            // Null or empty names are rejected before any query runs, so neither a lookup nor an
            // insert happens for them.
            if ( string.IsNullOrEmpty( hostName ) )
            {
                throw new InvalidOperationException( Strings.Texts.EmptyHostName );
            }

            int hostId = GetHostId( hostName );
            // Zero and negative results both count as missing, so either one leads to an insert.
            if ( hostId < 1 )
            {
                hostId = AddHost( hostName );

                // If reading back the inserted row still yields no positive id, the name is
                // reported as not saved rather than an invalid id being returned.
                if ( hostId < 1 )
                {
                    throw new InvalidOperationException( string.Format( Strings.Texts.HostNameNotSaved, hostName ) );
                }
            }

            return hostId;
        }

        /// <summary>
        /// Reverse of GetHostId: reads the HostName of the row whose HostID equals the given id,
        /// using the fluent WithTerm form and ExecuteScalar&lt;string&gt;.
        /// </summary>
        public string GetHostName( int hostId )
        {
            using ( new DatabaseSession( Database ) )
            {
                SelectQueryBuilder qb = SelectQueryBuilder.Create( SystemTables.Hosts, Database );
                return qb.AddField( Fields.Hosts.HostName )
                    .WithTerm( Fields.Hosts.HostID, OperationType.Equal, hostId )
                    .ExecuteScalar<string>( false );
            }
        }
    }
}
