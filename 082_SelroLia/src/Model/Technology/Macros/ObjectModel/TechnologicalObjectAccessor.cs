/*
 * Base for accessors that let macros work on a technological object through its
 * parameters-provider interface T. T is recovered from the accessor itself by a cast each time,
 * not kept in a field.
 */
using SelroLia.DOCs.Model.Macros;
using SelroLia.DOCs.Model.Macros.EnumeratorInfo;
using SelroLia.DOCs.Model.Macros.ObjectModel;
using SelroLia.DOCs.Model.Reporting;
using SelroLia.Model.Technology.References.ParametersProvider;

namespace SelroLia.Model.Technology.Macros.ObjectModel
{
    public abstract class TechnologicalObjectAccessor<T> : ObjectAccessor where T : class, ITechnologicalObjectParametersProvider
    {
        protected TechnologicalObjectAccessor(ObjectAccessor source) : base(source)
        {
        }

        public TechnologicalObjectAccessor(T @object, MacroContext context) : base(@object as SelroLia.DOCs.Model.References.ReferenceObject, context, null)
        {
        }

        internal T ParametersProvider
        {
            // The as operator yields null when the converted reference object does not implement
            // T.
            get { return (SelroLia.DOCs.Model.References.ReferenceObject)this as T; }
        }

        protected internal MacroContext Context
        {
            get { return base.Context; }
        }

        protected internal new void OnChanging()
        {
            base.OnChanging();
        }
    }
}
