/*
 * Class tree for the filter-set reference. It creates an EasyFilterSetType wrapper for each class
 * Guid it is asked for and exposes the class keyed by Keys.EasyFilterSetObject through Find.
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
    public class EasyFilterSetTypes : SpecialClassTree<EasyFilterSetType>
    {
        internal EasyFilterSetTypes( ParameterGroup group ) : base( group )
        {
        }

        public EasyFilterSetType EasyFilterSetObject
        {
            get { return Find(Keys.EasyFilterSetObject); }
        }

		/// <summary>
		/// classGuid is not used here, so every class this method creates becomes the same kind of
		/// EasyFilterSetType wrapper.
		/// </summary>
		protected override EasyFilterSetType CreateClassObject( Guid classGuid )
		{
			return new EasyFilterSetType( this );
		}
 
        public class Keys
		{
            public static readonly Guid EasyFilterSetObject = new Guid(0xcf42dab7, 0xc16e, 0x49aa, 0xaa, 0x16, 0xd0, 0xeb, 0xc6, 0x53, 0x15, 0x7a);
        }
    }
}
