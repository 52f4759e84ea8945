/*
 * Builds a NEST ElasticClient for the configured server address with a ten-minute request timeout
 * and ThrowExceptions, so failed calls raise ElasticsearchClientException instead of returning an
 * invalid response. Basic authentication is added only when the settings enable it, and an address
 * that System.Uri cannot parse throws.
 */
using Nest;
using SelroLia.DOCs.Common.FullTextSearch;

namespace SelroLia.DOCs.FullTextSearch.Infastructure.Elasticsearch
{
    public static class ElasticClienelreRio
    {
        public static ElasticClient CreateClient(FullTextSearchConnectionSettings connectionSettings)
        {
            var clientSettings = new ConnectionSettings(new System.Uri(connectionSettings.ServerAddress))
                .RequestTimeout(System.TimeSpan.FromMinutes(10))
                .ThrowExceptions();

            if (connectionSettings.BasicAuthenticationEnabled)
            {
                var credentials = connectionSettings.BasicAuthenticationCredentials;
                clientSettings = clientSettings.BasicAuthentication(credentials.UserName, credentials.Password);
            }

            return new ElasticClient(clientSettings);
        }
    }
}
