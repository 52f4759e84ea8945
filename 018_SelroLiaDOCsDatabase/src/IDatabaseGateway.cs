using SelroLia.DOCs.Common;
using SelroLia.DOCs.Data;



namespace SelroLia.DOCs.Database
{
    /// <summary>
    /// Represents a gateway to the database for executing operations according to their types.
    /// </summary>
    public interface IDatabaseGateway
    {
        /// <summary>
        /// Checks if the gateway contains a link to a database capable of executing database operations.
        /// If the database cannot be used, an exception is triggered.
        /// </summary>
        void Validate();

        /// <summary>
        /// Gets the database object, with which the gateway interacts.
        /// </summary>
        DatabaseGateway Database { get; }

        /// <summary>
        /// Gets the type of the database server, with which the gateway interacts.
        /// </summary>
        DatabaseServerType DatabaseServer { get; }
    }

    /// <summary>
    /// Provides operations for executing queries within multiple database sessions.
    /// </summary>
    public interface IMultiDatabaseGateway : IDatabaseGateway
    {
        /// <summary>
        /// Gets the database object cloned from the main database object of this gateway.
        /// </summary>
        DatabaseGateway DatabaseClone { get; }

        /// <summary>
        /// Creates a clone of the main database object of the gateway.
        /// </summary>
        void CreateDatabaseClone();

        /// <summary>
        /// Releases the clone of the main database object of the gateway.
        /// </summary>
        void ReleaseDatabaseClone();
    }
}
