/*
 * Writes one reference data object as a "ReferenceObject" record. The record holds system fields
 * as attributes, then signatures, parameters, links, any-reference links, linked objects and the
 * instance hierarchy path, in that order. Before writing, it appends readable error messages to
 * dataSettings.ErrorMessages for objects that are checked out (when lock verification is on) or
 * owned by another master server, and it still writes those objects. IExportDataSettings decides
 * which optional system fields and signature details are sent. ExportDataSettings may be null and
 * supplies signature inclusion and per-group link settings. Linked objects are written by calling
 * Serialize again, so nested objects receive the same checks and layout.
 */
using System.Linq;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Common.TextSerializers;
using SelroLia.DOCs.Resources.Strings;
using ReferenceObject = SelroLia.DOCs.Data.ReferenceDataObject;

namespace SelroLia.DOCs.DatabaseObjects.Export.Objects
{
	internal static class ReferenceDataObjectSerializer
	{
		public static void Serialize( ReferenceDataObject dataObject, ExportDataSettings settings, TextDataWriter writer, IExportDataSettings dataSettings )
		{
			// A nonzero ClientViewId counts as not checked in. Each check only adds a message, so
			// both messages can be recorded for one object.
			if( dataSettings.VerifyLockState && dataObject.ClientViewId != 0 )
				AddErrorMessage( Messages.ObjectNotCheckIn, dataObject, dataSettings );

			if( dataObject.MasterServerId != 0 )
				AddErrorMessage( Messages.ObjectHasAnotherMasterServer, dataObject, dataSettings );

			writer.WriteStartObject( "ReferenceObject" );
			WriteSystemFields( dataObject, writer, dataSettings );
			WriteSignatures( dataObject, settings, writer, dataSettings );
			DataSerializer.WriteParameters( dataObject.SerializedParameters, settings, writer );
			DataSerializer.WriteLinks( dataObject.Links, settings, writer );
			DataSerializer.WriteAnyReferenceLinks( dataObject.AnyReferenceLinks, settings, writer );
			WriteLinkedObjects( dataObject, settings, writer, dataSettings );
			WriteInstanceObjectHierarchyLinksPath( dataObject, writer );
			writer.WriteEndObject();
		}

		private static void AddErrorMessage( string format, ReferenceDataObject dataObject, IExportDataSettings dataSettings )
		{
			// Passing true is part of the gateway call. A null result is handled below by falling
			// back to the bare group id.
			var parameterGroup = dataSettings.GroupsGateway.GetParameterGroup( dataObject.GroupId, true );

			// When the group is not found, DefaultParameterId is null, no parameter matches, and
			// the value stays null.
			var defaultParameterValue = dataObject.Parameters.FirstOrDefault( p => p.ParameterId == parameterGroup?.DefaultParameterId )?.Value;

			string groupName = parameterGroup == null ? dataObject.GroupId.ToString() : $"{dataObject.GroupId}: {parameterGroup.Caption}";
			// With GroupId 12 captioned "Docs", Key.Id 40 and default value "A-1", the format
			// receives "40: A-1" as {0} and "12: Docs" as {1}. Without the group or the value,
			// only "40" and "12" are used.
			string objectName = defaultParameterValue == null ? dataObject.Key.Id.ToString() : $"{dataObject.Key.Id}: { defaultParameterValue }";

			dataSettings.ErrorMessages.Add( string.Format( format, objectName, groupName ) );
		}

