/*
 * Rebuilds a connector collection from serialized connector data, mapping 2D entries with their
 * start and end points and 3D entries with their local coordinate system.
 */
using System.Collections.Generic;
using System.Linq;

using SelroLia.DOCs.Model.FilePreview.CADService;

namespace SelroLia.DOCs.Model.FilePreview.Contract.Models.Converters
{
    internal static class ConnectorCollectionConverterExtension
    {
        public static ConnectorCollection ConvertToConnectorCollection(this List<ConnectorData> connectorDatas)
        {
            var connectors2D = connectorDatas.OfType<Connector2DData>().Select(d => new Connector2D(d.Name, d.UniqueId)
            {
                StartNode = d.StartNode.ConvertToPoint2D(),
                EndNode = d.EndNode.ConvertToPoint2D(),
            });

            var connectors3D = connectorDatas.OfType<Connector3DData>().Select(d => new Connector3D(d.Name, d.UniqueId, d.Lcs.ConvertToLcs()));

            var collection = new List<Connector>();

            // 2D connectors always come before 3D ones, whatever the input order; OfType drops
            // entries of any other type, and nulls.
            collection.AddRange(connectors2D);
            collection.AddRange(connectors3D);

            return new ConnectorCollection() { Collection = collection };
        }
    }
}
