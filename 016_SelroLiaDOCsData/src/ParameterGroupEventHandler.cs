/*
 * Describes a handler bound to a parameter group event, and remaps its ids on import in two
 * stages. The first stage must succeed before the second is useful. It clears Id, remaps GroupId
 * through the import context, and remaps a positive EventId through the caller's table of old to
 * new user event ids. The second stage remaps ClassId. Equality uses identifying fields only.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml.Serialization;
using System.Runtime.Serialization;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Exceptions;
using Strings = SelroLia.DOCs.ServerResources.Strings;

namespace SelroLia.DOCs.Data
{
	[DataContract]
	[XmlType("EventHandler")]
	public class ParameterGroupEventHandler : IEquatable<ParameterGroupEventHandler>
	{
		public ParameterGroupEventHandler()
		{
			// These values match the DefaultValue attributes, so a new handler holds no
			// non-default values.
			Type = EventType.Macro;
			EntryPoint = String.Empty;
		}

		[DataMember(Order = 1, EmitDefaultValue = false)]
		[XmlIgnore]
		public virtual Int32 Id { get; set; }

		[DataMember(Order = 2, EmitDefaultValue = false)]
		[DefaultValue(0)]
		[XmlAttribute]
		public virtual Int32 GroupId { get; set; }

		[DataMember(Order = 3, EmitDefaultValue = false)]
		[DefaultValue(0)]
		[XmlAttribute]
		public virtual Int32 ClassId { get; set; }

		[DataMember(Order = 4, EmitDefaultValue = false)]
		[DefaultValue(EventType.Macro)]
		[XmlAttribute]
		public virtual EventType Type { get; set; }

		[DataMember(Order = 5, EmitDefaultValue = false)]
		[DefaultValue(0)]
		[XmlAttribute]
		public virtual Int32 EventId { get; set; }

		[DataMember(Order = 6, EmitDefaultValue = false)]
		[XmlAttribute]
		public virtual Guid HandlerId { get; set; }

		[DataMember(Order = 7, EmitDefaultValue = false)]
		[DefaultValue("")]
		[XmlAttribute]
		public virtual String EntryPoint { get; set; }

		[DataMember(Order = 8, EmitDefaultValue = false)]
		[DefaultValue(0)]
		[XmlAttribute]
		public virtual Int32 Priority { get; set; }

		[DataMember(Order = 9, EmitDefaultValue = false)]
		[DefaultValue(false)]
		[XmlAttribute]
		public virtual Boolean RunOnlyOnClient { get; set; }

		[DataMember(Order = 10, EmitDefaultValue = false)]
		[DefaultValue(false)]
		[XmlAttribute]
		public virtual Boolean Disabled { get; set; }

		[DataMember(Order = 11, EmitDefaultValue = false)]
		[DefaultValue((String)null)]
		public virtual Byte[] Data { get; set; }

		public Boolean ReplaceImportedFirstStage(IImportContext context, Dictionary<Int32, Int32> oldToNewUserEvents)
		{
			// Id is cleared so the imported handler is stored as a new record.
			Id = 0;

			if (GroupId != 0)
			{
				Int32 newGroupId = context.FindNewObject(GroupId, ImportedObjectType.ParameterGroup);

				if (newGroupId == 0)
					throw new InvalidStructureException(string.Format(Strings.Texts.ImportedParameterGroupNotFound, GroupId));

				GroupId = newGroupId;
			}

			// Only positive event ids are looked up in the table. Zero and negative ids are kept.
			if (EventId > 0)
			{
				Int32 newEventId;

				// A missing table or entry returns false instead of throwing, unlike a missing
				// group.
				if (oldToNewUserEvents == null || !oldToNewUserEvents.TryGetValue(EventId, out newEventId))
					return false;

				EventId = newEventId;
			}

			return true;
		}

		public Boolean ReplaceImportedSecondStage(IImportContext context)
		{
			if (ClassId != 0)
			{
				Int32 newClassId = context.FindNewObject(ClassId, ImportedObjectType.Class);

				// A class missing from the import returns false, leaving the handler unchanged.
				if (newClassId == 0)
					return false;

				ClassId = newClassId;
			}

			return true;
		}

		public Boolean Equals(ParameterGroupEventHandler other)
		{
			// Id, Priority, RunOnlyOnClient, Disabled and Data are left out, so two handlers that
			// differ only in those fields are equal.
			return other != null && EventId == other.EventId && GroupId == other.GroupId && ClassId == other.ClassId && Type == other.Type && HandlerId == other.HandlerId && EntryPoint == other.EntryPoint;
		}
	}
}
