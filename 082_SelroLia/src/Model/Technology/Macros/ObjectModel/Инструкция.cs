/*
 * Wraps an object exposing the technological instruction parameters provider as the macro object
 * Инструкция and converts it to and from the generic Объект. Both factories first ask the
 * MacroContext for an object already held for the same source, and construct a new wrapper only
 * when that lookup returns null. The explicit operator narrows an Объект after checking for the
 * provider interface, and the implicit operator widens back.
 */
using SelroLia.DOCs.Model.Macros;
using SelroLia.DOCs.Model.Macros.ObjectModel;
using SelroLia.DOCs.Model.Macros.ObjectModel.Collections;
using SelroLia.DOCs.Model.Macros.ObjectModel.Types;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.Structure;
using SelroLia.Model.Technology.References.ParametersProvider;
using SelroLia.Model.Technology.References.Resources;
using SelroLia.Model.Technology.TechnologicalElements.Instructions;

namespace SelroLia.Model.Technology.Macros.ObjectModel
{
    [TypeInfo(Language.RU)]
    public class Инструкция : TechnologicalInstructionAccessor
    {
        private Инструкция(ObjectAccessor source) : base(source)
        {
        }

        private Инструкция(ITechnologicalInstructionParametersProvider @object, MacroContext context) : base(@object, context)
        {
        }

        public static Инструкция CreateInstance(ITechnologicalInstructionParametersProvider @object, MacroContext context)
        {
            // A null provider yields null. A non-null provider is cast to ReferenceObject, so a
            // provider that is not a ReferenceObject throws InvalidCastException.
            return (@object == null) ? null : context.GetObjectFromContext<Инструкция>((ReferenceObject)@object, null) ?? new Инструкция(@object, context);
        }

        private static Инструкция CreateInstance(ObjectAccessor source, MacroContext context)
        {
            return context.GetObjectFromContext<Инструкция>(source) ?? new Инструкция(source);
        }

        [Info(Language.RU)]
        public static explicit operator Инструкция(Объект @object)
        {
            // An Объект that is not an ObjectAccessor gives null without calling CastTo.
            return (@object as ObjectAccessor)?.CastTo(obj => obj is ITechnologicalInstructionParametersProvider, CreateInstance);
        }

        public static implicit operator Объект(Инструкция @object)
        {
            return @object?.CastFrom<Объект>(Объект.CreateInstance);
        }
    }
}
