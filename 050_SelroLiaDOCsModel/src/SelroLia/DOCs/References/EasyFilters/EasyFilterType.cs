/*
 * Class of a filter-entry object in the EasyFilterTypes tree. IsEasyFilterObject reports whether
 * it inherits the class keyed EasyFilterTypes.Keys.EasyFilterObject.
 */
using System;
using SelroLia.DOCs.Model;
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.References.EasyFilters
{
	public class EasyFilterType : ClassObject
	{
		internal EasyFilterType( EasyFilterTypes owner ) : base( owner )
		{
		}

		public EasyFilterTypes Classes
		{
			get { return ( EasyFilterTypes )base.Classes; }
		}

		public Boolean IsEasyFilterObject
		{
			get { return IsInherit( EasyFilterTypes.Keys.EasyFilterObject ); }
		}
	}
}
