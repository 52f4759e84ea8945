/*
 * Turns a logged delete-link event for a complex hierarchy into a hierarchy link marked as
 * deleted. The Description XML is deserialized, and the parameter group is taken from the
 * description's Reference Guid and must be Complex. The private helper resolves the parent and
 * child Guids to ids in that group. The result carries both the link and the deserialized
 * description.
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
	internal sealed class LogDeleteLinkComplexConverter : DataLogBaseConverter
	{
		private static readonly XmlSerializer _xmlSerializer = new XmlSerializer( typeof( ObjectDeleteLinkXMLDescription ) );
		#region Instance .ctor

		public LogDeleteLinkComplexConverter( DatabaseGateway database, ClientSessionData session )
			: base( database, session )
		{
		}
		#endregion

		#region Instance public methods

		public DeleteLinkComplexConvertResult Convert( EventLogRecord logRecord )
		{
			if ( logRecord == null )
			{
				throw new ArgumentNullException( nameof( logRecord ) );
			}

			ObjectDeleteLinkXMLDescription xmlDescription = XmlHelper.Deserialize<ObjectDeleteLinkXMLDescription>( logRecord.Description, _xmlSerializer );

			ParameterGroup parameterGroup = GetParameterGroup( xmlDescription.Reference.Guid );
			// Any other type throws ArgumentOutOfRangeException naming HierarchyType, with the
			// actual type as the value. Unlike the complex create and update converters, this one
			// checks the type before building anything.
			if ( parameterGroup.HierarchyType != ParameterGroupHierarchyType.Complex )
			{
				throw new ArgumentOutOfRangeException( nameof( ParameterGroup.HierarchyType ), parameterGroup.HierarchyType.ToString(), "Unsupported hierarchy type" );
			}

			return ConvertComplexLink( xmlDescription, parameterGroup );
		}

		#endregion

		#region Private methods

		private DeleteLinkComplexConvertResult ConvertComplexLink( ObjectDeleteLinkXMLDescription xmlDescription, ParameterGroup targetParameterGroup )
		{
			int groupId = targetParameterGroup.Key.Id;
			int referenceObjectId = GetObjectIdActualOrLast( groupId, xmlDescription.ReferenceObject.Guid );
			Guid childObjectIdGuid = xmlDescription.ChildObject.Guid;
			int childObjectId = GetObjectIdActualOrLast( groupId, childObjectIdGuid );
			// Only the two ids and the Deleted flag are set, and Parameters is left at its
			// default.
			HierarchyLinkData hierarchyLinkData = new HierarchyLinkData
			{
				ParentId = referenceObjectId,
				ObjectId = childObjectId,
				Deleted = true
			};

			return new DeleteLinkComplexConvertResult( hierarchyLinkData, xmlDescription );
		}

		#endregion
	}
}
