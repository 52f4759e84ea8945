/*
 * Turns a logged create-link event for a complex hierarchy into a result holding the group id and
 * a new hierarchy link. The record's Description XML is deserialized, and the parameter group is
 * found from the record's own ReferenceGuid. Both ends of the link are resolved to database ids
 * within that group before the link's parameters are converted by the shared base helper.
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
	internal sealed class LogCreateLinkComplexConverter : DataLogLinksBaseConverter
	{
		/// <summary>
		/// One serializer for the description type, built once and shared by every instance and
		/// call.
		/// </summary>
		private static readonly XmlSerializer _xmlSerializer = new XmlSerializer( typeof( ObjectCreateLinkXMLDescription ) );

		#region Instance .ctor

		public LogCreateLinkComplexConverter( DatabaseGateway database, ClientSessionData session )
			: base( database, session )
		{
		}

		#endregion

		#region Instance public methods

		public CreateLinkComplexConvertResult Convert( EventLogRecord logRecord )
		{
			if ( logRecord == null )
			{
				throw new ArgumentNullException( nameof( logRecord ) );
			}

			ObjectCreateLinkXMLDescription xmlDescription = XmlHelper.Deserialize<ObjectCreateLinkXMLDescription>( logRecord.Description, _xmlSerializer );

			// Unlike the simple converters, the group comes from logRecord.ReferenceGuid rather
			// than the description, and its hierarchy type is not checked here.
			ParameterGroup parameterGroup = GetParameterGroup( logRecord.ReferenceGuid );
			int referenceGroupId = parameterGroup.Key.Id;
			int childObjectId = GetObjectIdActualOrLast( referenceGroupId, xmlDescription.ChildObject.Guid );
			int referenceObjectId = GetObjectIdActualOrLast( referenceGroupId, xmlDescription.ReferenceObject.Guid );

			HierarchyLinkData newRightHierarchyLink = new HierarchyLinkData
			{
				ObjectId = childObjectId,
				ParentId = referenceObjectId,
				Parameters = ConvertLinkParameters( xmlDescription.Parameters )
			};

			return new CreateLinkComplexConvertResult( referenceGroupId, newRightHierarchyLink );
		}

		#endregion
	}
}
