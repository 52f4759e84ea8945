/*
 * Pairs a required DesktopObject with an optional ComplexHierarchyLink and compares pairs by value
 * over both parts. The typed Equals, the object override, the hash code and both operators all
 * come down to the same object-and-link comparison.
 */
using System;

namespace SelroLia.DOCs.Model.References.Extensions
{
	public class DesktopObjectWithLink : IEquatable<DesktopObjectWithLink>
	{
		public DesktopObjectWithLink(DesktopObject desktopObject)
		{
			// Rejecting null here lets equality and hashing use DesktopObject without checks.
			DesktopObject = desktopObject ?? throw new ArgumentNullException(nameof(desktopObject));
		}

		public DesktopObjectWithLink(DesktopObject desktopObject, ComplexHierarchyLink link) : this(desktopObject)
		{
			Link = link;
		}

		public DesktopObject DesktopObject { get; }

		public ComplexHierarchyLink Link { get; set ; }

		public ReferenceObjectWithLink ReferenceObjectWithLink
		{
			get
			{
				// Only reference objects convert; each read builds a new wrapper carrying the same
				// link.
				if (DesktopObject is not ReferenceObject referenceObject)
					return null;

				return new ReferenceObjectWithLink(referenceObject, Link);
			}
		}

		public override string ToString()
		{
			if (Link == null)
				return DesktopObject.ToString();
			return Link.ToString();
		}

		public bool Equals(DesktopObjectWithLink other)
		{
			if (other == null)
				return false;

			if (ReferenceEquals(this, other))
				return true;

			// Static object.Equals counts two missing links as equal.
			return DesktopObject.Equals(other.DesktopObject) && Equals(Link, other.Link);
		}

		public override bool Equals(object obj)
		{
			if (obj == null)
				return false;

			if (ReferenceEquals(this, obj))
				return true;

			// An exact type match keeps a derived instance from equalling a base one.
			if (obj.GetType() != GetType())
				return false;

			return Equals((DesktopObjectWithLink) obj);
		}

		public override int GetHashCode()
		{
			unchecked
			{
				// Falls back to 0 when there is no link, so a linkless pair hashes from its object
				// alone.
				return (DesktopObject.GetHashCode() * 397) ^ (Link != null ? Link.GetHashCode() : 0);
			}
		}

		public static bool operator ==(DesktopObjectWithLink left, DesktopObjectWithLink right)
		{
			// object.Equals handles null on either side before calling the Equals(object)
			// override.
			return Equals(left, right);
		}

		public static bool operator !=(DesktopObjectWithLink left, DesktopObjectWithLink right)
		{
			return !Equals(left, right);
		}
	}
}
