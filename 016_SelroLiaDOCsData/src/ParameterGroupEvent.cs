/*
 * Describes a named event tied to a parameter group, with optional button data. It can serialize
 * by data contract or to XML, and its group id can be remapped during import.
 */
using System;
using System.ComponentModel;
using System.Runtime.Serialization;
using System.Xml.Serialization;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Exceptions;
using Strings = SelroLia.DOCs.ServerResources.Strings;

namespace SelroLia.DOCs.Data
{
	[DataContract]
	[XmlType("Event")]
	public class ParameterGroupEvent
	{
		public ParameterGroupEvent()
		{
		}

		[DataMember(Order = 1, EmitDefaultValue = false)]
		public virtual GuidKey Key { get; set; }

		[DataMember(Order = 2, EmitDefaultValue = false)]
		[DefaultValue(0)]
		[XmlAttribute]
		public virtual Int32 GroupId { get; set; }

		[DataMember(Order = 3, EmitDefaultValue = false)]
		[DefaultValue("")]
		[XmlAttribute]
		public virtual String Name { get; set; }

		[DataMember(Order = 4, EmitDefaultValue = false)]
		[XmlIgnore]
		public virtual String ButtonData { get; set; }

		[XmlElement(ElementName = "ButtonData")]
		public XmlString SerializableButtonData
		{
			// An empty ButtonData is exposed as null rather than as an empty value.
			get { return (XmlString)(string.IsNullOrEmpty(ButtonData) ? null : ButtonData); }
			set { ButtonData = (String)value; }
		}

		public void ReplaceImported(IImportContext context)
		{
			// Zero means no group, and it is left as is.
			if (GroupId != 0)
			{
				Int32 newGroupId = context.FindNewObject(GroupId, ImportedObjectType.ParameterGroup);

				// A group with no mapped id stops the import with InvalidStructureException.
				if (newGroupId == 0)
					throw new InvalidStructureException(string.Format(Strings.Texts.ImportedParameterGroupNotFound, GroupId));

				GroupId = newGroupId;
			}
		}
	}
}
