/*
 * Collects the ids of objects to export from one reference, whose parameter group is the master
 * group. The ids go into a set, so repeats are kept once: adding 3, 3 and 7 leaves {3, 7}. The
 * static factories check that the reference is active before creating settings. ToServerSettings
 * turns the collected ids plus the base settings into the server-side request.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.Resources.Strings;
using ParameterGroup = SelroLia.DOCs.Model.Structure.ParameterGroup;
using GroupActivityStatus = SelroLia.DOCs.Model.Structure.GroupActivityStatus;

namespace SelroLia.DOCs.Model.DataExchange.Settings
{
	public class ExportObjectsSettings : ExportSettings
	{
        private readonly HashSet<int> _objectIds = new HashSet<int>();

        internal ExportObjectsSettings( ParameterGroup masterGroup ) : base( masterGroup )
        {
        }

        public IReadOnlyCollection<int> ObjectIds => _objectIds;

        public bool ContainsObjectId( int objectId )
        {
            return _objectIds.Contains( objectId );
        }

        public void AddObject( ReferenceObject referenceObject )
        {
            if ( referenceObject == null )
                throw new ArgumentNullException( nameof( referenceObject ) );

            // Objects from another reference, objects with Changing set and objects with Id 0 are
            // refused; the exception message carries only the parameter name.
            if ( referenceObject.Reference.ParameterGroup.Id != MasterGroup.Id || referenceObject.Changing ||
                 referenceObject.Id == 0 )
                throw new InvalidOperationException( nameof( referenceObject ) );

            _objectIds.Add( referenceObject.Id );
        }

        /// <summary>
        /// Unlike the object overload, a raw id is not checked against the master group; only
        /// values of 0 or below are refused.
        /// </summary>
        public void AddObject( int objectId )
        {
            if ( objectId <= 0 )
                throw new ArgumentNullException( nameof( objectId ) );

            _objectIds.Add( objectId );
        }

        public void AddObjects( IEnumerable<ReferenceObject> referenceObjects )
        {
            if ( referenceObjects == null )
                throw new ArgumentNullException( nameof( referenceObjects ) );

            // Items are added one at a time, so a refused item stops the loop and leaves the
            // earlier items in the set.
            foreach ( var referenceObject in referenceObjects )
                AddObject( referenceObject );
        }

        public void AddObjects( IEnumerable<int> objectIds )
        {
            if ( objectIds == null )
                throw new ArgumentNullException( nameof( objectIds ) );

            foreach ( var objectId in objectIds )
                AddObject( objectId );
        }

        public static ExportObjectsSettings Create( ReferenceInfo referenceInfo )
        {
            if ( referenceInfo == null )
                throw new ArgumentNullException( nameof( referenceInfo ) );

            // The reference's Description is the parameter group used as master group, and an
            // inactive reference is refused before it is read.
            if ( referenceInfo.ActivityStatus != GroupActivityStatus.Normal )
                throw new InvalidOperationException( string.Format( Messages.OpenInnactiveReferenceError, referenceInfo.Name ) );

            return new ExportObjectsSettings( referenceInfo.Description );
        }

        public static async ValueTask<ExportObjectsSettings> CreateAsync( ReferenceInfo referenceInfo, CancellationToken token = default )
        {
            if ( referenceInfo == null )
                throw new ArgumentNullException( nameof( referenceInfo ) );

            if ( referenceInfo.ActivityStatus != GroupActivityStatus.Normal )
                throw new InvalidOperationException( string.Format( Messages.OpenInnactiveReferenceError, referenceInfo.Name ) );

            // ConfigureAwait(false) lets the continuation run without returning to the caller's
            // synchronization context.
            return new ExportObjectsSettings( await referenceInfo.GetDescriptionAsync( token ).ConfigureAwait( false ) );
        }

        public static ExportObjectsSettings Create( ParameterGroup referenceGroup )
        {
            if ( referenceGroup == null )
                throw new ArgumentNullException( nameof( referenceGroup ) );

            // The reference check comes before the activity check, so a non-reference group always
            // gets ArgumentException.
            if ( !referenceGroup.IsReference )
                throw new ArgumentException( string.Format( Messages.ParameterGroupIsNotReference, referenceGroup ), nameof( referenceGroup ) );

            if ( referenceGroup.ActivityStatus != GroupActivityStatus.Normal )
                throw new InvalidOperationException( string.Format( Messages.OpenInnactiveReferenceError, referenceGroup.Name ) );

            return new ExportObjectsSettings( referenceGroup );
        }

        internal ExportDataSettings ToServerSettings()
        {
            // The id set is handed over first, then FillServerSettings adds the settings kept by
            // the base class.
            var serverSettings = new ExportDataSettings() { ObjectIds = _objectIds };

            FillServerSettings( serverSettings );

            return serverSettings;
        }
	}
}
