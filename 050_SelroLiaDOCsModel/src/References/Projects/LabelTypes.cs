/*
 * Class tree of the labels reference that builds a LabelType for every class GUID it is asked for,
 * without looking at the GUID itself; Keys.Label is the class that LabelType.IsLabel tests for.
 */
using System;

using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.Model.References.Projects
{
    public class LabelTypes : SpecialClassTree<LabelType>
    {
        public static class Keys
        {
            public static readonly Guid Label = new Guid( "d4d211fe-beca-4a10-8e1d-9a391bdca8d8" );
        }

        internal LabelTypes( ParameterGroup group )
            : base( group )
        {
        }

        protected override LabelType CreateClassObject( Guid classGuid )
        {
            return new LabelType( this );
        }
    }
}