		/// <summary>
		/// The attribute order is fixed, with optional fields interleaved. SendVersionAndDates
		/// gates Version, SourceVersion and EditDate, but CreationDate is always written.
		/// IncludeAuthors gates AuthorId, EditorId and OwnerId.
		/// </summary>
		private static void WriteSystemFields( ReferenceDataObject dataObject, TextDataWriter writer, IExportDataSettings dataSettings )
		{
			writer.WriteAttribute( nameof( ReferenceObject.GroupId                 ), dataObject.GroupId                 );
			writer.WriteAttribute( nameof( ReferenceObject.ClassId                 ), dataObject.ClassId                 );
			writer.WriteAttribute( nameof( ReferenceObject.ParentId                ), dataObject.ParentId                );
			writer.WriteAttribute( nameof( ReferenceObject.SystemType              ), dataObject.SystemType, SystemObjectType.Original );

			if( dataSettings.SendVersionAndDates )
			{
				writer.WriteAttribute( nameof( ReferenceObject.Version       ), dataObject.Version       );
				writer.WriteAttribute( nameof( ReferenceObject.SourceVersion ), dataObject.SourceVersion );
			}

			if( dataSettings.IncludeAuthors )
				writer.WriteAttribute( nameof( ReferenceObject.AuthorId ), dataObject.AuthorId );

			writer.WriteAttribute( nameof( ReferenceObject.Order        ), dataObject.Order        );
			writer.WriteAttribute( nameof( ReferenceObject.CreationDate ), dataObject.CreationDate );

			if( dataSettings.IncludeAuthors )
				writer.WriteAttribute( nameof( ReferenceObject.EditorId ), dataObject.EditorId );

			if( dataSettings.SendVersionAndDates )
				writer.WriteAttribute( nameof( ReferenceObject.EditDate ), dataObject.EditDate );

			// The stage is written only when stages are included and a stage to send with is set
			// (SendWithStage is a stage id, 0 = none); without one it is left out.
			if( dataSettings.IncludeObjectStages && dataSettings.SendWithStage != 0 )
				writer.WriteAttribute( nameof( ReferenceObject.StageId ), dataObject.StageId );

			writer.WriteAttribute( nameof( ReferenceObject.LinkedObjectId         ), dataObject.LinkedObjectId         );
			writer.WriteAttribute( nameof( ReferenceObject.LinkedObjectClassId    ), dataObject.LinkedObjectClassId    );
			writer.WriteAttribute( nameof( ReferenceObject.IsPrototype            ), dataObject.IsPrototype            );
			writer.WriteAttribute( nameof( ReferenceObject.LogicalObjectGuid      ), dataObject.LogicalObjectGuid      );
			writer.WriteAttribute( nameof( ReferenceObject.RevisionName           ), dataObject.RevisionName           );
			writer.WriteAttribute( nameof( ReferenceObject.IsRevisionsContainer   ), dataObject.IsRevisionsContainer   );

			if( dataSettings.IncludeAuthors )
				writer.WriteAttribute( nameof( ReferenceObject.OwnerId ), dataObject.OwnerId );

			writer.WriteAttribute( nameof( ReferenceObject.AccessLevel            ), dataObject.AccessLevel            );
			writer.WriteAttribute( nameof( ReferenceObject.LastRevisionName       ), dataObject.LastRevisionName       );
			writer.WriteAttribute( nameof( ReferenceObject.ApplicabilityConditions ), dataObject.ApplicabilityConditions );
			writer.WriteAttribute( nameof( ReferenceObject.OnBehalfOf             ), dataObject.OnBehalfOf             );
			writer.WriteAttribute( nameof( ReferenceObject.CredentialId           ), dataObject.CredentialId           );
			writer.WriteAttribute( nameof( ReferenceObject.StartDate              ), dataObject.StartDate              );
			writer.WriteAttribute( nameof( ReferenceObject.EndDate                ), dataObject.EndDate                );
			writer.WriteAttribute( nameof( ReferenceObject.SourceRevisionName     ), dataObject.SourceRevisionName     );
			writer.WriteAttribute( nameof( ReferenceObject.DesignContextId        ), dataObject.DesignContextId        );
			writer.WriteAttribute( nameof( ReferenceObject.OriginalId             ), dataObject.OriginalId             );
			writer.WriteAttribute( nameof( ReferenceObject.ConflictWithOriginal   ), dataObject.ConflictWithOriginal   );
			writer.WriteAttribute( nameof( ReferenceObject.DeletedInDesignContext ), dataObject.DeletedInDesignContext );
            writer.WriteAttribute( nameof( ReferenceObject.StageEditDate          ), dataObject.StageEditDate          );
            writer.WriteAttribute( nameof( ReferenceObject.StructureTypeId        ), dataObject.StructureTypeId        );
            writer.WriteAttribute( nameof( ReferenceObject.IsStandaloneProduct    ), dataObject.IsStandaloneProduct    );
            writer.WriteAttribute( nameof( ReferenceObject.InstanceMappingType    ), dataObject.InstanceMappingType    );

            // The key is written as a nested element only when present, unlike ClassesSerializer,
            // which always writes it.
            if ( dataObject.Key != null )
			{
				writer.WriteStartElement( nameof( ReferenceObject.Key ) );
				writer.WriteAttribute( nameof( PrimaryKey.Id   ), dataObject.Key.Id   );
				writer.WriteAttribute( nameof( GuidKey.Guid ), dataObject.Key.Guid );
				writer.WriteEndElement();
			}
		}

