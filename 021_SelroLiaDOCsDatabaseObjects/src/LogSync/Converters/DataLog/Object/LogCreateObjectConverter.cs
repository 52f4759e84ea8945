/*
 * Turns a logged object-creation event into a new reference object built from the deserialized
 * Description XML. The group comes from the description's Reference Guid, the class id comes from
 * its class Guid, and the state is copied as is. Parameters, links and nomenclature links are then
 * added by inherited helpers. The result holds both the object and the description.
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
	internal sealed class LogCreateObjectConverter : DataLogBaseConverter
	{
		private static readonly XmlSerializer _xmlSerializer = new XmlSerializer( typeof( ObjectCreateXMLDescription ) );

		#region Instance .ctor

		public LogCreateObjectConverter( DatabaseGateway database, ClientSessionData session )
			: base( database, session )
		{
		}

		#endregion

		#region Instance public methods

		public CreateObjectConvertResult Convert( EventLogRecord logRecord )
		{
			if ( logRecord == null )
			{
				throw new ArgumentNullException( nameof( logRecord ) );
			}

			ObjectCreateXMLDescription xmlDescription = XmlHelper.Deserialize<ObjectCreateXMLDescription>( logRecord.Description, _xmlSerializer );

			ParameterGroup parameterGroup = GetParameterGroup( xmlDescription.Reference.Guid );

			// Only the Guid is given to the constructor, so no database id is resolved. The update
			// converter differs here: it passes the id found in the group.
			ReferenceDataObject referenceDataObject = new ReferenceDataObject( xmlDescription.ReferenceObject.Guid )
			{
				GroupId = parameterGroup.Key.Id,
				ClassId = GetClassId( xmlDescription.ObjectClass.Guid ),
				State = xmlDescription.State
			};

			ConvertParametersData( xmlDescription.Parameters, referenceDataObject );
			ConvertLinksData( xmlDescription.Links, referenceDataObject );
			ConvertNomenclatureHierarchy(xmlDescription.NomenclatureLinkedObject, xmlDescription.LinkedObject, xmlDescription.LinkedObjectClass, referenceDataObject);

			return new CreateObjectConvertResult( referenceDataObject, xmlDescription );
		}

		#endregion
	}
}
