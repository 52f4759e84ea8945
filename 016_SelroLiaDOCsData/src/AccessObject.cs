/*
 * Models one access-control entry that ties a user or group, with an access type, direction and
 * optional start and end dates, to a reference, object, stage or link, and carries it through
 * data-contract serialization. Constructors and the static Get build entries for a target key,
 * copying a source entry's fields through Init. CalculateInheritedFrom classifies the entry
 * against that target key, caches the answer and sets some x-prefixed fields on the way, so those
 * fields can change once it runs. Equals and AreUniquesEqualsTo judge sameness over different
 * field sets.
 */
namespace SelroLia.DOCs.Data
{
	using System;
	using System.Diagnostics;
	using System.Runtime.Serialization;

	using SelroLia.DOCs.Common;

	[DebuggerDisplay("[PrimaryKey] {PrimaryKey} [AccessTypeID] {AccessTypeID} [Inherited] {InheritedFrom} [AccessDirection] {AccessDirection} [GroupId] {GroupId} [UserId] {UserId} [ReferenceID] {ReferenceID} [ObjectID] {ObjectID} [StageID] {StageId} [LinkId] {LinkId} [Delete] {Delete} [GroupGuid] {GroupGuid} [StartDate] {StartDate} [EndDate] {EndDate}")]
	[DataContract]
	public class AccessObject
	{
		/// <summary>
		/// Holds the result of the first CalculateInheritedFrom call made while ForObject is set.
		/// It is never cleared, so later changes to ReferenceID, ObjectID or ForObject do not
		/// change what is returned.
		/// </summary>
		private AccessInheritedFrom? _calculateInheritedFromValue;

		public AccessObject()
		{
		}

		public AccessObject(ObjectKey forObjectId)
		{
			ForObject = forObjectId;
		}

		/// <summary>
		/// Init copies neither InheritedFrom nor the cached result, so the copy starts with both
		/// unset and classifies itself afresh against forObjectId.
		/// </summary>
		public AccessObject(AccessObject sourceAccessObject, ObjectKey forObjectId)
		{
			ForObject = forObjectId;
			Init(sourceAccessObject);
		}

		private void Init(AccessObject accessObject)
		{
			PrimaryKey = accessObject.PrimaryKey;
			AccessTypeID = accessObject.AccessTypeID;
			GroupId = accessObject.GroupId;
			UserId = accessObject.UserId;
			ReferenceID = accessObject.ReferenceID;
			ObjectID = accessObject.ObjectID;
			StageId = accessObject.StageId;
			LinkTypeID = accessObject.LinkTypeID;
			LinkId = accessObject.LinkId;
			AccessDirection = accessObject.AccessDirection;
			xAuthorID = accessObject.xAuthorID;
			xReferenceID = accessObject.xReferenceID;
			xObjectID = accessObject.xObjectID;
			xAccessObjectID = accessObject.xAccessObjectID;
			xReferenceAuthorGroupID = accessObject.xReferenceAuthorGroupID;
			GroupGuid = accessObject.GroupGuid;
			Delete = accessObject.Delete;
			OnBehalfOf = accessObject.OnBehalfOf;
			CredentialID = accessObject.CredentialID;
			StartDate = accessObject.StartDate;
			EndDate = accessObject.EndDate;
		}

		/// <summary>
		/// Order fixes the member sequence in the contract. With EmitDefaultValue false, a zero
		/// key, false flag or null value is left out of the serialized form.
		/// </summary>
		[DataMember(Order = 1, EmitDefaultValue = false)]
		public virtual int PrimaryKey { get; set; }

		[DataMember(Order = 2, EmitDefaultValue = false)]
		public virtual AccessTypeID AccessTypeID { get; set; }

		[DataMember(Order = 3, EmitDefaultValue = false)]
		public virtual int GroupId { get; set; }

		[DataMember(Order = 4, EmitDefaultValue = false)]
		public virtual int UserId { get; set; }

		[DataMember(Order = 5, EmitDefaultValue = false)]
		public virtual int ReferenceID { get; set; }

		[DataMember(Order = 6, EmitDefaultValue = false)]
		public virtual int ObjectID { get; set; }

		[DataMember(Order = 7, EmitDefaultValue = false)]
		public virtual int StageId { get; set; }

		[DataMember(Order = 8, EmitDefaultValue = false)]
		public virtual int LinkTypeID { get; set; }

