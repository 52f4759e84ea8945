/*
 * Reads and changes file-server records kept in the FileServers parameter group. GetServers and
 * GetDefaultFileServer each load that group's description through ParameterGroupsGateway and find
 * fields in it. Each then builds a select limited to current, undeleted, non-temporary rows.
 * GetServers turns every row into an immutable FileServerDescription, while GetDefaultFileServer
 * returns a single object id. SetDefaultFileServer hands the choice to a stored procedure run
 * inside a database session.
 */
using System.Collections.Generic;
using System.Data.Common;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Data.Search;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.Programmability;
using SelroLia.DOCs.Database.Select;

namespace SelroLia.DOCs.DatabaseObjects.Gateways
{
    /// <summary>
    /// Описание одного файл-сервера.
    /// </summary>
    public sealed class FileServerDescription
    {
        /// <summary>
        /// Internal, so instances are made only inside this assembly, for example by GetServers
        /// from query rows.
        /// </summary>
        internal FileServerDescription(string name, string address)
        {
            Name = name;
            Address = address;
        }

        /// <summary>
        /// Имя файл-сервера
        /// </summary>
        public string Name { get; }

        /// <summary>
        /// Адрес файл-сервера
        /// </summary>
        public string Address { get; }

        public override string ToString()
        {
            // A server named A with address B is shown as "A [B]".
            return Name + " [" + Address + "]";
        }
    }

    /// <summary>
    /// Шлюз к файл-серверам.
    /// </summary>
    public sealed class FileServersGateway : Gateway
    {
        public FileServersGateway(DatabaseGateway database, ClientSessionData session)
            : base(database, session)
        {
        }

        public FileServersGateway(Gateway gateway)
            : base(gateway)
        {
        }

        /// <summary>
        /// Получение списка файл-серверов.
        /// </summary>
        public List<FileServerDescription> GetServers()
        {
            ParameterGroupsGateway gateway = new ParameterGroupsGateway(this);
            // The group description supplies the field metadata that the Find calls and the select
            // builder below depend on.
            ParameterGroup group = gateway.GetParameterGroup(SystemParameterGroups.FileServers, true, false, true, true);
            ParameterInfo nameInfo = group.Parameters.Find(FileServerFields.FileServerName);
            ParameterInfo addressInfo = group.Parameters.Find(FileServerFields.FileServerAddress);
            // Only rows whose actual-version flag is 1 and whose deleted and temporary flags are 0
            // are returned.
            SelectQueryBuilder select = SelectQueryBuilder.Create(group, Database)
                .AddField(nameInfo)
                .AddField(addressInfo)
                .WithTerm(SystemFields.ActualVersion, OperationType.Equal, 1)
                .WithTerm(SystemFields.Deleted, OperationType.Equal, 0)
                .WithTerm(SystemFields.Temporary, OperationType.Equal, 0);

            List<FileServerDescription> result = new List<FileServerDescription>();
            using (DbDataReader reader = select.ExecuteReader())
            {
                while (reader.Read())
                {
                    // Ordinals follow the AddField order: name at 0, address at 1.
                    string name = reader.GetString(0);
                    string address = reader.GetString(1);
                    result.Add(new FileServerDescription(name, address));
                }
            }

            return result;
        }

        /// <summary>
        /// Получение идентификатора сервера по умолчанию.
        /// </summary>
        public int GetDefaultFileServer()
        {
            ParameterGroupsGateway gateway = new ParameterGroupsGateway(this);
            ParameterGroup group = gateway.GetParameterGroup(SystemParameterGroups.FileServers, true, false, true, true);
            ParameterInfo idInfo = group.Parameters.Find(FileServerFields.DefaultServer);
            // Rows are sorted descending by the default-server field and only the first row's
            // object id is taken, so the row with the largest value in that field wins.
            int id = SelectQueryBuilder.Create(group, Database).SetTop(1).AddField(SystemFields.ObjectID)
                .WithTerm(SystemFields.ActualVersion, OperationType.Equal, 1)
                .WithTerm(SystemFields.Deleted, OperationType.Equal, 0)
                .WithTerm(SystemFields.Temporary, OperationType.Equal, 0)
                .AddOrder(idInfo.FieldName, DOCs.Data.Search.SortOrder.Descending)
                .ExecuteInt(true);
            // Any non-positive result, for example -1, is reported as 0.
            return id <= 0 ? 0 : id;
        }

        /// <summary>
        /// Установка серверу идентификатора сервера по умолчанию.
        /// </summary>
        public void SetDefaultFileServer(int fileServerId)
        {
            // The session object is disposed when the block ends, even if the procedure call
            // throws.
            using (new DatabaseSession(Database))
            {
                StoredProcedureBuilder spb = new StoredProcedureBuilder(StoredProcedures.SetDefaultFileServer, Database);
                // The id is passed through Escape before it becomes the procedure's only argument.
                spb.SetParameters(spb.Escape(fileServerId));
                spb.ExecuteNonQuery();
            }
        }
    }
}
