/*
 * Class-tree node for design contexts whose IsDesignContext reports whether it inherits the
 * DesignContext class key; Classes casts the owner tree to DesignContextsTypes.
 */
using SelroLia.DOCs.Model.Classes;

namespace SelroLia.DOCs.Model.References.Nomenclature
{
    public class DesignContextsType : ClassObject
    {
        internal DesignContextsType(DesignContextsTypes owner) : base(owner)
        {
        }

        public new DesignContextsTypes Classes => (DesignContextsTypes)base.Classes;

        /// <summary>
        /// Является ли класс классом <see cref="DesignContexts.DesignContext"/>.
        /// </summary>
        public bool IsDesignContext
        {
            get
            {
                return IsInherit(DesignContextsTypes.Keys.DesignContext);
            }
        }
    }
}
