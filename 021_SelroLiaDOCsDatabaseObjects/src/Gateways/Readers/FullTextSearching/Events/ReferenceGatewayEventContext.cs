/*
 * Event context that also keeps the ReferenceGateway it was built from, next to the database and
 * session the base takes from it.
 */
namespace SelroLia.DOCs.DatabaseObjects.Gateways.Readers.FullTextSearching.Events
{
	public class ReferenceGatewayEventContext : GatewayEventContext
	{
		public ReferenceGatewayEventContext(ReferenceGateway gateway)
			: base(gateway)
		{
			ReferenceGateway = gateway;
		}

		public ReferenceGateway ReferenceGateway { get; }
	}
}
