/*
 * Applies per-row relation state from loaded data to reference objects. Add registers each
 * relation column either as an object-id column or as a has-links flag, and SetCheckedRelations
 * reads both kinds for one row and pushes the result into the object's links. Each relation is
 * handled by a RelationSetter subclass chosen by the relation's kind, looked up in the object's
 * class or, when the object has no class, in the reference's parameter group. Setters are created
 * on first use and cached per class id and relation id. A negative relation id denotes a swapped
 * link.
 */
using System.Collections.Generic;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.Links;
using SelroLia.DOCs.Model.Structure;
using ParameterGroup = SelroLia.DOCs.Model.Structure.ParameterGroup;

namespace SelroLia.DOCs.Model.Internal.Loaders;

internal sealed class CheckedRelationsMapping
{
	public Dictionary<int, Int32DynamicDataColumn> HasLinkWithId { get; } = new Dictionary<int, Int32DynamicDataColumn>();

	public Dictionary<int, BooleanDynamicDataColumn> HasLinks { get; } = new Dictionary<int, BooleanDynamicDataColumn>();

	private readonly Dictionary<RelationSetterKey, RelationSetter> _relationSetters = new Dictionary<RelationSetterKey, RelationSetter>();

	/// <summary>
	/// Routes the column by its runtime type. Any other type, including null, throws
	/// NotSupportedException with the id, name and type in the message. Adding the same relation id
	/// twice to one dictionary throws from Dictionary.Add.
	/// </summary>
	public void Add(int relationId, DynamicDataColumn column)
	{
		if (column is Int32DynamicDataColumn item)
		{
			HasLinkWithId.Add(relationId, item);
		}
		else if (column is BooleanDynamicDataColumn item2)
		{
			HasLinks.Add(relationId, item2);
		}
		else
		{
			throw new System.NotSupportedException($"id: {relationId} name: {column?.Name} type: {column?.GetType().Name}");
		}
	}

	public void SetCheckedRelations(int row, ReferenceObject ro)
	{
		foreach (KeyValuePair<int, Int32DynamicDataColumn> item in HasLinkWithId)
		{
			// A negative value marks the relation as empty, a positive value sets it to that
			// single object id, and zero leaves the relation as it is. For example, 42 links
			// object 42.
			int value = item.Value.GetValue(ref row);
			if (value < 0)
			{
				SetEmptyRelation(ro, item.Key);
			}
			else if (value > 0)
			{
				SetRelationObjectKeys(ro, item.Key, value);
			}
		}
		foreach (KeyValuePair<int, BooleanDynamicDataColumn> hasLink in HasLinks)
		{
			// Only a false flag acts, by clearing the relation. A true flag leaves existing links
			// untouched.
			if (!hasLink.Value.GetValue(ref row))
			{
				SetEmptyRelation(ro, hasLink.Key);
			}
		}
	}

	private void SetRelationObjectKeys(ReferenceObject ro, int relationId, int objectId)
	{
		// The setter is null when the relation is not found or its kind has no setter, and then
		// nothing happens.
		GetRelationSetter(ro, relationId)?.SetOne(ro, objectId);
	}

	private void SetEmptyRelation(ReferenceObject ro, int relationId)
	{
		GetRelationSetter(ro, relationId)?.SetEmpty(ro);
	}

	private static RelationSetterKey GetKey(ReferenceObject ro, int relationId)
	{
		// Objects without a class share class id 0, so their setters are keyed by relation id
		// alone.
		return new RelationSetterKey(ro.Class?.Id ?? 0, relationId);
	}

	private RelationSetter GetRelationSetter(ReferenceObject ro, int relationId)
	{
		RelationSetterKey key = GetKey(ro, relationId);
		// Cached entries include null, so a relation with no matching setter is resolved only once
		// per key.
		if (_relationSetters.TryGetValue(key, out var value))
		{
			return value;
		}
		// The key keeps the signed id while the setter receives the positive one. For example, -7
		// is cached under -7 but looks up swapped link 7.
		if (relationId < 0)
		{
			relationId = -relationId;
			ParameterGroup swappedLink = ((ro.Class != null) ? ro.Class.FindSwappedLink(relationId) : ro.Reference.ParameterGroup.FindSwappedLink(relationId));
			if (swappedLink != null)
			{
				if (swappedLink.IsLinkToOne)
				{
					value = new ToOneSwappedLinkRelationSetter(relationId);
				}
				else if (swappedLink.IsLinkToMany)
				{
					value = new ToManySwappedLinkRelationSetter(relationId);
				}
			}
		}
		else
		{
			// The first matching kind wins, checked in this order: to-one link, to-many link,
			// one-to-many table, any-reference link.
			ParameterGroup relation = ((ro.Class != null) ? ro.Class.FindRelation(relationId) : ro.Reference.ParameterGroup.FindRelation(relationId));
			if (relation != null)
			{
				if (relation.IsLinkToOne)
				{
					value = new ToOneLinkRelationSetter(relationId);
				}
				else if (relation.IsLinkToMany)
				{
					value = new ToManyLinkRelationSetter(relationId);
				}
				else if (relation.IsTableOneToMany)
				{
					value = new ToManyTableRelationSetter(relationId);
				}
				else if (relation.IsAnyReferenceLink)
				{
					value = new AnyReferenceLinkRelationSetter(relationId);
				}
			}
		}
		return _relationSetters[key] = value;
	}

