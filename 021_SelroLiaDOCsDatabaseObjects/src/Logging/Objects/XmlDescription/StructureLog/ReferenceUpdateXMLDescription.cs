/*
 * Builds the structure-log entry for a changed reference. The internal constructor first runs the
 * parameterless one, which sets Action. It then takes the reference's guid and caption from the
 * state before the change and fills ReferencePropertiesDiff by comparing the before and after
 * states property by property. The public parameterless constructor is also needed by
 * XmlSerializer to read the record back. GetDump adds only the type name to the base dump and
 * leaves out the diff.
 */
using System;
using System.Xml.Serialization;

using SelroLia.DOCs.DatabaseObjects.Logging.XmlDescription;

namespace SelroLia.DOCs.DatabaseObjects.Logging.Objects.XmlDescription.StructureLog
{
	/// <summary>
	/// Информация об изменении свойств справочника
	/// </summary>
	[Serializable]
	[XmlRoot("Reference")]
	public class ReferenceUpdateXMLDescription : StructureLogBaseXMLDescription
	{
		/// <summary>
		/// Изменения свойств справочника
		/// </summary>
		[XmlElement("ReferencePropertiesDiff")]
		public PropertiesDiffXMLDescription ReferencePropertiesDiff { get; set; } = new PropertiesDiffXMLDescription();

		/// <summary>
		/// Создаёт запись лога об изменении свойств справочника
		/// </summary>
		/// <param name="previousLogReference">Описание справочника до изменения</param>
		/// <param name="logReference">Описание справочника после изменения</param>
		internal ReferenceUpdateXMLDescription(StructureLogReference previousLogReference, StructureLogReference logReference)
			: this()
		{
			// Guid and caption come from the previous state. After a rename, ReferenceCaption
			// therefore holds the old name, and the new name appears only as the "Name" entry of
			// the diff.
			ReferenceGuid = previousLogReference.Guid;
			ReferenceCaption = previousLogReference.Name;

			// This runs after this() has set Action, and after the property initializer has
			// created ReferencePropertiesDiff, so the diff object is never null here.
			BuildDiff(previousLogReference, logReference);
		}

		/// <summary>
		/// Создаёт описание записи изменения справочника
		/// </summary>
		public ReferenceUpdateXMLDescription()
		{
			// LogRecordBaseStructure passes this string to
			// StructureLogActionNames.ToLoggedEventType to choose EventType. Changing the literal
			// changes which event type the log record gets.
			Action = "UPDATE_REFERENCE";
		}

		/// <summary>
		/// Возвращает строку, содержащую информацию об объекте, используемую для отладки
		/// </summary>
		/// <returns>Строка с информацией об объекте</returns>
		public override string GetDump()
		{
			// The base dump comes first and supplies Action, caption, guid and table name. This
			// override only puts the concrete type name in front of it.
			string baseDump = base.GetDump();

			return "Type: " + GetType().Name + ";" + Environment.NewLine + "Base dump: " + baseDump;
		}

