/*
 * Turns a logged checkout-undo event into the id of its parameter group and the database id of the
 * affected object. The Description XML is deserialized, and the group is found from the
 * description's Reference Guid. The ReferenceObject Guid is then resolved to an id within that
 * group.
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
	internal sealed class LogCheckoutUndoObjectConverter : DataLogBaseConverter
	{
		private static readonly XmlSerializer _xmlSerializer = new XmlSerializer( typeof( ObjectCheckoutUndoXMLDescription ) );

		#region Instance .ctor

		public LogCheckoutUndoObjectConverter( DatabaseGateway database, ClientSessionData session )
			: base( database, session )
		{
		}

		#endregion

		#region Instance public methods

		public CheckoutUndoObjectConvertResult Convert( EventLogRecord logRecord )
		{
			if ( logRecord == null )
			{
				throw new ArgumentNullException( nameof( logRecord ) );
			}

			ObjectCheckoutUndoXMLDescription xmlDescription = XmlHelper.Deserialize<ObjectCheckoutUndoXMLDescription>( logRecord.Description, _xmlSerializer );

			int parameterGroupId = GetParameterGroup( xmlDescription.Reference.Guid ).Key.Id;
			Guid objectGuid = xmlDescription.ReferenceObject.Guid;
			// Only ids go into the result. Unlike the delete and update converters, the
			// deserialized description is not passed on.
			int newObjectId = GetObjectIdActualOrLast( parameterGroupId, objectGuid );

			return new CheckoutUndoObjectConvertResult( parameterGroupId, newObjectId );
		}

		#endregion
	}
}
