/*
 * Builds a parameter description that stands in for a master parameter under an alias link, and
 * serializes it by data contract. Create copies a master parameter, attaches the link, takes the
 * link's key and clears the copy's own alias list. Caption, Comment, GroupId and ClassId read from
 * and write to the Alias link, so they are empty or zero, and their setters do nothing, until
 * Alias is set.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.Serialization;
using System.Xml.Serialization;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.ServerResources;

namespace SelroLia.DOCs.Data
{
	[DataContract]
	[DebuggerDisplay("{GroupId}:{Key.Id} '{Caption}' ('{FieldName}') [{ParameterType}] [{SystemType}]")]
	public class AliasedParameterInfo : ExtendedParameterInfo, ICloneable
	{
		public AliasedParameterInfo()
			: base()
		{
		}

		public AliasedParameterInfo(ParameterTypeId parameterTypeId)
			: base(parameterTypeId)
		{
		}

		public AliasedParameterInfo(Object source)
			: base(source)
		{
		}

		public static AliasedParameterInfo Create(ExtendedParameterInfo masterParameter, ExtendedParameterReferenceLink alias)
		{
			if (masterParameter == null)
				throw new ArgumentNullException("masterParameter");
			if (alias == null)
				throw new ArgumentNullException("alias");
			// With an empty alias name, the master must be tied to the link's group; with a name,
			// the master must already list the link's key among its aliases. Otherwise
			// InvalidOperationException is thrown.
			if (String.IsNullOrEmpty(alias.Alias))
			{
				if (!masterParameter.IsLinkedToGroup(alias.GroupKey.Id, alias.Alias))
					throw new InvalidOperationException("alias");
			}
			else
			{
				if (!masterParameter.ContainsAlias(alias.Key.Id))
					throw new InvalidOperationException("alias");
			}

			// Key is replaced by the link's key, while the master's key is kept in
			// MasterAttributeKey so the copy can still be traced back.
			AliasedParameterInfo aliasedParameterInfo = new AliasedParameterInfo((Object)masterParameter)
			{
				Alias = alias,
				MasterAttributeKey = masterParameter.Key,
				Key = alias.Key,
			};
			// Clearing the copied aliases keeps an aliased parameter from carrying aliases of its
			// own.
			aliasedParameterInfo.ClearAliases();
			return aliasedParameterInfo;
		}

		[DataMember(Order = 200, EmitDefaultValue = false)]
		public virtual ExtendedParameterReferenceLink Alias { get; set; }

		[DataMember(Order = 201, EmitDefaultValue = false)]
		public virtual GuidKey MasterAttributeKey { get; set; }

		[DataMember(Order = 202, EmitDefaultValue = false)]
		public virtual Int32 ClassId
		{
			get
			{
				return Alias?.ClassId ?? 0;
			}
			set
			{
				if (Alias != null)
					Alias.ClassId = value;
			}
		}

		[XmlIgnore]
		[IgnoreDataMember]
		public override Int32 Count
		{
			// Always zero for an aliased parameter.
			get { return 0; }
		}

		[XmlIgnore]
		public override String Caption
		{
			get { return Alias?.Alias ?? String.Empty; }
			set { if (Alias != null) Alias.Alias = value; }
		}

		[XmlIgnore]
		public override String Comment
		{
			get { return Alias?.Comment ?? String.Empty; }
			set { if (Alias != null) Alias.Comment = value; }
		}

		[XmlIgnore]
		public override Int32 GroupId
		{
			get { return Alias?.GroupId ?? 0; }
			set { if (Alias != null) Alias.GroupId = value; }
		}

		public override Boolean IsLinkedToGroup(Int32 groupId, String alias = null)
		{
			return GroupId == groupId;
		}

		public override Boolean IsLinkedToGroup(Guid groupGuid, String alias = null)
		{
			// A null Alias lifts the comparison to a nullable Guid, so the result is false.
			return Alias?.GroupKey.Guid == groupGuid;
		}

		[XmlIgnore]
		public override Boolean IsMasterAttribute
		{
			get { return false; }
		}

		[XmlIgnore]
		public override Boolean IsVirtual
		{
			get { return true; }
		}

		public override String ToString()
		{
			// For table "T", field "F" and alias "A" this gives "T.F AS A". With no Alias it ends
			// in " AS ".
			return TableName + "." + FieldName + " AS " + Alias?.Alias;
		}

		public override Int32 GetHashCode()
		{
			return base.GetHashCode();
		}

		public override Boolean Equals(Object obj)
		{
			// If base equality fails, a second test is tried against another aliased parameter
			// using link, master key, type, group and class.
			Boolean result = base.Equals(obj);

			if (result)
				return true;

			AliasedParameterInfo parameterInfo = obj as AliasedParameterInfo;

			if (parameterInfo != null)
			{
				result = Equals(Alias, parameterInfo.Alias)
					&& (Object)MasterAttributeKey == (Object)parameterInfo.MasterAttributeKey
					&& ParameterInfoType == parameterInfo.ParameterInfoType
					&& GroupId == parameterInfo.GroupId
					&& ClassId == parameterInfo.ClassId
					&& ParameterType == parameterInfo.ParameterType;

				// Keys are compared only when this instance has a non-empty key, so an unkeyed
				// instance can match a keyed one.
				if (!Key.IsEmpty)
					result = result && Key.Equals(parameterInfo.Key);

				return result;
			}

			return false;
		}

		public override void Assign(Object source)
		{
			base.Assign(source);

			// The parameter type is checked right after the base copy, before any alias data is
			// taken.
			ExtendedParameterTypeTables.CheckExtendedParameterType(ParameterType);

			AliasedParameterInfo parameterInfo = source as AliasedParameterInfo;

			if (parameterInfo != null)
			{
				// The link is cloned so that the two instances do not share one link object.
				Alias = CloneHelper.Clone(parameterInfo.Alias, false) as ExtendedParameterReferenceLink;
				MasterAttributeKey = parameterInfo.MasterAttributeKey;
			}

			// Aliases is reset to an empty list whatever the source held, matching what Create
			// does.
			Aliases = new List<ExtendedParameterReferenceLink>(0);
		}
	}
}
