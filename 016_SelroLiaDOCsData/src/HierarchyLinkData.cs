/*
 * Holds one parent-to-object link of a hierarchy along with its parameters, grouped links to other
 * objects, deleted links and reference links. The same data goes out through both data contract
 * and XML serialization, and XML-only string properties wrap the dates, the logical guid and the
 * parameter list so that defaults drop out of the output. During import, ReplaceImported remaps
 * the link's own ids and parameter ids, and ReplaceImportedLinks then remaps the grouped links
 * through an import context and a caller-supplied delegate. The link collections start null and
 * are created lazily by the add and remove helpers, while the plain getters return whatever is
 * stored, null included.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Runtime.Serialization;
using System.Xml.Serialization;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Converters;
using SelroLia.DOCs.Common.Exceptions;
using SelroLia.DOCs.Common.Interfaces;
using Strings = SelroLia.DOCs.ServerResources.Strings;

namespace SelroLia.DOCs.Data
{
	[DataContract]
	[XmlType("Link")]
	[DebuggerDisplay("HierarchyLinkData: Id={Id}; ObjectId={ObjectId}; ParentId={ParentId}")]
	public class HierarchyLinkData : IInternalStateDump
	{
		/// <summary>
		/// Starts with an empty parameter list; the link collections stay null until a helper
		/// creates them.
		/// </summary>
		public HierarchyLinkData()
		{
			Parameters = new List<Parameter>();
		}

		/// <summary>
		/// Sets parameterCount only as the list's capacity; the list itself is still empty.
		/// </summary>
		public HierarchyLinkData(int parameterCount)
		{
			Parameters = new List<Parameter>(parameterCount);
		}

		/// <summary>
		/// XML-only view of Parameters, which XmlSerializer itself ignores; each item type gets its
		/// own element name so the generic parameter type survives a round trip.
		/// </summary>
		[XmlArray("Parameters")]
		[XmlArrayItem("Int32", typeof(Parameter<int>))]
		[XmlArrayItem("String", typeof(Parameter<string>))]
		[XmlArrayItem("Guid", typeof(Parameter<Guid>))]
		[XmlArrayItem("DateTime", typeof(Parameter<DateTime>))]
		[XmlArrayItem("Byte", typeof(Parameter<byte>))]
		[XmlArrayItem("Double", typeof(Parameter<double>))]
		[XmlArrayItem("Boolean", typeof(Parameter<bool>))]
		[XmlArrayItem("Single", typeof(Parameter<float>))]
		[XmlArrayItem("Decimal", typeof(Parameter<decimal>))]
		[XmlArrayItem("Int16", typeof(Parameter<short>))]
		[XmlArrayItem("Int64", typeof(Parameter<long>))]
		[XmlArrayItem("Blob", typeof(Parameter<byte[]>))]
		[XmlArrayItem("Null", typeof(NullParameter))]
		public List<Parameter> SerializedParameters
		{
			get
			{
				// An empty Parameters is handed out itself; otherwise ToList builds a new list on
				// each read, so adding to or removing from that list leaves Parameters unchanged.
				return Parameters.Count == 0 ? Parameters : GetSerializedParameters(Parameters);
			}
			set
			{
				// Deserialization assigns the read list directly, with no conversion back.
				Parameters = value;
			}
		}

		/// <summary>
		/// EmitDefaultValue=false on each data member drops zero, false, null and default values
		/// from the data contract output.
		/// </summary>
		[DataMember(Order = 1, EmitDefaultValue = false)]
		[XmlAttribute]
		public virtual int Id { get; set; }

		/// <summary>
		/// Set by ReplaceImported to the Id the link had before import; it is never serialized.
		/// </summary>
		[XmlIgnore]
		public int ImportedId { get; set; }

		[DataMember(Order = 2, EmitDefaultValue = false)]
		[XmlAttribute]
		public virtual Guid Guid { get; set; }

		[DataMember(Order = 3, EmitDefaultValue = false)]
		[XmlAttribute]
		public virtual int ParentId { get; set; }

		[DataMember(Order = 4, EmitDefaultValue = false)]
		[XmlAttribute]
		public virtual int ObjectId { get; set; }

		[DataMember(Order = 5, EmitDefaultValue = false)]
		[DefaultValue(false)]
		[XmlAttribute]
		public virtual bool IsMain { get; set; }

		[DataMember(Order = 6, EmitDefaultValue = false)]
		[XmlIgnore]
		public virtual List<Parameter> Parameters { get; set; }

		[DataMember(Order = 7, EmitDefaultValue = false)]
		[XmlIgnore]
		public virtual bool Deleted { get; set; }

		[DataMember(Order = 8, EmitDefaultValue = false)]
		[XmlIgnore]
		public virtual int ClientViewId { get; set; }

		[DataMember(Order = 9, EmitDefaultValue = false)]
		[DefaultValue(0)]
		[XmlAttribute]
		public virtual int Version { get; set; }

		[DataMember(Order = 10, EmitDefaultValue = false)]
		[DefaultValue(0)]
		[XmlAttribute]
		public virtual int ProductStructure { get; set; }

		[DataMember(Order = 11, EmitDefaultValue = false)]
		[DefaultValue(0)]
		[XmlAttribute]
		public virtual int InsertedProductStructure { get; set; }

		[DataMember(Order = 12, EmitDefaultValue = false)]
		[XmlIgnore]
		public virtual int? OriginalLinkId { get; set; }

		[DataMember(Order = 13, EmitDefaultValue = false)]
		[XmlArray("Links")]
		[XmlArrayItem("GroupLinks")]
		public virtual List<GroupObjects<int>> Links { get; set; }

		/// <summary>
		/// Lazy accessor used by the add and remove helpers, so the public Links stays null until
		/// one of them is called.
		/// </summary>
		private List<GroupObjects<int>> LinksInternal
		{
			get { return Links ?? (Links = new List<GroupObjects<int>>()); }
		}

		[DataMember(Order = 14, EmitDefaultValue = false)]
		[XmlIgnore]
		public virtual List<GroupObjects<int>> DeletedLinks { get; set; }

		private List<GroupObjects<int>> DeletedLinksInternal
		{
			get { return DeletedLinks ?? (DeletedLinks = new List<GroupObjects<int>>()); }
		}

		[DataMember(Order = 15, EmitDefaultValue = false)]
		[XmlArray("AnyReferenceLinks")]
		[XmlArrayItem("GroupLinks")]
		public virtual List<GroupObjects<AnyReferenceLink>> AnyReferenceLinks { get; set; }

		private List<GroupObjects<AnyReferenceLink>> AnyReferenceLinksInternal
		{
			get { return AnyReferenceLinks ?? (AnyReferenceLinks = new List<GroupObjects<AnyReferenceLink>>()); }
		}

		[DataMember(Order = 16, EmitDefaultValue = false)]
		[XmlIgnore]
		public virtual int PK { get; set; }

		[DataMember(Order = 17, EmitDefaultValue = false)]
		[DefaultValue(0)]
		[XmlAttribute]
		public virtual int AuthorId { get; set; }

		[DataMember(Order = 18, EmitDefaultValue = false)]
		[XmlIgnore]
		public virtual DateTime CreationDate { get; set; }

		/// <summary>
		/// MinValue is written as null, so the attribute is left out. Both directions use the
		/// current culture's default format, and an unparsable value reads back as MinValue.
		/// </summary>
		[XmlAttribute("CreationDate")]
		public string SerializableCreationDate
		{
			get { return CreationDate == DateTime.MinValue ? null : CreationDate.ToString(); }
			set { CreationDate = DateTime.TryParse(value, out DateTime _result) ? _result : DateTime.MinValue; }
		}

		[DataMember(Order = 19, EmitDefaultValue = false)]
		[DefaultValue(0)]
		[XmlAttribute]
		public virtual int EditorId { get; set; }

		[DataMember(Order = 20, EmitDefaultValue = false)]
		[XmlIgnore]
		public virtual DateTime EditDate { get; set; }

		[XmlAttribute("EditDate")]
		public string SerializableEditDate
		{
			get { return EditDate == DateTime.MinValue ? null : EditDate.ToString(); }
			set { EditDate = DateTime.TryParse(value, out DateTime _result) ? _result : DateTime.MinValue; }
		}

		[DataMember(Order = 21, EmitDefaultValue = false)]
		[XmlIgnore]
		public virtual int OnBehalfOf { get; set; }

		[DataMember(Order = 22, EmitDefaultValue = false)]
		[XmlIgnore]
		public virtual int CredentialId { get; set; }

		[DataMember(Order = 23, EmitDefaultValue = false)]
		[XmlIgnore]
		public virtual DateTime? StartDate { get; set; }

		[XmlAttribute("StartDate")]
		public string SerializableStartDate
		{
			// A missing StartDate leaves out the attribute; text that fails to parse reads back as
			// null rather than throwing.
			get { return StartDate.HasValue ? StartDate.ToString() : null; }
			set { StartDate = DateTime.TryParse(value, out DateTime _result) ? _result : (DateTime?)null; }
		}

		[DataMember(Order = 24, EmitDefaultValue = false)]
		[XmlIgnore]
		public virtual DateTime? EndDate { get; set; }

		[XmlAttribute("EndDate")]
		public string SerializableEndDate
		{
			get { return EndDate.HasValue ? EndDate.ToString() : null; }
			set { EndDate = DateTime.TryParse(value, out DateTime _result) ? _result : (DateTime?)null; }
		}

		[DataMember(Order = 25, EmitDefaultValue = false)]
		[XmlAttribute]
		public virtual int DesignContextId { get; set; }

		[DataMember(Order = 26, EmitDefaultValue = false)]
		[XmlAttribute]
		public virtual int SubstitutedLinkId { get; set; }

		[DataMember(Order = 27, EmitDefaultValue = false)]
		[XmlAttribute]
		public virtual bool DeletedInDesignContext { get; set; }

		[DataMember(Order = 28, EmitDefaultValue = false)]
		[XmlAttribute]
		public virtual int ConflictWithSubstitutedLink { get; set; }

		[DataMember(Order = 29, EmitDefaultValue = false)]
		[XmlArray("StructureTypes")]
		[XmlArrayItem("StructureId")]
		public virtual List<int> StructureTypes { get; set; }

		private List<int> StructureTypesInternal
		{
			get { return StructureTypes ?? (StructureTypes = new List<int>()); }
		}

		[DataMember(Order = 30, EmitDefaultValue = false)]
		[XmlAttribute]
		public virtual bool AutoSelectRevision { get; set; }

		[DataMember(Order = 31, EmitDefaultValue = false)]
		[XmlIgnore]
		public virtual Guid LogicalObjectGuid { get; set; }

		[DataMember(Order = 32, EmitDefaultValue = false)]
		[XmlAttribute]
		public virtual int StructureTypeId { get; set; }

		[DataMember(Order = 33, EmitDefaultValue = false)]
		[XmlIgnore]
		public virtual HierarchyLinkInstanceData InstanceData { get; set; }

		[Browsable(false)]
		[DefaultValue("")]
		[XmlAttribute("LogicalObjectGuid")]
		public string LogicalObjectGuidString
		{
			// An empty guid becomes an empty string, which matches DefaultValue("") so
			// XmlSerializer leaves the attribute out.
			get { return LogicalObjectGuid == Guid.Empty ? string.Empty : LogicalObjectGuid.ToString(); }
			set
			{
				// TryParse leaves Guid.Empty in _result when parsing fails, so bad or missing text
				// resets LogicalObjectGuid.
				Guid.TryParse(value, out Guid _result);
				LogicalObjectGuid = _result;
			}
		}

		[XmlIgnore]
		public bool SkipStructureTypesAccess { get; set; }

		public void RemoveParameter(int id)
		{
			// Non-positive ids are ignored, and only the first parameter with a matching id is
			// removed.
			if (id <= 0)
				return;

			int _index = Parameters.FindIndex(p => p.ParameterId == id);
			if (_index >= 0)
				Parameters.RemoveAt(_index);
		}

		private static List<Parameter> GetSerializedParameters(List<Parameter> parameters)
		{
			return parameters.Select(parameter => parameter.CreateSerializableParameter()).ToList();
		}

		public bool ReplaceImported(IImportContext context, int groupId)
		{
			// Both ends must be set before remapping; a zero here throws, unlike a missing mapping
			// further down.
			if (ParentId == 0 || ObjectId == 0)
				throw new InvalidOperationException();

			// The old Id is saved in ImportedId before Id is cleared, so these two steps must stay
			// in this order.
			ImportedId = Id;
			Id = 0;

			ParentId = context.FindNewObject(ParentId, groupId, ImportedObjectType.Object);
			ObjectId = context.FindNewObject(ObjectId, groupId, ImportedObjectType.Object);
			// A zero from FindNewObject means no mapping; the method then returns false without
			// touching the parameters, although Id has already been cleared.
			if (ParentId == 0 || ObjectId == 0)
				return false;

			foreach (Parameter parameter in Parameters)
			{
				// Parameter ids at or above 2147483645, which are the three highest int values,
				// are left as they are.
				if (parameter.ParameterId >= 2147483645)
					continue;

				int _newId = context.FindNewObject(parameter.ParameterId, ImportedObjectType.Parameter);
				// Unlike a missing parent or object, a missing parameter mapping throws and stops
				// the import.
				if (_newId == 0)
					throw new InvalidStructureException(string.Format(Strings.Texts.ImportedParameterNotFound, parameter.ParameterId));

				parameter.ParameterId = _newId;
			}

			return true;
		}

		/// <summary>
		/// Remaps every grouped link: its objects through the slave group the delegate returns, and
		/// its group id through the parameter group mapping.
		/// </summary>
		public void ReplaceImportedLinks(IImportContext context, int groupId, GetImportedSlaveGroupId getSlaveGroupId)
		{
			if (Links == null)
				return;

			foreach (GroupObjects<int> link in Links)
			{
				int _slaveGroupId = getSlaveGroupId(context, link.GroupId, groupId);
				// A zero slave group empties the whole group, which the final RemoveAll then
				// drops.
				if (_slaveGroupId == 0)
				{
					link.Objects.Clear();
					continue;
				}

				// Walks backwards so that RemoveAt does not shift entries not yet visited. For
				// Objects [5, 7], where 5 maps to 12 and 7 has no mapping, 7 is removed first and
				// the result is [12].
				for (int i = link.Objects.Count - 1; i >= 0; --i)
				{
					int _linkedObjectId = link.Objects[i];
					int _linkedNewObjectId = context.FindNewObject(_linkedObjectId, _slaveGroupId, ImportedObjectType.Object);
					if (_linkedNewObjectId == 0)
					{
						link.Objects.RemoveAt(i);
						continue;
					}

					link.Objects[i] = _linkedNewObjectId;
				}

				// The group id is remapped only when some objects survive, so an unmapped group
				// that ends up empty does not throw.
				if (link.Objects.Count != 0)
				{
					int _newGroupId = context.FindNewObject(link.GroupId, ImportedObjectType.ParameterGroup);
					if (_newGroupId == 0)
						throw new InvalidStructureException(string.Format(Strings.Texts.ImportedParameterGroupNotFound, link.GroupId));

					link.GroupId = _newGroupId;
				}
			}

			// Drops the groups emptied by either branch above.
			Links.RemoveAll(link => link.Objects.Count == 0);
		}
		public void ClearParameters()
		{
			// Nulls all four collections. The link helpers recreate their lists on the next add,
			// but Parameters is not recreated.
			Parameters = null;
			Links = null;
			AnyReferenceLinks = null;
			DeletedLinks = null;
		}

		public void AddLink(int groupId, int id, bool dontAddDuplicates = false)
		{
			// Groups are matched by GroupId, and a new group is appended when none matches.
			var _link = LinksInternal.FirstOrDefault(l => groupId == l.GroupId);
			if (_link == null)
			{
				_link = new GroupObjects<int>(groupId);
				LinksInternal.Add(_link);
			}
			// Duplicates are allowed unless dontAddDuplicates is set; the check is a linear
			// Contains over the group.
			if (dontAddDuplicates && _link.Objects.Contains(id))
				return;
			_link.Objects.Add(id);
		}

		public void RemoveLinks(int groupId)
		{
			// Removes the first group with this id; reading through LinksInternal creates an empty
			// Links if it was null.
			var _link = LinksInternal.FirstOrDefault(l => groupId == l.GroupId);
			if (_link != null)
				LinksInternal.Remove(_link);
		}

		public List<GroupObjects<int>> GetLinks()
		{
			return Links;
		}

		public List<int> GetLinks(int groupId)
		{
			// Returns null, not an empty list, when Links is null or the group is missing. The
			// returned list is the stored one, so edits to it change the link.
			return Links?.FirstOrDefault(l => groupId == l.GroupId)?.Objects;
		}

		public void SetLinks(List<GroupObjects<int>> links)
		{
			Links = links;
		}

		public void AddDeletedLink(int groupId, int id)
		{
			var _link = DeletedLinksInternal.FirstOrDefault(l => groupId == l.GroupId);
			if (_link == null)
			{
				_link = new GroupObjects<int>(groupId);
				DeletedLinksInternal.Add(_link);
			}
			// Adds without a duplicate check, unlike AddLink.
			_link.Objects.Add(id);
		}

		public List<GroupObjects<int>> GetDeletedLinks()
		{
			return DeletedLinks;
		}

		public List<int> GetDeletedLinks(int groupId)
		{
			// Reads through DeletedLinksInternal, so unlike GetLinks(int) this creates an empty
			// DeletedLinks when it was null.
			return DeletedLinksInternal.FirstOrDefault(l => groupId == l.GroupId)?.Objects;
		}

		public void AddAnyReferenceLink(int linkId, int groupId, int objectId, bool deleted = false)
		{
			// Outer groups are keyed by linkId, stored in GroupId, while groupId and objectId go
			// into each AnyReferenceLink entry.
			var _link = AnyReferenceLinksInternal.FirstOrDefault(l => linkId == l.GroupId);
			if (_link == null)
			{
				_link = new GroupObjects<AnyReferenceLink>(linkId);
				AnyReferenceLinksInternal.Add(_link);
			}
			_link.Objects.Add(new AnyReferenceLink(){GroupId = groupId, ObjectId = objectId, Deleted = deleted});
		}

		public void RemoveAnyReferenceLinks(int linkId)
		{
			var _link = AnyReferenceLinksInternal.FirstOrDefault(l => linkId == l.GroupId);
			if (_link != null)
				AnyReferenceLinksInternal.Remove(_link);
		}

		public List<GroupObjects<AnyReferenceLink>> GetAnyReferenceLinks()
		{
			return AnyReferenceLinks;
		}

		public List<AnyReferenceLink> GetAnyReferenceLinks(int linkId)
		{
			return AnyReferenceLinks?.FirstOrDefault(l => linkId == l.GroupId)?.Objects;
		}

		public void SetAnyReferenceLinks(List<GroupObjects<AnyReferenceLink>> links)
		{
			AnyReferenceLinks = links;
		}

		public void AddStructureType(int structureId)
		{
			StructureTypesInternal.Add(structureId);
		}

		public IEnumerable<int> GetGroups()
		{
			// Collects group ids from Links, AnyReferenceLinks and DeletedLinks in that order; for
			// AnyReferenceLinks these are the link ids used as keys. Distinct then removes
			// repeats, so group 4 present in both Links and DeletedLinks appears once.
			List<int> _result = new List<int>();
			if (!Links.IsNullOrEmpty())
				_result.AddRange(Links.Select(g => g.GroupId));

			if (!AnyReferenceLinks.IsNullOrEmpty())
				_result.AddRange(AnyReferenceLinks.Select(g => g.GroupId));

			if (!DeletedLinks.IsNullOrEmpty())
				_result.AddRange(DeletedLinks.Select(g => g.GroupId));

			return _result.Distinct();
		}

		/// <summary>
		/// Adds group ids from the same three sources into the caller's set, which absorbs
		/// duplicates.
		/// </summary>
		public void FillGroups(HashSet<int> groupIds)
		{
			if (!Links.IsNullOrEmpty())
				FillGroupsCore(groupIds, Links);

			if (!AnyReferenceLinks.IsNullOrEmpty())
				FillGroupsCore(groupIds, AnyReferenceLinks);

			if (!DeletedLinks.IsNullOrEmpty())
				FillGroupsCore(groupIds, DeletedLinks);
		}

		private static void FillGroupsCore<T>(HashSet<int> groupIds, List<GroupObjects<T>> objects)
		{
			foreach (GroupObjects<T> item in objects)
			{
				groupIds.Add(item.GroupId);
			}
		}

		public override bool Equals(object obj)
		{
			// Links with equal Guid are equal; otherwise only the same instance is equal, through
			// object.Equals.
			if (!(obj is HierarchyLinkData link))
				return false;

			if (Guid.Equals(link.Guid))
				return true;

			return base.Equals(obj);
		}

		public override int GetHashCode()
		{
			// Hashes only Guid, which agrees with Equals: equal Guids give equal hashes, and a
			// same-instance match shares its Guid.
			return Guid.GetHashCode();
		}

		/// <summary>
		/// Returns the remapped slave group for a grouped link, or 0 when there is none;
		/// ReplaceImportedLinks passes the group's id as linkId.
		/// </summary>
		public delegate int GetImportedSlaveGroupId(IImportContext context, int linkId, int groupId);
		
		public string GetDump()
		{
			// The dump text lists only the ids and the converted parameters.
			string _parameters = ObjectToStringConverter.Convert(this.Parameters, null);
			return $"{nameof(HierarchyLinkData)}: Id={Id}; ParentId={ParentId}; ObjectId={ObjectId};" +
			       $"Parameters={_parameters}";
		}

		/// <summary>
		/// The link substitutes the link with the given id (its SubstitutedLinkId points there).
		/// </summary>
		public bool IsChangeSubstitute(int changeId) => changeId != 0 && SubstitutedLinkId == changeId;

		/// <summary>
		/// The link substitutes the given original link.
		/// </summary>
		public bool IsForOriginal(HierarchyLinkData original) => original != null && IsChangeSubstitute(original.Id);

		/// <summary>
		/// The link substitutes the given link, itself a substitute in a parent design context.
		/// </summary>
		public bool IsForSubstitute(HierarchyLinkData substitute) => substitute != null && IsChangeSubstitute(substitute.Id);
	}
}
