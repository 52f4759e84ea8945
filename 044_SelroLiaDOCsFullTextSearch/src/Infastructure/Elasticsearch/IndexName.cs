/*
 * Names search indices, lowercased by ElementName; a parameter group's index name is the resource
 * prefix followed by the group's id value.
 */
using SelroLia.DOCs.FullTextSearch.Domain.Models.Objects;
using SelroLia.DOCs.ServerResources.Strings;

namespace SelroLia.DOCs.FullTextSearch.Infastructure.Elasticsearch
{
    internal class IndexName : ElementName
    {
        public IndexName(string name) 
            : base(name)
        {
        }

        public IndexName(ParameterGroupId parameterGroupId) 
            : base(Texts.ParameterGroupIndexNamePrefix + parameterGroupId.Value)
        {
        }
    }
}