		[DataMember(Order = 9, EmitDefaultValue = false)]
		public virtual int LinkId { get; set; }

		[DataMember(Order = 10, EmitDefaultValue = false)]
		public virtual AccessDirection AccessDirection { get; set; }

		[DataMember(Order = 11, EmitDefaultValue = false)]
		public virtual int xAuthorID { get; set; }

		[DataMember(Order = 12, EmitDefaultValue = false)]
		public virtual int xReferenceID { get; set; }

		[DataMember(Order = 13, EmitDefaultValue = false)]
		public virtual int xObjectID { get; set; }

		[DataMember(Order = 14, EmitDefaultValue = false)]
		public virtual int xAccessObjectID { get; set; }

		[DataMember(Order = 15, EmitDefaultValue = false)]
		public virtual int xReferenceAuthorGroupID { get; set; }

		[DataMember(Order = 16, EmitDefaultValue = false)]
		public virtual Guid GroupGuid { get; set; }

		[DataMember(Order = 17, EmitDefaultValue = false)]
		public virtual bool Delete { get; set; }

		/// <summary>
		/// CalculateInheritedFrom reads this only when ForObject is null; otherwise it computes the
		/// result from the keys.
		/// </summary>
		[DataMember(Order = 18, EmitDefaultValue = false)]
		public virtual AccessInheritedFrom? InheritedFrom { get; set; }

		[DataMember(Order = 19, EmitDefaultValue = false)]
		public virtual ObjectKey ForObject { get; set; }

		[DataMember(Order = 20, EmitDefaultValue = false)]
		public virtual int OnBehalfOf { get; set; }

		[DataMember(Order = 21, EmitDefaultValue = false)]
		public virtual int CredentialID { get; set; }

		[DataMember(Order = 22, EmitDefaultValue = false)]
		public virtual DateTime? StartDate { get; set; }

		[DataMember(Order = 23, EmitDefaultValue = false)]
		public virtual DateTime? EndDate { get; set; }

		public AccessInheritedFrom CalculateInheritedFrom()
		{
			// With no target key there is nothing to compare against, so the stored value (or the
			// enum default when unset) is returned and nothing is cached.
			if (ForObject == null)
			{
				return InheritedFrom.HasValue ? InheritedFrom.Value : default(AccessInheritedFrom);
			}

			if (_calculateInheritedFromValue.HasValue)
			{
				return _calculateInheritedFromValue.Value;
			}

			var entryKey = new ObjectKey(ReferenceID, ObjectID);
			if (ForObject.ReferenceId == entryKey.ReferenceId)
			{
				// Same reference as the target: the branches run in order, so a negative
				// PrimaryKey wins before any key comparison.
				if (PrimaryKey < 0)
				{
					_calculateInheritedFromValue = AccessInheritedFrom.SelfReferenceOrItem;
				}
				else if (ForObject.Equals(entryKey))
				{
					_calculateInheritedFromValue = default(AccessInheritedFrom);
				}
				else if (ForObject.ObjectId > 0 && entryKey.ObjectId > 0)
				{
					// Both sides name different objects under the same reference, so the entry's
					// own object becomes the x-object and the result is Owner.
					xReferenceID = ReferenceID;
					xAccessObjectID = ObjectID;
					xObjectID = ObjectID;
					_calculateInheritedFromValue = AccessInheritedFrom.Owner;
				}
				else if (ForObject.ObjectId > 0 && ObjectID == 0 && AccessTypeID == AccessTypeID.Owner)
				{
					xReferenceID = ReferenceID;
					xAccessObjectID = ForObject.ObjectId;
					xObjectID = ForObject.ObjectId;
					_calculateInheritedFromValue = AccessInheritedFrom.Reference_ByObject;
				}
				else if (ForObject.ObjectId > 0 && ObjectID == 0)
				{
					xReferenceID = ReferenceID;
					_calculateInheritedFromValue = AccessInheritedFrom.Reference;
				}
				else
				{
					_calculateInheritedFromValue = default(AccessInheritedFrom);
				}
			}
			else if (ReferenceID == 0 && ObjectID == 0 && StageId > 0)
			{
				// A stage-only entry is matched against the stored x-key, so ToOwn can only be
				// chosen if xReferenceID and xAccessObjectID were already filled.
				var xKey = new ObjectKey(xReferenceID, xAccessObjectID);
				_calculateInheritedFromValue = (ForObject.Equals(xKey) ? AccessInheritedFrom.ReferenceObject_ToOwn : AccessInheritedFrom.ReferenceObject_ByObject);
			}
			else if (ReferenceID > 0 && ObjectID == 0 && AccessTypeID == AccessTypeID.Owner)
			{
				// For example, ReferenceID 5, ObjectID 0 and AccessTypeID Owner against a target
				// under another reference gives ReferenceAndObject, with xReferenceID 5 and
				// xAccessObjectID 0.
				_calculateInheritedFromValue = AccessInheritedFrom.ReferenceAndObject;
				xReferenceID = ReferenceID;
				xAccessObjectID = ObjectID;
			}
			else if (ReferenceID > 0 && ObjectID == 0)
			{
				xReferenceID = ReferenceID;
				_calculateInheritedFromValue = AccessInheritedFrom.Reference_ToOwn;
			}
			else if (ReferenceID > 0 && ObjectID > 0)
			{
				// This step also rewrites AccessTypeID from Object to LinkedObjects, which changes
				// what Equals and AreUniquesEqualsTo compare afterwards.
				if (AccessTypeID == AccessTypeID.Object)
				{
					AccessTypeID = AccessTypeID.LinkedObjects;
				}
				xReferenceID = ReferenceID;
				xAccessObjectID = ObjectID;
				_calculateInheritedFromValue = AccessInheritedFrom.ObjectLink;
			}

			// If no branch applied, for example ReferenceID, ObjectID and StageId all 0 under
			// another reference, nothing is cached and the call throws InvalidOperationException;
			// the next call tries again.
			return
				_calculateInheritedFromValue ??
				throw new InvalidOperationException(nameof(_calculateInheritedFromValue));
		}

