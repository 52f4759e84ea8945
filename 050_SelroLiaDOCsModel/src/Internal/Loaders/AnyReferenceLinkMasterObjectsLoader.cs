/*
 * Loads the master objects of the loader's reference that are tied, through one link group, to a
 * single given slave object, by asking the server for them. The base loader calls GetReader or
 * GetReaderAsync with its load settings and consumes the returned data set. Both overrides send
 * the same identifiers: the root's reference id, the link id, and the slave's reference and object
 * ids, so a change to one must be mirrored in the other.
 */
using System.Threading.Tasks;

using SelroLia.DOCs.Data;
using SelroLia.DOCs.Data.Search;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.RPC.Client;
using ParameterGroup = SelroLia.DOCs.Model.Structure.ParameterGroup;

namespace SelroLia.DOCs.Model.Internal.Loaders
{
    internal class AnyReferenceLinkMasterObjectsLoader : ObjectLoader
    {
        private readonly ParameterGroup _link;
        private readonly ReferenceObject _slaveObject;

        /// <summary>
        /// The loader is built on the reference's root object, so Object.Reference below resolves
        /// to this reference and its connection.
        /// </summary>
        public AnyReferenceLinkMasterObjectsLoader(Reference reference, ParameterGroup link, ReferenceObject slaveObject, LoadSettingsFilter filter)
            : base(reference.Root, filter, true)
        {
            _link = link;
            _slaveObject = slaveObject;
        }

        protected override ResponseReader<DynamicDataSet> GetReader(ObjectLoadSettings settings, ClientCallContext context = null)
        {
            return Object.Reference.Connection
                .Server
                .GetAnyReferenceLinkMasterObjects(Object.Reference.Id,
                                                  _link.Id,
                                                  _slaveObject.Reference.Id,
                                                  _slaveObject.Id,
                                                  settings,
                                                  context);
        }

        protected override ValueTask<ResponseReader<DynamicDataSet>> GetReaderAsync(ObjectLoadSettings settings, ClientCallContext context = null)
        {
            return Object.Reference.Connection
                .Server
                .GetAnyReferenceLinkMasterObjectsAsync(Object.Reference.Id,
                                                       _link.Id,
                                                       _slaveObject.Reference.Id,
                                                       _slaveObject.Id,
                                                       settings,
                                                       context);
        }
    }
}
