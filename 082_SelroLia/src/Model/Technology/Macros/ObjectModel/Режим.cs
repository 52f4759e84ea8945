/*
 * Presents a processing mode provider as the macro object Режим and links it to the generic Объект
 * type. Construction goes through the context first. A wrapper is built only when
 * GetObjectFromContext finds nothing, by provider plus context or by existing accessor. Narrowing
 * from Объект tests for IProcessingModeParametersProvider, and widening delegates to
 * Объект.CreateInstance.
 */
using SelroLia.DOCs.Model.Macros;
using SelroLia.DOCs.Model.Macros.ObjectModel;
using SelroLia.DOCs.Model.Macros.ObjectModel.Collections;
using SelroLia.DOCs.Model.Macros.ObjectModel.Types;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.Structure;
using SelroLia.Model.Technology.References.ParametersProvider;
using SelroLia.Model.Technology.References.Resources;

namespace SelroLia.Model.Technology.Macros.ObjectModel
{
    [TypeInfo(Language.RU)]
    public class Режим : ProcessingModeAccessor
    {
        private Режим(ObjectAccessor source) : base(source)
        {
        }

        private Режим(IProcessingModeParametersProvider @object, MacroContext context) : base(@object, context)
        {
        }

        public static Режим CreateInstance(IProcessingModeParametersProvider @object, MacroContext context)
        {
            // Null gives null. The provider is cast to ReferenceObject for the context lookup,
            // which throws for providers of any other type.
            return (@object == null) ? null : context.GetObjectFromContext<Режим>((ReferenceObject)@object, null) ?? new Режим(@object, context);
        }

        private static Режим CreateInstance(ObjectAccessor source, MacroContext context)
        {
            return context.GetObjectFromContext<Режим>(source) ?? new Режим(source);
        }

        [Info(Language.RU)]
        public static explicit operator Режим(Объект @object)
        {
            return (@object as ObjectAccessor)?.CastTo(obj => obj is IProcessingModeParametersProvider, CreateInstance);
        }

        public static implicit operator Объект(Режим processingMode)
        {
            // The null-conditional call makes a null Режим convert to a null Объект.
            return processingMode?.CastFrom<Объект>(Объект.CreateInstance);
        }
    }
}
