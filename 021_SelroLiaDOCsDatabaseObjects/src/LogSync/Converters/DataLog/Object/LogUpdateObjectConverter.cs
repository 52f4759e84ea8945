/*
 * Turns a logged object-update event into a reference object holding the object's new state. It
 * mirrors the create converter, except that the object's Guid is first resolved to its database id
 * in the group found from the description's Reference Guid. As a result, the built object carries
 * both the id and the Guid. The deserialized description is returned alongside it.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Xml.Serialization;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.DatabaseObjects.LogSync.ConvertResult.DataLog.Object;
using SelroLia.DOCs.DatabaseObjects.Logging;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Data;

namespace SelroLia.DOCs.DatabaseObjects.LogSync.Converters.DataLog.Object
{
	internal sealed class LogUpdateObjectConverter : DataLogBaseConverter
	{
		private static readonly XmlSerializer _xmlSerializer = new XmlSerializer( typeof( ObjectUpdateXMLDescription ) );

		#region Instance .ctor

		public LogUpdateObjectConverter( DatabaseGateway database, ClientSessionData session )
			: base( database, session )
		{
		}

		#endregion

		#region Instance public methods

		public UpdateObjectConvertResult Convert( EventLogRecord logRecord )
		{
			if ( logRecord == null )
			{
				throw new ArgumentNullException( nameof( logRecord ) );
			}

			ObjectUpdateXMLDescription xmlDescription = XmlHelper.Deserialize<ObjectUpdateXMLDescription>( logRecord.Description, _xmlSerializer );

			int parameterGroupId = GetParameterGroup( xmlDescription.Reference.Guid ).Key.Id;
			int objectId = GetObjectIdActualOrLast( parameterGroupId, xmlDescription.ReferenceObject.Guid );

			ReferenceDataObject updatedReferenceDataObject = new ReferenceDataObject( objectId, xmlDescription.ReferenceObject.Guid )
			{
				GroupId = parameterGroupId,
				ClassId = GetClassId( xmlDescription.ObjectClass.Guid ),
				State = xmlDescription.State
			};

			// These three base-class calls fill the object in place, since nothing they return is
			// kept. They run after the group, class and state are set, in the same order as on
			// create.
			ConvertParametersData( xmlDescription.Parameters, updatedReferenceDataObject );
			ConvertLinksData( xmlDescription.Links, updatedReferenceDataObject );
			ConvertNomenclatureHierarchy(xmlDescription.NomenclatureLinkedObject, xmlDescription.LinkedObject, xmlDescription.LinkedObjectClass, updatedReferenceDataObject);

			return new UpdateObjectConvertResult( updatedReferenceDataObject, xmlDescription );
		}

		#endregion
	}
}