		private static void WriteSignatures( ReferenceDataObject dataObject, ExportDataSettings settings, TextDataWriter writer, IExportDataSettings dataSettings )
		{
			// A null settings object does not skip signatures. Only an explicit IncludeSignatures
			// of false does, as do no signatures or the NoSend mode.
			if( settings?.IncludeSignatures == false || dataObject.Signatures.IsNullOrEmpty() || dataSettings.SendSignatures == SendSignatureMode.NoSend )
				return;

			// Mode trace: NoUsers gives withUsers false and withAccess false.
			// ExceptUsersSignatures gives withUsers true and withAccess false. Any other mode that
			// reaches here gives both true.
			bool withUsers = dataSettings.SendSignatures != SendSignatureMode.NoUsers;
			bool withAccess = dataSettings.SendSignatures != SendSignatureMode.NoUsers && dataSettings.SendSignatures != SendSignatureMode.ExceptUsersSignatures;

			writer.WriteStartArray( nameof( ReferenceObject.Signatures ) );

			foreach( var signature in dataObject.Signatures )
				SignatureSerializer.Serialize( writer, signature, withUsers, withAccess );

			writer.WriteEndArray();
		}

		private static void WriteLinkedObjects( ReferenceDataObject dataObject, ExportDataSettings settings, TextDataWriter writer, IExportDataSettings dataSettings )
		{
			if( dataObject.LinkedObjects.IsNullOrEmpty() )
				return;

			// Link settings are looked up by the parent object's group. A null settings object
			// yields null, which is passed down to nested objects.
			var linkSettings = settings?.FindLink( dataObject.GroupId );
			writer.WriteStartArray( "LinkedObjects" );

			foreach( var groupObjects in dataObject.LinkedObjects )
			{
				writer.WriteStartObject( "GroupObjects" );
				writer.WriteAttribute( nameof( GroupObjects<ReferenceDataObject>.GroupId ), groupObjects.GroupId );

				// A group whose Objects list is null or empty still produces a GroupObjects entry
				// that carries only its GroupId.
				if( !groupObjects.Objects.IsNullOrEmpty() )
				{
					// Nested lookup falls back to the parent's link settings. If settings for
					// group 5 give L and L has no entry for group 7, objects in group 7 are
					// written with L.
					var currentSettings = linkSettings?.FindLink( groupObjects.GroupId ) ?? linkSettings;
					writer.WriteStartArray( nameof( GroupObjects<ReferenceDataObject>.Objects ) );

					foreach( var linkedObject in groupObjects.Objects )
						Serialize( linkedObject, currentSettings, writer, dataSettings );

					writer.WriteEndArray();
				}

				writer.WriteEndObject();
			}

			writer.WriteEndArray();
		}

		private static void WriteInstanceObjectHierarchyLinksPath( ReferenceDataObject dataObject, TextDataWriter writer )
		{
			// Only null skips the array. An empty path still writes an empty array.
			if( dataObject.InstanceObjectHierarchyLinksPath == null )
				return;

            writer.WriteStartArray( nameof( ReferenceObject.InstanceObjectHierarchyLinksPath ) );

            foreach( var guid in dataObject.InstanceObjectHierarchyLinksPath )
			{
				// Each guid is wrapped in its own "Guid" object instead of being written as a bare
				// array item.
				writer.WriteStartObject( nameof( System.Guid ) );
				writer.WriteOuterValue( guid );
				writer.WriteEndObject();
			}

			writer.WriteEndArray();
		}
	}
}
