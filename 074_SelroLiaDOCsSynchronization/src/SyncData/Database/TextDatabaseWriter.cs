/*
 * Writes the data set through DatabaseFileWriter against the database schema, then adds the
 * settings' external file path to the provider's results.
 */
using System.Threading.Tasks;

using SelroLia.DOCs.Data;
using SelroLia.DOCs.SqlMapper.Queries;
using SelroLia.DOCs.Synchronization.SyncData;

namespace SelroLia.DOCs.Synchronization.SyncData.Database
{
    internal sealed class TextDatabaseWriter : DatabaseWriter
    {
        /// <summary>
        /// Fetched on the first write and reused by every later write on this instance.
        /// </summary>
        private DatabaseInfo _schema;

        public TextDatabaseWriter(SelroLia.DOCs.SyncData.Model.DatabaseAdapter database, SyncDataProvider dataProvider)
            : base(database, dataProvider) { }

        protected sealed override async ValueTask WriteAsync(DynamicDataSet dataSet)
        {
            if (_schema == null)
                _schema = await Database.GetSchemaAsync(DataProvider.Token).ConfigureAwait(false);

            // A synchronous call; the path is appended only if it returns without throwing.
            DatabaseFileWriter.Write(Database, _schema, dataSet);

            DataProvider.Results.AppendFilePath(DataProvider.Settings.ExternalFilePath);
        }
    }
}
