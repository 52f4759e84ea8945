/*
 * Gives accessors for one drawing-object subtype T a typed view of the object held by the base
 * accessor.
 */
using SelroLia.DOCs.Model.FilePreview.CADInteraction;

namespace SelroLia.Model.Technology.Macros.Expressions.CadAccessors
{
    public abstract class TypifiedCADObjectParameterAccessor<T> : BaseCADObjectParameterAccessor where T : CADObject
    {
        /// <summary>
        /// Accepting only T here is what lets CADObj cast the stored object back to T.
        /// </summary>
        internal TypifiedCADObjectParameterAccessor(T obj)
            : base(obj)
        {
        }

        /// <summary>
        /// Объект чертежа типа, с которым работает аксессор.
        /// </summary>
        protected new T CADObj => (T)base.CADObj;
    }
}
