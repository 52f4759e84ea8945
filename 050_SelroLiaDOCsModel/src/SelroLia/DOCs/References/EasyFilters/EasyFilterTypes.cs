/*
 * Class tree for the filter-entry reference. It creates EasyFilterType wrappers and exposes the
 * class keyed by Keys.EasyFilterObject through Find.
 */
using System;
using SelroLia.DOCs.Model;
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Search;
using SelroLia.DOCs.Model.Macros;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.References.EasyFilters
{
    public class EasyFilterTypes : SpecialClassTree<EasyFilterType>
    {
        internal EasyFilterTypes( ParameterGroup group ) : base( group )
        {
        }

        public EasyFilterType EasyFilterObject
        {
            get { return Find(Keys.EasyFilterObject); }
        }

		/// <summary>
		/// classGuid is ignored, so each class created here gets an EasyFilterType wrapper of the
		/// same kind.
		/// </summary>
		protected override EasyFilterType CreateClassObject( Guid classGuid )
		{
			return new EasyFilterType( this );
		}
 
        public class Keys
		{
            public static readonly Guid EasyFilterObject = new Guid(0x188b0ef8, 0xbd9a, 0x419d, 0xb6, 0x0b, 0x1b, 0xa2, 0x1c, 0x1c, 0x57, 0x31);
        }
    }
}
