/*
 * Runs queries through the OLE DB provider. It builds the connection string from the connection
 * parameters, opens OleDbConnection objects and turns library parameters into OleDbParameter
 * objects using the shared type converter. Building the connection string may also give back a
 * temporary directory, which Clear deletes before the base cleanup runs.
 */
using System.Data.Common;
using System.Data.OleDb;
using System.IO;
using SelroLia.DOCs.SqlMapper.Databases;
using SelroLia.DOCs.SqlMapper.Internal;

namespace SelroLia.DOCs.SqlMapper.Providers.OleDb
{
    internal class OleDbQueryExecutor : QueryExecutor
    {
        /// <summary>
        /// Set as a side effect of BuildConnectionString, and cleared back to null by Clear once
        /// the directory is deleted.
        /// </summary>
        private string _tempDirectory;

        public OleDbQueryExecutor(ConnectionParameters parameters) : base(parameters)
        {
        }

        protected override string BuildConnectionString()
        {
            // The out argument stores whatever directory the builder reports, replacing any
            // earlier value.
            return OleDbConnectionString.Build(Parameters, out _tempDirectory);
        }

        protected override DbConnection CreateConnection()
        {
            return new OleDbConnection(ConnectionString);
        }

        protected override DbParameter CreateParameter(SqlParameter parameter)
        {
            OleDbType type = OleDbDataTypesConverter.Instance.GetDbType(parameter.Type);
            // A MaxSize of zero or less falls back to the converter's maximum for the mapped type.
            // For example, a string parameter with no size gets int.MaxValue for VarWChar.
            int size = parameter.MaxSize > 0 ? parameter.MaxSize : OleDbDataTypesConverter.Instance.GetMaxSize(type);
            return new OleDbParameter(parameter.Name, type, size)
            {
                Value = (parameter.Value ?? System.DBNull.Value),
                IsNullable = parameter.Nullable
            };
        }

        public override DatabaseDetails GetDetails()
        {
            return OleDbDatabaseDetailsBuilder.Create(Parameters, this);
        }

        public override void Clear()
        {
            // The directory is removed recursively with all its files. Resetting the field to null
            // makes a second Clear skip the delete.
            if (_tempDirectory != null)
            {
                Directory.Delete(_tempDirectory, true);
                _tempDirectory = null;
            }

            base.Clear();
        }
    }
}
