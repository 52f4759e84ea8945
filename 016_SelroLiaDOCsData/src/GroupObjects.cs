/*
 * Pairs a group id with a list of objects and renders both for logs and the debugger.
 * LinkedObjectsCollection is a dictionary of ReferenceLinkedObjects keyed by int, and it can
 * report whether any entry carries settings.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using SelroLia.DOCs.Common.Converters;
using SelroLia.DOCs.Common.Interfaces;

namespace SelroLia.DOCs.Data
{
	[DataContract]

	[System.Diagnostics.DebuggerDisplay("{ToLogString()}")]
	public class GroupObjects<T> : IToLogString
	{
		/// <summary>
		/// Group 0 with an empty list.
		/// </summary>
		public GroupObjects()
			: this(0)
		{
		}

		public GroupObjects(int groupId)
		{
            GroupId     = groupId;
            Objects     = new List<T>();
		}

        public GroupObjects(int groupId, IEnumerable<T> collection)
        {
            GroupId = groupId;
            // Copies the sequence into a new list; a null collection throws.
            Objects = collection.ToList();
        }

		[DataMember(Order = 1, EmitDefaultValue = false)]
        [System.Xml.Serialization.XmlAttribute]
        public virtual int GroupId
		{
			get;
			set;
		}

		[DataMember(Order = 2, EmitDefaultValue = false)]
		public virtual List<T> Objects
		{
			get;
            set;
		}

        public string ToLogString()
        {
            return $"GroupId:{GroupId}: Objects:{ObjectToStringConverter.Convert(Objects, null)}";
        }
	}

	public class LinkedObjectsCollection : Dictionary<int, ReferenceLinkedObjects>
	{
        /// <summary>
        /// True when at least one entry has non-null Settings; an empty dictionary gives false.
        /// </summary>
        public bool HasSettings()
        {
            return Values.Any(objs => objs.Settings != null);
        }
	}
}
