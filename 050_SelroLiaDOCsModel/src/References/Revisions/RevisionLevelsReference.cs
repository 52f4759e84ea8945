/*
 * Holds the revision levels belonging to one naming rule and builds the right level object for
 * each class. The factory creates both the reference and its class tree from the same parameter
 * group. The class tree always yields one RevisionLevelsType. Whether a class is alphabetic or
 * numeric is decided by inheritance from one of two fixed key Guids. Reordering the levels makes
 * the owning naming rule recompute its sorted level list.
 */
using System.Collections.Generic;
using System;

using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.References.Revisions
{
	using Messages = SelroLia.DOCs.Resources.Strings.Messages;
	public class RevisionLevelsReference : SpecialReference<RevisionLevelObject>
	{
        /// <summary>
        /// The base handler runs first. Then the master naming rule rebuilds SortedRevisionLevels,
        /// so NumberInRule, name parsing and comparison follow the new order.
        /// </summary>
        protected override void OnObjectOrderChanged(IEnumerable<KeyValuePair<int, ReferenceObject>> objectsWithOldOrders)
        {
            base.OnObjectOrderChanged(objectsWithOldOrders);

			((RevisionNamingRuleObject)LinkInfo.MasterObject).CalculateSortedRevisionLevels();
        }

		/// <summary>
		/// Pairs the reference with its class tree, both constructed over the same master parameter
		/// group.
		/// </summary>
		public class Factory : SpecialReferenceFactory<RevisionLevelsReference, RevisionLevelsTypes>
		{
			internal Factory()
			{
			}

			public override RevisionLevelsReference CreateReference(ParameterGroup masterGroup)
			{
				return new RevisionLevelsReference(masterGroup);
			}

			public override RevisionLevelsTypes CreateClassTree(ParameterGroup masterGroup)
			{
				return new RevisionLevelsTypes(masterGroup);
			}
		}

		#region Конструкторы

		private RevisionLevelsReference(ParameterGroup masterGroup) : base(masterGroup)
		{
		}

		#endregion

		public RevisionLevelsTypes Classes => (RevisionLevelsTypes)base.Classes;

        /// <summary>
        /// Returns null for classes that are not RevisionLevelsType. Alphabetic is checked first,
        /// so a class inheriting both keys gets an alphabetic level. A class inheriting neither key
        /// causes an ArgumentException.
        /// </summary>
        protected override RevisionLevelObject CreateReferenceObjectForClass(ClassObject classObject)
		{
			RevisionLevelsType revisionLevelsType = classObject as RevisionLevelsType;
			if (revisionLevelsType == null)
				return null;

			if (revisionLevelsType.IsAlphabeticRevisionLevel)
			{
				return new AlphabeticRevisionLevelObject(this);
			}
			if (revisionLevelsType.IsNumericRevisionLevel)
			{
				return new NumericRevisionLevelObject(this);
			}

			throw new ArgumentException(string.Format(Messages.ClassNotSupportedError, GetType().Name, classObject), "classObject");
		}
	}

	public class RevisionLevelsType : ClassObject
	{
		internal RevisionLevelsType(RevisionLevelsTypes owner) : base(owner)
		{
		}

		public RevisionLevelsTypes Classes => (RevisionLevelsTypes)base.Classes;

		/// <summary>
		/// True when this class is, or descends from, the alphabetic key class.
		/// </summary>
		public bool IsAlphabeticRevisionLevel => this.IsInherit(RevisionLevelsTypes.Keys.AlphabeticRevisionLevel);

		public bool IsNumericRevisionLevel => this.IsInherit(RevisionLevelsTypes.Keys.NumericRevisionLevel);
	}

	public class RevisionLevelsTypes : SpecialClassTree<RevisionLevelsType>
	{
		public class Keys
        {
            public static readonly System.Guid AlphabeticRevisionLevel = new System.Guid("c0e7e46e-75fa-4772-81d3-dcc599efb23c");
			public static readonly System.Guid NumericRevisionLevel = new System.Guid("8447c87e-1eed-4302-90bc-297d41a7b167");
		}

		#region Конструкторы
		internal RevisionLevelsTypes(ParameterGroup group) : base(group)
		{
		}
		#endregion

		#region Find

		/// <summary>
		/// Looks up the root class by its fixed key. The result depends on that class existing in
		/// the tree.
		/// </summary>
		public RevisionLevelsType AlphabeticRevisionLevel => this.Find(Keys.AlphabeticRevisionLevel);

		public RevisionLevelsType NumericRevisionLevel => this.Find(Keys.NumericRevisionLevel);

		#endregion

		#region CreateClassObject

		/// <summary>
		/// The Guid is ignored: every class node is the same type, and its kind comes from
		/// IsInherit checks.
		/// </summary>
		protected override RevisionLevelsType CreateClassObject(System.Guid classGuid)
		{
			return new RevisionLevelsType(this);
		}
		#endregion
	}
}
