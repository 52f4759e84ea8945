/*
 * Represents a filter set that names a target reference by Guid and, optionally, an object-list
 * path inside that reference. It resolves these into the ParameterGroup against which its filter
 * entries' paths are parsed. ReferenceGroup computes the group lazily and caches it together with
 * an evaluated flag. Both are reset when TargetReference or ObjectList changes.
 * EasyFilterObject.GetReferencePath reads ReferenceGroup from its master set, and new entries are
 * created through the EasyFilterObjects link.
 */
using System;
using SelroLia.DOCs.Model;
using SelroLia.DOCs.Model.Macros;
using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.Model.Search;
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Search.Path;

namespace SelroLia.DOCs.References.EasyFilters
{
	public class EasyFilterSetObject : SpecialReferenceObject<EasyFilterSetReference>
	{
		/// <summary>
		/// Set once GetReferenceGroup has run, so a null result is cached as well and is not
		/// recomputed until a relevant parameter changes.
		/// </summary>
		private bool _isEvaluated;
		private ParameterGroup _referenceGroup;

		public ParameterGroup ReferenceGroup
		{
			get
			{
				if (_referenceGroup == null && !_isEvaluated)
					_referenceGroup = GetReferenceGroup();

				return _referenceGroup;
			}
		}

		protected override void OnParameterChanged(Parameter p, object oldValue)
		{
			base.OnParameterChanged(p, oldValue);

			if (p == null || p.ParameterInfo == null)
				return;

			// Only these two parameters feed GetReferenceGroup, so only they invalidate the cached
			// group.
			if (p.ParameterInfo.Guid == FieldKeys.ObjectList ||
				p.ParameterInfo.Guid == FieldKeys.TargetReference)
			{
				_referenceGroup = null;
				_isEvaluated = false;
			}
		}

		/// <summary>
		/// Resolves in stages. An empty target or a reference the catalog cannot find gives null.
		/// An empty ObjectList gives the target reference's Description group. Otherwise ObjectList
		/// is parsed as a path, and only a group item that is a reference or a one-to-many table is
		/// accepted.
		/// </summary>
		private ParameterGroup GetReferenceGroup()
		{
			// Set before any return, so every outcome, null included, counts as evaluated.
			_isEvaluated = true;

			if (TargetReference.IsEmpty)
				return null;

			var targetReference = Reference.Connection.ReferenceCatalog.Find(TargetReference);
			if (targetReference == null)
				return null;

			var masterGroup = targetReference.Description;

			if (ObjectList.IsEmpty)
				return masterGroup;

			ReferencePath path;
			// The path is tried first relative to the target's group, then against the whole
			// connection. For example, a path that fails the first parse but passes the second
			// still proceeds. If both parses fail, the result is null.
			if (!ReferencePath.TryParse(ObjectList, masterGroup, out path) && !ReferencePath.TryParse(ObjectList, Reference.Connection, out path))
				return null;

			var groupItem = path.CurrentItem as GroupPathItem;
			if (groupItem != null)
			{
				var group = groupItem.Group;
				if (group != null)
				{
					// Any other kind of group, or a path whose current item is not a group item,
					// gives null.
					if (group.IsReference || group.IsTableOneToMany)
						return group;
				}
			}

			return null;
		}

		internal EasyFilterSetObject( EasyFilterSetReference reference ) : base( reference )
		{
		}

		#region Свойства

		public EasyFilterSetType Class
		{
			get { return ( EasyFilterSetType )base.Class; }
		}

		public GuidParameter TargetReference
		{
			get { return ( GuidParameter )this[ FieldKeys.TargetReference ]; }
		}
		
		public StringParameter ObjectList
		{
			get { return ( StringParameter )this[ FieldKeys.ObjectList ]; }
		}
		
		public ReferenceObjectCollection EasyFilterObjects
		{
			get { return Links.ToMany[ RelationKeys.EasyFilterObjects ].Objects; }
		}
		
		/// <summary>
		/// Создает объект в Объектах на основании сущности из серверной базы данных по классу объекта.
		/// </summary>
		public ReferenceObject CreateEasyFilter( Guid listObjectClass )
		{
			return CreateListObject( RelationKeys.EasyFilterObjects, listObjectClass );
		}

		/// <summary>
		/// Unlike the Guid overload, this creates the object directly through the link's reference
		/// for the given class object.
		/// </summary>
		public ReferenceObject CreateEasyFilter( ClassObject listObjectClass )
		{
			return Links.ToMany[ RelationKeys.EasyFilterObjects ].LinkReference.CreateReferenceObject( listObjectClass );
		}

		#endregion

		/// <summary>
		/// Guids of TargetReference and ObjectList; OnParameterChanged compares incoming parameters
		/// against them.
		/// </summary>
		public class FieldKeys
        {
            public static readonly Guid TargetReference = new Guid(0xa8d7369f, 0x8713, 0x4b5e, 0x96, 0x23, 0xd3, 0x44, 0x64, 0xa0, 0x4b, 0x02);
            public static readonly Guid ObjectList = new Guid(0x8496da73, 0x5010, 0x458b, 0x98, 0x06, 0x61, 0x0c, 0xc4, 0x14, 0x17, 0xae);
        }
        public class RelationKeys
        {
            public static readonly Guid EasyFilterObjects = new Guid(0xa2363ea3, 0xe15e, 0x42d2, 0xa1, 0xf1, 0x26, 0xec, 0xa3, 0x1f, 0x94, 0x97);
        }
	}
}
