/*
 * Identifies a parameter, optionally reached through a link id, with value equality, ordering and
 * a short text form. KnownType lets the data contract serializer accept RelationParameter and
 * OrderParameter where a LoadParameter is declared.
 */
using System;
using System.Runtime.Serialization;

namespace SelroLia.DOCs.Data
{
	[DataContract]
	[KnownType(typeof(RelationParameter))]
	[KnownType(typeof(OrderParameter))]
	public class LoadParameter : IComparable<LoadParameter>, IEquatable<LoadParameter>
	{
		public LoadParameter()
		{
		}

        public LoadParameter(int parameterId)
        {
            ParameterId = parameterId;
        }

        public LoadParameter(int linkId, int parameterId)
		{
			LinkId = linkId;
            ParameterId = parameterId;
		}

		[DataMember(Order = 1, EmitDefaultValue = false)]
		public virtual int LinkId
		{
			get;
			set;
		}

		[DataMember(Order = 2, EmitDefaultValue = false)]
		public virtual int ParameterId
		{
			get;
			set;
		}

		public override int GetHashCode()
		{
			// Equal keys always hash alike. XOR also makes (1,2) and (2,1) share hash 3.
			return LinkId ^ ParameterId;
		}

		public override bool Equals(object obj)
		{
			// A non-LoadParameter argument falls back to reference equality.
			var l = obj as LoadParameter;
			if (l == null)
			{
				return base.Equals(obj);
			}
			return Equals(l);
		}

		/// <summary>
		/// Orders by LinkId, then ParameterId, so (0,7) sorts before (1,2); a null other counts as
		/// smaller, giving 1.
		/// </summary>
		public int CompareTo(LoadParameter other)
		{
			int res = 1;
			if (other != null)
			{
				res = LinkId.CompareTo(other.LinkId);
				if (res == 0)
				{
					res = ParameterId.CompareTo(other.ParameterId);
				}
			}
			return res;
		}

		public bool Equals(LoadParameter other)
		{
		    return other != null && other.LinkId == LinkId && other.ParameterId == ParameterId;
		}

		public override string ToString()
		{
			// LinkId 0 prints only the parameter id, for example "7"; otherwise the text is "3:7".
			if (LinkId != 0)
			{
				return LinkId + ":" + ParameterId;
			}
			return ParameterId.ToString();
		}
	}
}
