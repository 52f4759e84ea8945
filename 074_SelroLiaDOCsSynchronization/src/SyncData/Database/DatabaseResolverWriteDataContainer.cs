/*
 * Resolver write container that stages rows in its own DynamicDataSet, sized by the write packet
 * size. It hands both flushing steps to one DatabaseWriter created with the container.
 */
using System.Threading.Tasks;

using SelroLia.DOCs.Data;
using SelroLia.DOCs.Synchronization.SyncData.Containers;
using SelroLia.DOCs.Synchronization.SyncData.Resolvers;
using SelroLia.DOCs.SyncData.Model;

namespace SelroLia.DOCs.Synchronization.SyncData.Database
{
    internal sealed class DatabaseResolverWriteDataContainer : ResolverWriteDataContainer
    {
        private readonly DatabaseWriter _writer;

        public DatabaseResolverWriteDataContainer(SyncDataProvider dataProvider, DatabaseAdapter database)
            : base(dataProvider, dataProvider.Settings.WritePacketSize)
        {
            Database = database;
            DataSet = new DynamicDataSet
            {
                Capacity = PacketSize,
            };

            // The writer is created once here and reused by both apply methods.
            _writer = DatabaseWriter.Create(Database, DataProvider);
        }

        public DatabaseAdapter Database { get; }

        public DynamicDataSet DataSet { get; }

        public int ProcessedCount { get; set; }

        /// <summary>
        /// The packet apply passes PacketSize and true, while ApplyResultAsync below passes null
        /// and false to the same writer method.
        /// </summary>
        public sealed override ValueTask ApplyAsync()
        {
            return _writer.SetResultAsync(DataSet, PacketSize, true);
        }

        public sealed override ValueTask ApplyResultAsync()
        {
            return _writer.SetResultAsync(DataSet, null, false);
        }
    }
}
