/*
 * Imports document objects from the source database and links each one to its already imported
 * file object. It builds on the reference-object import. SetObjectAdditionalParameters is called
 * per object: it reads the old file id from the source row, maps it to the new file through the
 * shared import context, and adds a link in a file-link group chosen by the destination group.
 */
using System.Collections.Generic;
using System.Data.Common;
using System.IO;
using System;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Converter.Legacy;
using SelroLia.DOCs.Converter.OldDatabaseMetods;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.DatabaseObjects.Gateways;
using SelroLia.DOCs.DatabaseObjects.Import;
using SelroLia.DOCs.Resources;

namespace SelroLia.DOCs.Converter.Actions
{
	class ImportDocumentsAction : ImportRefrenceObjectsAction
	{
		#region FileLinkGroup
		Guid FileLinkGroupOffice = new Guid("9F632AEE-8EA0-4E61-B775-0CB56F407A57");
		Guid FileLinkGroupDocuments = new Guid("9EDA1479-C00D-4D28-BD8E-0D592C873303");
		Guid FileLinkGroupTP = new Guid("9EDA1479-C00D-4D28-BD8E-0D592C873303");
		Guid FileLinkGroupMaterials = new Guid("f0093686-64e8-4308-8e26-55dfec8770ea");
		#endregion

		/// <summary>
		/// Resolved lazily and cached once negative. Until then it sets 1 and, if a groups gateway
		/// is present, picks the link group guid for Documents, OfficeDocuments or Materials, using
		/// the TP guid for every other group. It stores the negated group id. With no gateway it
		/// returns 1 and tries again on the next call.
		/// </summary>
		private int fileGroupID
		{
			get
			{
				if (_linkGroupid < 0) return _linkGroupid;
				_linkGroupid = 1;
				if (_groupsGateway != null)
				{
					if (_destinationGroupGuid == SystemParameterGroups.Documents)
					{
						_linkGroupid = -(new ParameterGroupsGateway(_groupsGateway).GetParameterGroup(FileLinkGroupDocuments, true).Key).Id;
					}
					else if (_destinationGroupGuid == SystemParameterGroups.OfficeDocuments)
					{
						_linkGroupid = -(new ParameterGroupsGateway(_groupsGateway).GetParameterGroup(FileLinkGroupOffice, true).Key).Id;
					}
					else if (_destinationGroupGuid == SystemParameterGroups.Materials)
					{
						_linkGroupid = -(new ParameterGroupsGateway(_groupsGateway).GetParameterGroup(FileLinkGroupMaterials, true).Key).Id;
					}
					else
					{
						_linkGroupid = -(new ParameterGroupsGateway(_groupsGateway).GetParameterGroup(FileLinkGroupTP, true).Key).Id;
					}
				}
				return _linkGroupid;
			}
		}

		public ImportDocumentsAction(DatabaseGateway sourceDatabase, int sourceRefrence, Guid sourceGroupGuid, string caption, ImportContext context,
			bool objectAccess,
			Guid destinationGroupGuid, int multiDestination, int parentId, List<int> listIds)
			: base(sourceDatabase, sourceRefrence, sourceGroupGuid, caption, context, objectAccess, destinationGroupGuid, multiDestination)
		{
			// Stored in fields inherited from the base import action.
			_parentId = parentId;
			_tpIdList = listIds;
		}

		/// <summary>
		/// The Files parameter group, loaded on first use and then reused for every object.
		/// </summary>
		private ParameterGroup _files;
		/// <summary>
		/// A positive value means the link group is unresolved. Callers only add links when it is
		/// negative.
		/// </summary>
		private int _linkGroupid;
		protected override int SetObjectAdditionalParameters(DbDataReader Refsreader, LegacyGroups.LegacyGroup SourceGroup, GroupDocs11 ParPlaces,
			ReferenceGateway referenceGateway, ParameterGroupCollection groups, List<ReferenceDataObject> dataObjects,
			ReferenceDataObject dataObject, ReferenceClassesInfo classes, int NewGroupId, int defaultGroupclassID, int OldGroupID,
			ParameterGroup PG, bool raiseMessage)
		{
			if (_files == null) _files = new ParameterGroupsGateway(referenceGateway).GetParameterGroup(SystemParameterGroups.Files, true);
			// The column name is built from the new group id, for example "g_12_pDocfileid" when
			// NewId is 12.
			string fileFieldName = "g_" + SourceGroup.NewId.ToString() + "_pDocfileid";
			int FileFieldNameOrdinal = -1;
			FileFieldNameOrdinal = GetOrdinal(Refsreader, fileFieldName);
			// GetOrdinal yields -1 when the reader has no such column, and then no link is added.
			if (FileFieldNameOrdinal != -1)//Если во время импорта ссылки есть колонка с идентификатором файла 
			{
				if (!Refsreader.IsDBNull(FileFieldNameOrdinal))//Если идентификатор файла задан
				{
					int oldFileId = Refsreader.GetInt32(FileFieldNameOrdinal);
					// Maps the old file id to the new object id in the Files group, whose id is
					// passed negated. A result of 0 means the file was not imported.
					int newFileId = _context.FindNewObject(oldFileId, -_files.Key.Id, ImportedObjectType.Object);
					if ((newFileId != 0) && (fileGroupID < 0))
					{
						// Links the document to the file only when both the file and the link
						// group are resolved. The new file id is passed negated.
						dataObject.AddLink(fileGroupID, -newFileId, false);//Не проверяем (это бы замедлило выполнение)
					}
				}
			}
			// Always 0 whether or not a link was added.
			return 0;
		}
	}
}
