/*
 * Wraps one filter entry stored under a filter set. It turns the entry's Path text into a
 * ReferencePath, parsed against the reference group reported by its master EasyFilterSetObject.
 * The result is cached in _path. The cache is dropped when the Path parameter changes or when the
 * set reports a different group.
 */
using System;
using SelroLia.DOCs.Model;
using SelroLia.DOCs.Model.Macros;
using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.Model.Search.Path;

namespace SelroLia.DOCs.References.EasyFilters
{
	public class EasyFilterObject : SpecialReferenceObject<EasyFilterReference>
	{
		/// <summary>
		/// Cached parse of Path. Null means either not parsed yet or the last parse failed, so the
		/// next GetReferencePath call parses again.
		/// </summary>
		private ReferencePath _path;

		/// <summary>
		/// Returns null in four cases: the master object is not an EasyFilterSetObject, the set has
		/// no reference group, Path is empty, or Path fails to parse.
		/// </summary>
		public ReferencePath GetReferencePath()
		{
			var easyFilterSetObject = MasterObject as EasyFilterSetObject;
			if (easyFilterSetObject == null)
				return null;

			var referenceGroup = easyFilterSetObject.ReferenceGroup;
			if (referenceGroup == null)
				return null;

			// The cached path is kept only while its MasterGroup is the same group the set reports
			// now.
			if (_path != null && referenceGroup != _path.MasterGroup)
				_path = null;

			if (_path == null && !string.IsNullOrEmpty(Path))
			{
				// A failed parse sets _path to null explicitly, so whatever the out argument
				// received is not kept as a result.
				if (!ReferencePath.TryParse(Path, referenceGroup, out _path))
					_path = null;
			}

			return _path;
		}

		protected override void OnParameterChanged(Parameter p, object oldValue)
		{
			base.OnParameterChanged(p, oldValue);

			if (p == null || p.ParameterInfo == null)
				return;

			// Only edits to Path reset the cache; changes to other parameters leave it in place.
			if (p.ParameterInfo.Guid == FieldKeys.Path)
				_path = null;
		}

		internal EasyFilterObject( EasyFilterReference reference ) : base( reference )
		{
		}

		#region Свойства

		public EasyFilterType Class
		{
			get { return ( EasyFilterType )base.Class; }
		}


		public StringParameter Name
		{
			get { return ( StringParameter )this[ FieldKeys.Name ]; }
		}
		
		public StringParameter Path
		{
			get { return ( StringParameter )this[ FieldKeys.Path ]; }
		}

		#endregion

		/// <summary>
		/// Guids that select this object's parameters through the indexer.
		/// </summary>
		public class FieldKeys
        {
            public static readonly Guid Name = new Guid(0x3d2edba8, 0xfcfd, 0x46e5, 0xbb, 0x2f, 0x39, 0x56, 0x40, 0x98, 0x25, 0x44);
            public static readonly Guid Path = new Guid(0x84d2e036, 0xe2d7, 0x4953, 0x9b, 0xac, 0x2b, 0x4e, 0x4e, 0x1e, 0xe2, 0xf3);
        }
	}
}
