/*
 * Identifies a relation by an optional link id and a relation id. It gives value equality on both
 * ids and an ordering by link id, then relation id. ToString gives "link:relation", or just the
 * relation id when the link id is 0.
 */
using System;
using System.Runtime.Serialization;

namespace SelroLia.DOCs.Data
{
	[DataContract]
	public class CheckRelation : IComparable<CheckRelation>, IEquatable<CheckRelation>
	{
		public CheckRelation(int relationId)
		{
			RelationId = relationId;
		}

		public CheckRelation(int linkId, int relationId)
		{
			LinkId = linkId;
			RelationId = relationId;
		}

		/// <summary>
		/// ID связи
		/// </summary>
		[DataMember(Order = 1, EmitDefaultValue = false)]
		public virtual int LinkId { get; set; }

		/// <summary>
		/// ID вид отношения
		/// </summary>
		[DataMember(Order = 2, EmitDefaultValue = false)]
		public virtual int RelationId { get; set; }

		public override int GetHashCode()
		{
			// XOR keeps equal pairs on equal hashes but lets swapped pairs collide; e.g. (1,2) and
			// (2,1) both give 3.
			return LinkId ^ RelationId;
		}

		public override bool Equals(object obj)
		{
			var other = obj as CheckRelation;

			// Objects that are not a CheckRelation fall back to reference equality, which yields
			// false for them.
			return other == null ? base.Equals(obj) : Equals(other);
		}

		/// <summary>
		/// Сравнение
		/// </summary>
		/// <param name="other">Объект для сравнения</param>
		/// <returns>Результат сравнения</returns>
		public int CompareTo(CheckRelation other)
		{
			// Starting at 1 makes a null other sort before this instance.
			var comparison = 1;
			if (other != null)
			{
				comparison = LinkId.CompareTo(other.LinkId);
				if (comparison == 0)
					comparison = RelationId.CompareTo(other.RelationId);
			}

			return comparison;
		}

		public bool Equals(CheckRelation other)
		{
			return other != null && other.LinkId == LinkId && other.RelationId == RelationId;
		}

		public override string ToString()
		{
			return LinkId != 0 ? LinkId + ":" + RelationId : RelationId.ToString();
		}
	}
}