		public override bool Equals(object obj)
		{
			if (ReferenceEquals(this, obj))
				return true;

			// && binds tighter than ||, so a shared nonzero PrimaryKey alone makes two entries
			// equal. Otherwise every listed field must match; ReferenceID, ObjectID and the x
			// fields are not compared.
			return
				obj is AccessObject acl && (
				PrimaryKey != 0 &&
				PrimaryKey == acl.PrimaryKey || (
					UserId == acl.UserId &&
					GroupId == acl.GroupId &&
					StageId == acl.StageId &&
					LinkId == acl.LinkId &&
					AccessTypeID == acl.AccessTypeID &&
					InheritedFrom == acl.InheritedFrom &&
					AccessDirection == acl.AccessDirection &&
					CredentialID == acl.CredentialID &&
					OnBehalfOf == acl.OnBehalfOf &&
					StartDate == acl.StartDate &&
					EndDate == acl.EndDate));
		}

		public override int GetHashCode()
		{
			// Entries can be equal by key alone or by the listed fields alone, so no single field
			// is shared by every pair of equal entries; a constant keeps equal entries hashing alike.
			return 0;
		}

		/// <summary>
		/// Unlike Equals, this ignores PrimaryKey, InheritedFrom, CredentialID and OnBehalfOf and
		/// compares keys, link type and x fields instead. Because CalculateInheritedFrom writes the
		/// x fields, the answer can differ before and after it runs on either entry.
		/// </summary>
		public bool AreUniquesEqualsTo(AccessObject other)
		{
			if (other == null)
			{
				return false;
			}

			if (ReferenceEquals(this, other))
			{
				return true;
			}

			if (AccessTypeID != other.AccessTypeID ||
				GroupId != other.GroupId ||
				UserId != other.UserId ||
				ReferenceID != other.ReferenceID ||
				ObjectID != other.ObjectID ||
				StageId != other.StageId ||
				LinkTypeID != other.LinkTypeID ||
				LinkId != other.LinkId ||
				AccessDirection != other.AccessDirection ||
				xAuthorID != other.xAuthorID ||
				xReferenceID != other.xReferenceID ||
				xObjectID != other.xObjectID ||
				StartDate != other.StartDate ||
				EndDate != other.EndDate)
			{
				return false;
			}

			return true;

		}

		/// <summary>
		/// A fresh copy of a template entry for the same item, so a cached template is never
		/// changed through the copy.
		/// </summary>
		public static AccessObject Get(AccessObject template)
		{
			// A null template throws NullReferenceException when its ForObject is read.
			return new AccessObject(template, template.ForObject);
		}
	}
}
