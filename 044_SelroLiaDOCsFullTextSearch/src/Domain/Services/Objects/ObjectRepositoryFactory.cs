/*
 * Builds an object repository per parameter group. Each Create call makes a new ReferenceGateway
 * bound to the group's id, sharing the database gateway and client session given to the factory.
 */
namespace SelroLia.DOCs.FullTextSearch.Domain.Services.Objects
{
    using DatabaseObjects;
    using DatabaseObjects.Gateways;
    using SelroLia.DOCs.Data;
    using SelroLia.DOCs.Database;

    public class ObjectRepositoryFactory : IObjectRepositoryFactory
    {
        private readonly DatabaseGateway _database;
        private readonly ClientSessionData _session;

        public ObjectRepositoryFactory(DatabaseGateway database, ClientSessionData session)
        {
            _database = database;
            _session = session;
        }

        public IObjectRepository Create(ParameterGroup parameterGroup)
        {
            var referenceGateway = new ReferenceGateway(_database, _session, parameterGroup.Key.Id);
            return new ObjectRepository(referenceGateway);
        }
    }
}
