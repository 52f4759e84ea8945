/*
 * Turns a logged create-link event for a simple hierarchy into a reference object for the child
 * that records its parent, group and class. The Description XML is deserialized, and the group is
 * looked up from the description's Reference Guid and must be of Simple hierarchy type. The
 * private helper then resolves both Guids to ids within that group. The result keeps the
 * deserialized description alongside the built object.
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
	internal sealed class LogCreateLinkSimpleConverter : DataLogBaseConverter
	{
		private static readonly XmlSerializer _xmlSerializer = new XmlSerializer( typeof( ObjectCreateLinkXMLDescription ) );

		#region Instance .ctor

		public LogCreateLinkSimpleConverter( DatabaseGateway database, ClientSessionData session )
			: base( database, session )
		{
		}

		#endregion

		#region Instance public methods

		public CreateLinkSimpleConvertResult Convert( EventLogRecord logRecord )
		{
			if ( logRecord == null )
			{
				throw new ArgumentNullException( nameof( logRecord ) );
			}

			ObjectCreateLinkXMLDescription xmlDescription = XmlHelper.Deserialize<ObjectCreateLinkXMLDescription>( logRecord.Description, _xmlSerializer );

			ParameterGroup parameterGroup = GetParameterGroup( xmlDescription.Reference.Guid );
			// Any other hierarchy type fails with an ArgumentException whose message is the type
			// name, and no result is built.
			if ( parameterGroup.HierarchyType != ParameterGroupHierarchyType.Simple )
			{
				throw new ArgumentException( parameterGroup.HierarchyType.ToString() );
			}

			ReferenceDataObject referenceDataObject = GetReferenceDataObject( parameterGroup.Key.Id, xmlDescription );

			return new CreateLinkSimpleConvertResult( referenceDataObject, xmlDescription );
		}

		#endregion

		#region Private methods

		/// <summary>
		/// Builds the child as a ReferenceDataObject. Its own id and the parent's id are both
		/// resolved in the target group, and ClassId comes from the description's class Guid.
		/// </summary>
		private ReferenceDataObject GetReferenceDataObject( int targetParameterGroupId, ObjectCreateLinkXMLDescription createDescription )
		{
			Guid parentObjectGuid = createDescription.ReferenceObject.Guid;
			int parentObjectId = GetObjectIdActualOrLast( targetParameterGroupId, parentObjectGuid );

			Guid objectGuid = createDescription.ChildObject.Guid;
			return new ReferenceDataObject( GetObjectIdActualOrLast( targetParameterGroupId, objectGuid ), objectGuid )
			{
				ParentId = parentObjectId,
				GroupId = targetParameterGroupId,
				ClassId = GetClassId( createDescription.ObjectClass.Guid )
			};
		}

		#endregion
	}
}
