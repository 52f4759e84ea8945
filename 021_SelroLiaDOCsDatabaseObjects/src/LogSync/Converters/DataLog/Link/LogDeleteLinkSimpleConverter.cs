/*
 * Turns a logged delete-link event for a simple hierarchy into a reference object for the child
 * whose ParentId is 0. The Description XML is deserialized, and the group is found from the
 * description's Reference Guid and must be Simple. The private helper resolves the child's Guid in
 * that group and its class Guid to a class id. The deserialized description travels with the
 * object in the result.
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
	internal sealed class LogDeleteLinkSimpleConverter : DataLogBaseConverter
	{
		private static readonly XmlSerializer _xmlSerializer = new XmlSerializer( typeof( ObjectDeleteLinkXMLDescription ) );

		#region Instance .ctor

		public LogDeleteLinkSimpleConverter( DatabaseGateway database, ClientSessionData session )
			: base( database, session )
		{
		}

		#endregion

		#region Instance public methods

		public DeleteLinkSimpleConvertResult Convert( EventLogRecord logRecord )
		{
			if ( logRecord == null )
			{
				throw new ArgumentNullException( nameof( logRecord ) );
			}

			ObjectDeleteLinkXMLDescription xmlDescription = XmlHelper.Deserialize<ObjectDeleteLinkXMLDescription>( logRecord.Description, _xmlSerializer );

			ParameterGroup parameterGroup = GetParameterGroup( xmlDescription.Reference.Guid );
			// Any other hierarchy type throws ArgumentOutOfRangeException, with the type name as
			// the actual value.
			if ( parameterGroup.HierarchyType != ParameterGroupHierarchyType.Simple )
			{
				throw new ArgumentOutOfRangeException( nameof( ParameterGroup.HierarchyType ), parameterGroup.HierarchyType.ToString(), "Unsupported hierarchy type" );								
			}

			return ConvertSimpleLink( xmlDescription, parameterGroup );
		}

		#endregion

		#region Private methods

		private DeleteLinkSimpleConvertResult ConvertSimpleLink( ObjectDeleteLinkXMLDescription xmlDescription, ParameterGroup targetParameterGroup )
		{
			int groupId = targetParameterGroup.Key.Id;
			Guid childObjectIdGuid = xmlDescription.ChildObject.Guid;
			int childObjectId = GetObjectIdActualOrLast( groupId, childObjectIdGuid );
			// The reference object named in the description is not resolved here. ParentId is set
			// to 0, and the description is passed on with the result.
			ReferenceDataObject referenceDataObject = new ReferenceDataObject( childObjectId, childObjectIdGuid )
			{
				ParentId = 0,
				GroupId = targetParameterGroup.Key.Id,
				ClassId = GetClassId( xmlDescription.ObjectClass.Guid ),
			};

			return new DeleteLinkSimpleConvertResult( referenceDataObject, xmlDescription );
		}

		#endregion
	}
}
