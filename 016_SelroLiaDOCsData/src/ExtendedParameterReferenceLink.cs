/*
 * Models a serializable link from a parameter to a group and a class, each identified by a
 * GuidKey, with an alias and a comment. The constructors are protected, so the static Create
 * overloads are the public way to build a link. One overload takes whole keys, and the others take
 * integer ids and a group Guid and write them into newly created keys. The int Id properties read
 * and write through to those keys, so they are not serialized on their own. Identity, hashing and
 * equality rest on Key alone, and Clone and Assign give the copy new GuidKey objects instead of
 * sharing the source's keys.
 */
using System;
using System.ComponentModel;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace SelroLia.DOCs.Data
{
	using ServerResources;

	[DataContract]
	public class ExtendedParameterReferenceLink : ICloneable
	{
		[IgnoreDataMember]
		[XmlIgnore]
		public int ParameterId
		{
			get => ParameterKey.Id;
			set => ParameterKey.Id = value;
		}

		[IgnoreDataMember]
		[XmlIgnore]
		public int GroupId
		{
			get => GroupKey.Id;
			set => GroupKey.Id = value;
		}

		[IgnoreDataMember]
		[XmlIgnore]
		public int ClassId
		{
			get => ClassKey.Id;
			set => ClassKey.Id = value;
		}

		#region Static

		public static ExtendedParameterReferenceLink Create(GuidKey key, GuidKey parameterKey, GuidKey groupKey, GuidKey classKey, string alias, string comment = "")
		{
			return new ExtendedParameterReferenceLink(key, parameterKey, groupKey, classKey, alias, comment);
		}

		public static ExtendedParameterReferenceLink Create(int parameterId, int groupId, int classId, Guid groupGuid = new Guid(), string alias = "", string comment = "")
		{
			// No key is passed, so the link gets a new empty GuidKey, and groupGuid is Guid.Empty
			// when it is omitted.
			return new ExtendedParameterReferenceLink(null, parameterId, groupId, classId, groupGuid, alias, comment);
		}

        public static ExtendedParameterReferenceLink Create(GuidKey key, int parameterId, int groupId, int classId, Guid groupGuid = new Guid(), string alias = "", string comment = "")
        {
            return new ExtendedParameterReferenceLink(key, parameterId, groupId, classId, groupGuid, alias, comment);
        }

		#endregion

		[DataMember(Order = 1, EmitDefaultValue = false)]
		public virtual GuidKey Key { get; set; } = new GuidKey();

		[DataMember(Order = 2, EmitDefaultValue = false)]
		public virtual GuidKey ParameterKey { get; set; } = new GuidKey();

		[DataMember(Order = 3, EmitDefaultValue = false)]
		public virtual GuidKey GroupKey { get; set; } = new GuidKey();

		[DataMember(Order = 4, EmitDefaultValue = false)]
		public virtual GuidKey ClassKey { get; set; } = new GuidKey();

		[DataMember(Order = 5, EmitDefaultValue = false)]
		[DefaultValue("")]
		public virtual string Alias { get; set; } = string.Empty;

		[DataMember(Order = 6, EmitDefaultValue = false)]
		[DefaultValue("")]
		public virtual string Comment { get; set; } = string.Empty;

		protected ExtendedParameterReferenceLink()
		{
		}

		protected ExtendedParameterReferenceLink(GuidKey key, GuidKey parameterKey, GuidKey groupKey, GuidKey classKey, string alias, string comment = "")
		{
			// Null keys become empty GuidKeys, and non-null ones are wrapped in new GuidKey
			// instances built from them, so the link never holds the caller's key objects.
			Key = key == null ? new GuidKey() : new GuidKey(key);
			ParameterKey = parameterKey == null ? new GuidKey() : new GuidKey(parameterKey);
			GroupKey = groupKey == null ? new GuidKey() : new GuidKey(groupKey);
			ClassKey = classKey == null ? new GuidKey() : new GuidKey(classKey);
			Alias = alias ?? string.Empty;
			Comment = comment ?? string.Empty;
		}

		protected ExtendedParameterReferenceLink(GuidKey key, int parameterId, int groupId, int classId, Guid groupGuid, string alias, string comment = "")
		{
			Key = key == null ? new GuidKey() : new GuidKey(key);
			// These setters write into the GuidKeys made by the property initializers, which run
			// before this body. For example, ids 7, 2 and 3 give ParameterKey.Id 7, GroupKey.Id 2
			// and ClassKey.Id 3, while the Guids stay as new GuidKey leaves them.
			ParameterId = parameterId;
			GroupId = groupId;
			ClassId = classId;
			// Coming after GroupId, this gives the group key both an id and a Guid; the parameter
			// and class keys get no Guid here.
			GroupKey.Guid = groupGuid;
			Alias = alias ?? string.Empty;
			Comment = comment ?? string.Empty;
		}

		public virtual object Clone()
		{
			// Goes through the key-based Create, so the clone owns new GuidKey objects and editing
			// its keys leaves this instance's keys as they were.
			return Create(Key, ParameterKey, GroupKey, ClassKey, Alias, Comment);
		}

		public virtual void Assign(object source)
		{
			// Null and self-assignment do nothing.
			if (source == null || this == source)
			{
				return;
			}

            ExtendedParameterReferenceLink parameterReferenceLink = source as ExtendedParameterReferenceLink;

            // A source of any other type is ignored without an error.
            if (parameterReferenceLink != null)
			{
				Key = new GuidKey(parameterReferenceLink.Key);
				ParameterKey = new GuidKey(parameterReferenceLink.ParameterKey);
				GroupKey = new GuidKey(parameterReferenceLink.GroupKey);
				ClassKey = new GuidKey(parameterReferenceLink.ClassKey);
				Alias = parameterReferenceLink.Alias;
				Comment = parameterReferenceLink.Comment;
			}
		}

		public override string ToString()
		{
			// For example, Key.Id 5, group 2, class 3, parameter 7, alias "A" and an empty comment
			// give "[5] 2.3.7 'A' ('')".
			return $"[{Key.Id}] {GroupId}.{ClassId}.{ParameterId} '{Alias}' ('{Comment}')";
		}

		public override int GetHashCode()
		{
			// Only Key takes part, matching Equals, so two links with the same key but different
			// parameter, group or class count as equal.
			return Key.GetHashCode();
		}

		public override bool Equals(object obj)
		{
			if (this == obj)
			{
				return true;
			}

			ExtendedParameterReferenceLink referenceLink = obj as ExtendedParameterReferenceLink;

			return referenceLink != null && Key.Equals(referenceLink.Key);
		}
	}
}
