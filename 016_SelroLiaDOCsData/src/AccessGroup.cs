/*
 * Cloneable data contract for an access group: a GuidKey, its TypeId and SystemType, sets of
 * allowed and forbidden command ids, and id sets of the references, objects, stages and links the
 * group covers. AddAccessObjectInfo fills those id sets from AccessObject entries that name this
 * group. IsAcceptableFor later tests an entry against the same sets, using TypeId and the kind
 * returned by AccessObject.CalculateInheritedFrom. A zero id is never stored in a set and never
 * matches one.
 */
namespace SelroLia.DOCs.Data
{
	using System;
	using System.Collections.Generic;
	using System.Diagnostics;
	using System.Runtime.Serialization;
	using System.Xml.Serialization;

	using SelroLia.DOCs.Common;

	[DataContract]
	[DebuggerDisplay("[Key] \"{Key}\":{TypeId} \"{Name}\"")]
	public class AccessGroup : ICloneable
	{
		#region Реализация интерфейса System.ICloneable

		/// <summary>
		/// The explicit interface member forwards to the typed Clone, so callers holding an
		/// AccessGroup get the concrete type back without a cast.
		/// </summary>
		object ICloneable.Clone()
		{
			return Clone();
		}

		#endregion Реализация интерфейса System.ICloneable

		#region Конструкторы

		/// <summary>
		/// References, Objects, Stages and Links stay null here and are created by the first Add*
		/// call that gets a nonzero id.
		/// </summary>
		public AccessGroup()
		{
			Key = new GuidKey();

			AllowedCommands = new HashSet<Int32>(12);
			ForbiddenCommands = new HashSet<Int32>(4);
		}

		/// <summary>
		/// The key created by this() receives both values, so Key is never null after this
		/// constructor.
		/// </summary>
		public AccessGroup(Int32 id, Guid guid)
			: this()
		{
			Key.Id = id;
			Key.Guid = guid;
		}

		/// <summary>
		/// The copy constructor does not chain this(), so it must give every set its own new
		/// instance; sharing a set would let edits to the clone change the source. The source's
		/// command sets must be non-null, because the HashSet copy constructor rejects null. The
		/// four target sets pass through CloneHelper.Clone and are cast with as, so a result of any
		/// other type becomes null.
		/// </summary>
		protected AccessGroup(AccessGroup source)
		{
			Key = new GuidKey(source.Key);
			Name = source.Name;
			Temporary = source.Temporary;

			TypeId = source.TypeId;
			SystemType = source.SystemType;

			AllowedCommands = new HashSet<Int32>(source.AllowedCommands);
			ForbiddenCommands = new HashSet<Int32>(source.ForbiddenCommands);

			References = CloneHelper.Clone(source.References) as HashSet<Int32>;
			Objects = CloneHelper.Clone(source.Objects) as HashSet<Int32>;
			Stages = CloneHelper.Clone(source.Stages) as HashSet<Int32>;
			Links = CloneHelper.Clone(source.Links) as HashSet<Int32>;
		}

		#endregion Конструкторы

		#region Свойства

		/// <summary>
		/// Идентификатор группы.
		/// </summary>
		[DataMember(Order = 1, EmitDefaultValue = false)]
		public virtual GuidKey Key { get; set; }

		[DataMember(Order = 2, EmitDefaultValue = false)]
		public virtual String Name { get; set; }

		[DataMember(Order = 3, EmitDefaultValue = false)]
		[XmlIgnore]
		public virtual Boolean Temporary { get; set; }

		/// <summary>
		/// Тип, с которым связана группа прав доступа.
		/// </summary>
		[DataMember(Order = 4, EmitDefaultValue = false)]
		public virtual Int32 TypeId { get; set; }

		[DataMember(Order = 5, EmitDefaultValue = false)]
		public virtual SystemObjectType SystemType { get; set; }

		[DataMember(Order = 6, EmitDefaultValue = false)]
		public virtual HashSet<Int32> AllowedCommands { get; set; }

		[DataMember(Order = 7, EmitDefaultValue = false)]
		public virtual HashSet<Int32> ForbiddenCommands { get; set; }

		[DataMember(Order = 8, EmitDefaultValue = false)]
		public virtual HashSet<Int32> References { get; set; }

		[DataMember(Order = 9, EmitDefaultValue = false)]
		public virtual HashSet<Int32> Objects { get; set; }

		[DataMember(Order = 10, EmitDefaultValue = false)]
		public virtual HashSet<Int32> Stages { get; set; }

		[DataMember(Order = 11, EmitDefaultValue = false)]
		public virtual HashSet<Int32> Links { get; set; }

		#endregion Свойства

		public AccessGroup Clone()
		{
			return new AccessGroup(this);
		}

