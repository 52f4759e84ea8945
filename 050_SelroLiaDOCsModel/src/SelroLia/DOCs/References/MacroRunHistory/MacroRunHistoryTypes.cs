/*
 * Class tree for the macro run history reference. It creates MacroRunHistoryType wrappers and
 * exposes the class keyed by Keys.Record through Find.
 */
using System;
using SelroLia.DOCs.Model;
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Search;
using SelroLia.DOCs.Model.Macros;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.References.MacroRunHistory
{
    public class MacroRunHistoryTypes : SpecialClassTree<MacroRunHistoryType>
    {
        internal MacroRunHistoryTypes( ParameterGroup group ) : base( group )
        {
        }

        public MacroRunHistoryType Record
        {
            get { return Find(Keys.Record); }
        }

		/// <summary>
		/// classGuid is ignored, so each class created here becomes the same kind of
		/// MacroRunHistoryType wrapper.
		/// </summary>
		protected override MacroRunHistoryType CreateClassObject( Guid classGuid )
		{
			return new MacroRunHistoryType( this );
		}
 
        public class Keys
		{
            public static readonly Guid Record = new Guid(0x1e942561, 0x8d20, 0x4862, 0x9a, 0x70, 0x71, 0xa6, 0xf0, 0x2d, 0x49, 0x3e);
        }
    }
}
