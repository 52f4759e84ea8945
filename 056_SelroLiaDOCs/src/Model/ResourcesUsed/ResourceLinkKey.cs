/*
 * Immutable value key pairing a parent id with a child id, hashing once at construction and
 * comparing both ids for equality.
 */
using System;

namespace SelroLia.DOCs.Model.ResourcesUsed {
  internal struct ResourceLinkKey : IEquatable<ResourceLinkKey>
  {
    private readonly int _hashCode;
    private readonly int _parentId;
    private readonly int _childId;

    public ResourceLinkKey(int parentId, int childId)
    {
      this._parentId = parentId;
      this._childId = childId;
      // XOR is order-blind, so keys (3,5) and (5,3) share hash 6, yet Equals still tells them
      // apart.
      this._hashCode = this._parentId.GetHashCode() ^ childId.GetHashCode();
    }

    public override int GetHashCode()
    {
      return this._hashCode;
    }

    public override bool Equals(object obj)
    {
      // Null or any other type yields false before the cast.
      return (obj is ResourceLinkKey) && this.Equals((ResourceLinkKey)obj);
    }

    public bool Equals(ResourceLinkKey other)
    {
      return this._parentId == other._parentId && this._childId == other._childId;
    }
  }
}
