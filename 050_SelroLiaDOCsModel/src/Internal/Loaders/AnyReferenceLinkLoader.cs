/*
 * Loads the objects linked to a master object through a link group, fetching reference data from
 * the server either synchronously or asynchronously and turning each record into a reference
 * object. LoadData and LoadDataAsync take an object id from the loader's reference object or
 * complex hierarchy link. CreateLoadSettings adjusts the request for deleted, partial, prototype
 * and revision-aware cases. Process converts each record with its own trimmed copy of the
 * reference's load settings. Convert drops objects that fall outside the configuration settings or
 * were removed from the link, and Clear keeps the link's added objects.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.Links;
using SelroLia.DOCs.RPC.Client;
using AnyReferenceLink = SelroLia.DOCs.Model.References.Links.AnyReferenceLink;
using LinkInfo = SelroLia.DOCs.Model.References.Links.LinkInfo;

namespace SelroLia.DOCs.Model.Internal.Loaders
{
    internal class AnyReferenceLinkLoader : ListLoader
    {
        /// <summary>
        /// Stays null when the protected constructor is used; Convert and Clear then skip all link
        /// handling.
        /// </summary>
        private readonly AnyReferenceLink _link;
        public AnyReferenceLinkLoader( AnyReferenceLink link )
            : base( link.Master, null )
        {
            _link = link;
        }

        protected AnyReferenceLinkLoader( DesktopObject @object )
            : base( @object, null )
        {
        }

        protected override List<ReferenceDataObject> LoadData( DataLoadSettings settings )
        {
            var referenceObject = ReferenceObject;
            var complexLink = Object as ComplexHierarchyLink;

            // The reference object's id wins, then the complex link's id; with neither, the id is
            // 0 and an empty list is returned without calling the server.
            int objectId = referenceObject?._baseObject.Id ?? complexLink?.Id ?? 0;

            if ( objectId == 0 )
                return new List<ReferenceDataObject>();

            // The server is queried by the owning reference id, the link group id and the object
            // id.
            return Connection.Server.GetLinkReferenceData( Object.Reference.Id, GetLinkId(), settings, objectId );
        }

        protected override async ValueTask<List<ReferenceDataObject>> LoadDataAsync( DataLoadSettings settings, CancellationToken token )
        {
            var referenceObject = ReferenceObject;
            var complexLink = Object as ComplexHierarchyLink;

            int objectId = referenceObject?._baseObject.Id ?? complexLink?.Id ?? 0;

            if ( objectId == 0 )
                return new List<ReferenceDataObject>();

            // The cancellation token is cast to a call context so the server call can be
            // cancelled.
            return await Connection.Server.GetLinkReferenceDataAsync( Object.Reference.Id, GetLinkId(), settings, objectId, (ClientCallContext)token ).ConfigureAwait( false );
        }

        protected virtual ServerConnection Connection
        {
            get
            {
                return _link.Master.Reference.Connection;
            }
        }

        protected virtual int GetLinkId()
        {
            return _link.LinkGroup.Id;
        }

        protected override DataLoadSettings CreateLoadSettings( LoadSettings loadSettings )
        {
            var settings = base.CreateLoadSettings( loadSettings );

            // When the master object is itself deleted, deleted linked objects are requested as
            // well.
            if ( ( ReferenceObject?._baseObject.ObjectInfo.Deleted ?? false ) )
            {
                settings.Deleted = DeletedLoadSettings.Load;
            }

            if ( loadSettings._prototypeMode )
            {
                settings.AddState( ReferenceDataObject.States.DeleteOnConvertPrototype );
            }

            // A partial master or one with a prototype marks the loaded objects as having base
            // info loaded.
            if ( ( ReferenceObject?._baseObject.ObjectInfo.Partial ?? false ) || ReferenceObject?.Prototype != null )
            {
                settings.AddState( ReferenceDataObject.States.BaseInfoLoaded );
            }

            var pg = ReferenceObject?.Reference.ParameterGroup;
            // Revision selection terms are sent only when the parameter group supports both
            // configuration settings and revisions.
            if ( pg != null && pg.SupportsConfigurationSettings && pg.SupportsRevisions )
            {
                settings.AllSelectRevisionsTerms = Object.Reference.ConfigurationSettings?.GetAllSelectRevisionsTerms( Object.Reference.ParameterGroup );
            }

            return settings;
        }

        protected override ReferenceObject Convert( ReferenceDataObject dataObject, Reference reference, ReferenceObject defaultParent, LoadSettings loadSettings )
        {
            var referenceObject = base.Convert( dataObject, reference, defaultParent, loadSettings );
            if ( referenceObject == null )
                return null;

            // Under configuration settings, objects outside the current configuration are
            // discarded.
            if ( reference.LoadSettings.UseConfigurationSettings && !referenceObject.BelongsToConfigurationSettings() )
                return null;

            if ( _link == null )
                return referenceObject;

            // The link is notified before the removal check, so it sees every converted object,
            // including ones dropped next.
            _link.OnLinkedObjectLoaded( referenceObject );

            if ( !_link.IsObjectRemoved( referenceObject ) )
                return referenceObject;

            return null;
        }

        public override void Process( List<ReferenceDataObject> data, LoadSettings loadSettings )
        {
            if ( data == null )
                return;

            // Capacity is enlarged once for the whole batch before objects are added.
            EnlargeObjectCollection( data );

            foreach ( var dataObject in data )
            {
                var reference = GetReference( dataObject );
                if ( reference == null )
                    continue;

                // Cloned so that trimming parameters for one record leaves the reference's shared
                // settings untouched.
                var objectLoadSettings = reference.LoadSettings.Clone();

                // Iterates a snapshot because parameters are removed inside the loop; for example,
                // settings {5, 7} and a record carrying only 5 leave {5}.
                foreach ( int loadSettingsParameter in objectLoadSettings._parameters.ToArray() )
                {
                    if ( dataObject.Parameters.All( x => x.ParameterId != loadSettingsParameter ) )
                        objectLoadSettings._parameters.Remove( loadSettingsParameter );
                }

                // The reference root serves as the default parent when the record names none.
                var referenceObject = Convert( dataObject, reference, reference.Root, objectLoadSettings );
                if ( referenceObject != null )
                    _objects.Add( referenceObject );
            }
        }

        protected virtual Reference GetReference( ReferenceDataObject dataObject )
        {
            return ( (LinkInfo)_link )?.GetReference( dataObject );
        }

        public override void Clear()
        {
            if ( _link == null )
            {
                base.Clear();
                return;
            }

            // Added objects are read before base.Clear and then restored, so pending additions
            // survive a clear.
            var addedObjects = _link.GetAddedObjects();
            base.Clear();
            _objects = addedObjects;
        }
    }
}
