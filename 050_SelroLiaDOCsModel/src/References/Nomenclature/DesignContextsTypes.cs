/*
 * Class tree of design-context types, exposing one fixed class key, DesignContext, and resolving
 * it through Find.
 */
using System;

using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.Model.References.Nomenclature
{
    public class DesignContextsTypes : SpecialClassTree<DesignContextsType>
    {
        public class Keys
        {
            public Keys()
            {
            }

            /// <summary>
            /// 'Объект с привязанным контекстом'.
            /// </summary>
            public static readonly Guid DesignContext = new Guid("C0254214-1178-4FEF-B7CB-C9CAA5078124");
        }

        internal DesignContextsTypes(ParameterGroup group) : base(group)
        {
        }

        /// <summary>
        /// 'Объект с привязанным контекстом'.
        /// </summary>
        public DesignContextsType DesignContext => Find(Keys.DesignContext);

        /// <summary>
        /// Every class Guid gets a plain DesignContextsType owned by this tree; the Guid itself is
        /// not used here.
        /// </summary>
        protected override DesignContextsType CreateClassObject(Guid classGuid)
        {
            return new DesignContextsType(this);
        }
    }
}
