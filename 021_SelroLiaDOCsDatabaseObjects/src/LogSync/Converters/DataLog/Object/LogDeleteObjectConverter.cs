/*
 * Turns a logged object-deletion event into the group id, the database id of the deleted object
 * and the deserialized description. The group is found from the description's Reference Guid, and
 * the ReferenceObject Guid is resolved to an id within that group. No hierarchy type check is
 * done.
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
	internal sealed class LogDeleteObjectConverter : DataLogBaseConverter
	{
		private static readonly XmlSerializer _xmlSerializer = new XmlSerializer( typeof( ObjectDeleteXMLDescription ) );

		#region Instance .ctor

		public LogDeleteObjectConverter( DatabaseGateway database, ClientSessionData session )
			: base( database, session )
		{
		}

		#endregion

		#region Instance public methods

		public DeleteObjectConvertResult Convert( EventLogRecord logRecord )
		{
			if ( logRecord == null )
			{
				throw new ArgumentNullException( nameof( logRecord ) );
			}

			ObjectDeleteXMLDescription xmlDescription = XmlHelper.Deserialize<ObjectDeleteXMLDescription>( logRecord.Description, _xmlSerializer );

			int parameterGroupId = GetParameterGroup( xmlDescription.Reference.Guid ).Key.Id;
			// This id is the only object identity in the result itself. The object's Guid is
			// reachable through the description passed with it.
			int newObjectId = GetObjectIdActualOrLast( parameterGroupId, xmlDescription.ReferenceObject.Guid );

			return new DeleteObjectConvertResult( parameterGroupId, newObjectId, xmlDescription );
		}

		#endregion
	}
}
