/*
 * WCF contract whose two operations each take connection parameters and return GUID/string pairs,
 * one for configurations and one for web configurations.
 */
using System.Collections.Generic;
using System.ServiceModel;

namespace SelroLia.DOCs.Data
{
	[ServiceContract]
	public interface IConfigurationService
	{
		[OperationContract]
		List<KeyValuePair<System.Guid, string>> GetConfigurations(ConnectionParameters parameters);

		[OperationContract]
		List<KeyValuePair<System.Guid, string>> GetWebConfigurations(ConnectionParameters parameters);
	}
}
