/*
 * Turns a logged update-link event for a complex hierarchy into the group id and a hierarchy link
 * holding the link's new parameters. It follows the same steps as the complex create converter. It
 * deserializes the Description XML, finds the group from the record's ReferenceGuid, and resolves
 * the child and reference Guids to ids in that group. It then converts the parameters with the
 * inherited helper.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Xml.Serialization;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.DatabaseObjects.LogSync.ConvertResult.DataLog.Link;
using SelroLia.DOCs.DatabaseObjects.Logging;
using SelroLia.DOCs.Database;

namespace SelroLia.DOCs.DatabaseObjects.LogSync.Converters.DataLog.Link
{
	internal sealed class LogUpdateLinkComplexConverter : DataLogLinksBaseConverter
	{
		private static readonly XmlSerializer _xmlSerializer = new XmlSerializer( typeof( ObjectUpdateLinkXMLDescription ) );


		#region Instance .ctor

		public LogUpdateLinkComplexConverter( DatabaseGateway database, ClientSessionData session )
			: base( database, session )
		{
		}

		#endregion

		#region Instance public methods

		public UpdateLinkComplexConvertResult Convert( EventLogRecord logRecord )
		{
			if ( logRecord == null )
			{
				throw new ArgumentNullException( nameof( logRecord ) );
			}

			ObjectUpdateLinkXMLDescription xmlDescription =  XmlHelper.Deserialize<ObjectUpdateLinkXMLDescription>( logRecord.Description, _xmlSerializer );

			// The group lookup uses logRecord.ReferenceGuid, not the description, and its
			// hierarchy type is not checked.
			int parameterGroupId = GetParameterGroup( logRecord.ReferenceGuid ).Key.Id;
			int childObjectId = GetObjectIdActualOrLast( parameterGroupId, xmlDescription.ChildObject.Guid );
			int referenceObjectId = GetObjectIdActualOrLast( parameterGroupId, xmlDescription.ReferenceObject.Guid );

			HierarchyLinkData updatedRightHierarchyLink = new HierarchyLinkData
			{
				ObjectId = childObjectId,
				ParentId = referenceObjectId,
				Parameters = ConvertLinkParameters( xmlDescription.Parameters )
			};

			return new UpdateLinkComplexConvertResult( parameterGroupId, updatedRightHierarchyLink );
		}

		#endregion
	}
}