		/// <summary>
		/// Returns false unless the entry names a group by id or guid and every one it gives
		/// matches Key. After that, TypeId 4 needs the link id in Links. TypeId 1 needs the
		/// reference id in References unless the inheritance kind is Reference_ToOwn. Any other
		/// TypeId passes once the group matches. A nonzero entityID replaces the id taken from acl.
		/// </summary>
		public Boolean IsAcceptableFor(AccessObject acl, Int32 entityID = 0)
		{
			if (acl == null || Key == null)
			{
				return false;
			}

			// Example: GroupId 0 with an empty guid fails the first clause. GroupId 5 with Key.Id
			// 5 and an empty guid passes. A nonempty guid must equal Key.Guid whatever GroupId is.
			if (acl.GroupId == 0 && acl.GroupGuid.Equals(Guid.Empty)
				|| acl.GroupId != 0 && acl.GroupId != Key.Id
				|| !acl.GroupGuid.Equals(Guid.Empty) && !acl.GroupGuid.Equals(Key.Guid))
			{
				return false;
			}

			// Example: TypeId 4, entityID 0, acl.LinkId 7 and Links {7} give true. The TypeId 1
			// test below then does not apply, so the method returns true.
			var refOrLinkOk = TypeId != 4 || IsForLink(entityID == 0 ? acl.LinkId : entityID);

			refOrLinkOk = refOrLinkOk && (TypeId != 1
									|| acl.CalculateInheritedFrom() == AccessInheritedFrom.Reference_ToOwn
									|| IsForReference(entityID == 0 ? acl.ReferenceID : entityID));

			return refOrLinkOk || TypeId == 2 && (acl.CalculateInheritedFrom() == AccessInheritedFrom.ReferenceObject_ToOwn || acl.CalculateInheritedFrom() == AccessInheritedFrom.ReferenceObject_ByObject) && IsForStage(entityID == 0 ? acl.StageId : entityID);
		}

		/// <summary>
		/// Uses the same group-matching rule as IsAcceptableFor but returns silently on a mismatch.
		/// It then adds ids by AccessTypeID; the Add* methods drop zero ids and duplicates. For
		/// LinkedObjects both LinkId and LinkTypeID go into Links, and both x object ids go into
		/// Objects.
		/// </summary>
		public void AddAccessObjectInfo(AccessObject acl)
		{
			if (Key == null || acl == null
				|| acl.GroupId == 0 && acl.GroupGuid.Equals(Guid.Empty)
				|| acl.GroupId != 0 && acl.GroupId != Key.Id
				|| !acl.GroupGuid.Equals(Guid.Empty) && !acl.GroupGuid.Equals(Key.Guid))
			{
				return;
			}

			if (acl.AccessTypeID == AccessTypeID.Object)
			{
				AddObject(acl.ObjectID);
				AddReference(acl.ReferenceID);
				AddStage(acl.StageId);
			}

			if (acl.AccessTypeID == AccessTypeID.Owner)
			{
				AddReference(acl.ReferenceID);
			}

			if (acl.AccessTypeID == AccessTypeID.Reference)
			{
				AddReference(acl.ReferenceID);
			}

			if (acl.AccessTypeID == AccessTypeID.Link)
			{
				AddLink(acl.LinkId);
				AddReference(acl.ReferenceID);
			}

			if (acl.AccessTypeID == AccessTypeID.LinkedObjects)
			{
				AddObject(acl.xObjectID);
				AddObject(acl.xAccessObjectID);
				AddReference(acl.xReferenceID);
				AddLink(acl.LinkId);
				AddLink(acl.LinkTypeID);
				AddStage(acl.StageId);
			}
		}

		/// <summary>
		/// Creates the set with capacity 4 on first use; a duplicate id leaves the set unchanged.
		/// </summary>
		public void AddReference(Int32 id)
		{
			if (id == 0)
			{
				return;
			}

			if (References == null)
			{
				References = new HashSet<Int32>(4);
			}
			References.Add(id);
		}

		public void AddObject(Int32 id)
		{
			if (id == 0)
			{
				return;
			}

			if (Objects == null)
			{
				Objects = new HashSet<Int32>(4);
			}
			Objects.Add(id);
		}

		public void AddStage(Int32 id)
		{
			if (id == 0)
			{
				return;
			}

			if (Stages == null)
			{
				Stages = new HashSet<Int32>(4);
			}
			Stages.Add(id);
		}

		public void AddLink(Int32 id)
		{
			if (id == 0)
			{
				return;
			}

			if (Links == null)
			{
				Links = new HashSet<Int32>(4);
			}
			Links.Add(id);
		}

		/// <summary>
		/// Each IsFor* check returns false for id 0 or for a set that was never created.
		/// </summary>
		public Boolean IsForReference(Int32 id) => id != 0 && (References?.Contains(id) ?? false);

		public Boolean IsForObject(Int32 id) => id != 0 && (Objects?.Contains(id) ?? false);

		public Boolean IsForStage(Int32 id) => id != 0 && (Stages?.Contains(id) ?? false);

		public Boolean IsForLink(Int32 id) => id != 0 && (Links?.Contains(id) ?? false);
	}
}