	private readonly struct RelationSetterKey : System.IEquatable<RelationSetterKey>
	{
		public readonly int ClassId;

		public readonly int RelationId;

		public RelationSetterKey(int classId, int relationId)
		{
			ClassId = classId;
			RelationId = relationId;
		}

		public override int GetHashCode()
		{
			// Multiplying by 397 spreads the relation id before combining. For class 5 and
			// relation 2 the hash is 5 ^ 794 = 799.
			return ClassId ^ (397 * RelationId);
		}

		public override bool Equals(object obj)
		{
			if (obj is RelationSetterKey relationSetterKey && ClassId == relationSetterKey.ClassId)
			{
				return RelationId == relationSetterKey.RelationId;
			}
			return false;
		}

		public bool Equals(RelationSetterKey other)
		{
			if (ClassId == other.ClassId)
			{
				return RelationId == other.RelationId;
			}
			return false;
		}

		public override string ToString()
		{
			return $"Class:{ClassId} Relation:{RelationId}";
		}
	}

	private abstract class RelationSetter
	{
		protected readonly int _relationId;

		public RelationSetter(int relationId)
		{
			_relationId = relationId;
		}

		public abstract void SetEmpty(ReferenceObject ro);

		public abstract void SetOne(ReferenceObject ro, int objectId);

		/// <summary>
		/// Wraps one object id in a single-element key list for the to-many setters, which pass it
		/// as the whole key set.
		/// </summary>
		protected static List<VersionKey> CreateList(int objectId)
		{
			return new List<VersionKey>(1) { new VersionKey(objectId) };
		}

		public override string ToString()
		{
			return $"{_relationId} {GetType().Name}";
		}
	}

	private sealed class ToOneLinkRelationSetter : RelationSetter
	{
		public ToOneLinkRelationSetter(int relationId)
			: base(relationId)
		{
		}

		public override void SetEmpty(ReferenceObject ro)
		{
			// Every link update in these setters passes false. A link the object does not have is
			// skipped by the null-conditional call.
			ro.Links.ToOne.Find(_relationId)?.SetEmptyObjectKey(false);
		}

		public override void SetOne(ReferenceObject ro, int objectId)
		{
			ro.Links.ToOne.Find(_relationId)?.SetObjectKey(new VersionKey(objectId), false);
		}
	}

	private sealed class ToOneSwappedLinkRelationSetter : RelationSetter
	{
		public ToOneSwappedLinkRelationSetter(int relationId)
			: base(relationId)
		{
		}

		public override void SetEmpty(ReferenceObject ro)
		{
			ro.Links.SwappedToOne.Find(_relationId)?.SetEmptyObjectKey(false);
		}

		public override void SetOne(ReferenceObject ro, int objectId)
		{
			ro.Links.SwappedToOne.Find(_relationId)?.SetObjectKey(new VersionKey(objectId), false);
		}
	}

	private sealed class ToManyLinkRelationSetter : RelationSetter
	{
		public ToManyLinkRelationSetter(int relationId)
			: base(relationId)
		{
		}

		/// <summary>
		/// Only a to-many entry that is a OneToManyLink is cleared. Any other type yields null from
		/// the cast and is skipped.
		/// </summary>
		public override void SetEmpty(ReferenceObject ro)
		{
			(ro.Links.ToMany.Find(_relationId) as OneToManyLink)?.SetEmptyObjectKeys(false);
		}

		public override void SetOne(ReferenceObject ro, int objectId)
		{
			(ro.Links.ToMany.Find(_relationId) as OneToManyLink)?.SetObjectKeys(RelationSetter.CreateList(objectId), false);
		}
	}

	private sealed class ToManySwappedLinkRelationSetter : RelationSetter
	{
		public ToManySwappedLinkRelationSetter(int relationId)
			: base(relationId)
		{
		}

		public override void SetEmpty(ReferenceObject ro)
		{
			(ro.Links.SwappedToMany.Find(_relationId) as OneToManyLink)?.SetEmptyObjectKeys(false);
		}

		public override void SetOne(ReferenceObject ro, int objectId)
		{
			(ro.Links.SwappedToMany.Find(_relationId) as OneToManyLink)?.SetObjectKeys(RelationSetter.CreateList(objectId), false);
		}
	}

	private sealed class ToManyTableRelationSetter : RelationSetter
	{
		public ToManyTableRelationSetter(int relationId)
			: base(relationId)
		{
		}

		public override void SetEmpty(ReferenceObject ro)
		{
			(ro.Links.ToMany.Find(_relationId) as OneToManyTable)?.SetEmptyObjects();
		}

		public override void SetOne(ReferenceObject ro, int objectId)
		{
		}
	}

	private sealed class AnyReferenceLinkRelationSetter : RelationSetter
	{
		public AnyReferenceLinkRelationSetter(int relationId)
			: base(relationId)
		{
		}

		public override void SetEmpty(ReferenceObject ro)
		{
			// Clears all object keys of the any-reference link if the object has one.
			ro.Links.AnyReference.Find(_relationId)?.SetEmptyObjectKeys();
		}

		public override void SetOne(ReferenceObject ro, int objectId)
		{
		}
	}
}