		/// <summary>
		/// The first group compares properties held on the reference descriptions themselves. The
		/// second compares the fields of their SourceParameterGroup. The string keys are written
		/// into the diff as given, so they are part of the stored format. Any property not listed
		/// here is never compared or logged.
		/// </summary>
		private void BuildDiff(StructureLogReference previousParameterGroup, StructureLogReference parameterGroup)
		{
			// Both SourceParameterGroup values must be non-null. Otherwise the first access to
			// their fields, at "Type", throws NullReferenceException, after the first seven
			// entries have already been added.
			var previousData = previousParameterGroup.SourceParameterGroup;
			var newData = parameterGroup.SourceParameterGroup;

			ReferencePropertiesDiff.AddDiffValue("Name", previousParameterGroup.Name, parameterGroup.Name);
			ReferencePropertiesDiff.AddDiffValue("TableName", previousParameterGroup.TableName, parameterGroup.TableName);
			ReferencePropertiesDiff.AddDiffValue("Icon", previousParameterGroup.Icon, parameterGroup.Icon);
			ReferencePropertiesDiff.AddDiffValue("LogData", previousParameterGroup.LogData, parameterGroup.LogData);
			ReferencePropertiesDiff.AddDiffValue("LogDataTableName", previousParameterGroup.LogDataTableName, parameterGroup.LogDataTableName);
			ReferencePropertiesDiff.AddDiffValue("SupportsDesktop", previousParameterGroup.SupportsDesktop, parameterGroup.SupportsDesktop);
			ReferencePropertiesDiff.AddDiffValue("Comment", previousParameterGroup.Comment, parameterGroup.Comment);

			// The keys do not always match the property names. "Type" holds GroupType, and
			// "MasterGroupID" and "SlaveGroupID" use an upper-case ID. Anyone reading the diff
			// must use these keys exactly as written.
			ReferencePropertiesDiff.AddDiffValue("Type", previousData.GroupType, newData.GroupType);
			ReferencePropertiesDiff.AddDiffValue("MasterGroupID", previousData.MasterGroupId, newData.MasterGroupId);
			ReferencePropertiesDiff.AddDiffValue("SlaveGroupID", previousData.SlaveGroupId, newData.SlaveGroupId);
			ReferencePropertiesDiff.AddDiffValue("LinkType", previousData.LinkType, newData.LinkType);
			ReferencePropertiesDiff.AddDiffValue("LinkVisibility", previousData.LinkVisibility, newData.LinkVisibility);
			ReferencePropertiesDiff.AddDiffValue("ObjectFormat", previousData.ObjectFormat, newData.ObjectFormat);
			ReferencePropertiesDiff.AddDiffValue("Visibility", previousData.Visibility, newData.Visibility);
			ReferencePropertiesDiff.AddDiffValue("HierarchyType", previousData.HierarchyType, newData.HierarchyType);
			ReferencePropertiesDiff.AddDiffValue("ActivityStatus", previousData.ActivityStatus, newData.ActivityStatus);
			ReferencePropertiesDiff.AddDiffValue("CheckAccess", previousData.CheckAccess, newData.CheckAccess);
			ReferencePropertiesDiff.AddDiffValue("SupportsClasses", previousData.SupportsClasses, newData.SupportsClasses);
			ReferencePropertiesDiff.AddDiffValue("SupportsRecycleBin", previousData.SupportsRecycleBin, newData.SupportsRecycleBin);
			ReferencePropertiesDiff.AddDiffValue("SupportsSystemObjects", previousData.SupportsSystemObjects, newData.SupportsSystemObjects);
			ReferencePropertiesDiff.AddDiffValue("SupportsPrototype", previousData.SupportsPrototype, newData.SupportsPrototype);
			ReferencePropertiesDiff.AddDiffValue("SupportsOwner", previousData.SupportsOwner, newData.SupportsOwner);
			ReferencePropertiesDiff.AddDiffValue("SupportsRevisions", previousData.SupportsRevisions, newData.SupportsRevisions);
			ReferencePropertiesDiff.AddDiffValue("SupportsExtendedParameters", previousData.SupportsExtendedParameters, newData.SupportsExtendedParameters);
			ReferencePropertiesDiff.AddDiffValue("SupportsOrder", previousData.SupportsOrder, newData.SupportsOrder);
			ReferencePropertiesDiff.AddDiffValue("SupportsConfigurationSettings", previousData.SupportsConfigurationSettings, newData.SupportsConfigurationSettings);
			ReferencePropertiesDiff.AddDiffValue("SupportsActivityDates", previousData.SupportsActivityDates, newData.SupportsActivityDates);
			ReferencePropertiesDiff.AddDiffValue("SupportsApplicability", previousData.SupportsApplicability, newData.SupportsApplicability);
			ReferencePropertiesDiff.AddDiffValue("SupportsDesignContexts", previousData.SupportsDesignContexts, newData.SupportsDesignContexts);
			ReferencePropertiesDiff.AddDiffValue("SystemType", previousData.SystemType, newData.SystemType);
			ReferencePropertiesDiff.AddDiffValue("SupportsSignature", previousData.SupportsSignature, newData.SupportsSignature);
			ReferencePropertiesDiff.AddDiffValue("UseAllSignatureTypes", previousData.UseAllSignatureTypes, newData.UseAllSignatureTypes);
			ReferencePropertiesDiff.AddDiffValue("SupportsStages", previousData.SupportsStages, newData.SupportsStages);
			ReferencePropertiesDiff.AddDiffValue("UniqueIndexId", previousData.UniqueIndexId, newData.UniqueIndexId);
			ReferencePropertiesDiff.AddDiffValue("SchemeId", previousData.SchemeId, newData.SchemeId);
			ReferencePropertiesDiff.AddDiffValue("DefaultStageId", previousData.DefaultStageId, newData.DefaultStageId);
			ReferencePropertiesDiff.AddDiffValue("PrivateFolderPrototypeId", previousData.PrivateFolderPrototypeId, newData.PrivateFolderPrototypeId);
			ReferencePropertiesDiff.AddDiffValue("DoubleDirectionLink", previousData.DoubleDirectionLink, newData.DoubleDirectionLink);
			ReferencePropertiesDiff.AddDiffValue("UserControl", previousData.UserControl, newData.UserControl);
			ReferencePropertiesDiff.AddDiffValue("SelectionPath", previousData.SelectionPath, newData.SelectionPath);
			ReferencePropertiesDiff.AddDiffValue("CanChangeClass", previousData.CanChangeClass, newData.CanChangeClass);
			// A new reference property needs its own AddDiffValue line here, in either group,
			// before its changes can show up in the log.
			ReferencePropertiesDiff.AddDiffValue("LinkRequired", previousData.LinkRequired, newData.LinkRequired);
		}
	}
}
