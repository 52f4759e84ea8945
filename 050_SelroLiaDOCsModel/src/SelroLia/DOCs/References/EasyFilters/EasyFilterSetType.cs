/*
 * Class of a filter-set object in the EasyFilterSetTypes tree. IsEasyFilterSetObject reports
 * whether it inherits the class keyed EasyFilterSetTypes.Keys.EasyFilterSetObject.
 */
using System;
using SelroLia.DOCs.Model;
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.References.EasyFilters
{
	public class EasyFilterSetType : ClassObject
	{
		internal EasyFilterSetType( EasyFilterSetTypes owner ) : base( owner )
		{
		}

		public EasyFilterSetTypes Classes
		{
			get { return ( EasyFilterSetTypes )base.Classes; }
		}

		public Boolean IsEasyFilterSetObject
		{
			get { return IsInherit( EasyFilterSetTypes.Keys.EasyFilterSetObject ); }
		}
	}
}
