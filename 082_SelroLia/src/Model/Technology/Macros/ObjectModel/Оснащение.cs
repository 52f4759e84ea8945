/*
 * Exposes technological equipment, meaning objects implementing the equipment parameters provider,
 * as the macro type Оснащение with conversions to and from Объект. Both factories reuse whatever
 * the MacroContext returns for the source, and fall back to a new wrapper only on null. The
 * explicit operator hands CastTo an interface check and the private accessor-based factory, and
 * the implicit operator widens back.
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
    public class Оснащение : TechnologicalEquipmentAccessor
    {
        private Оснащение(ObjectAccessor source) : base(source)
        {
        }

        private Оснащение(ITechnologicalEquipmentParametersProvider @object, MacroContext context) : base(@object, context)
        {
        }

        public static Оснащение CreateInstance(ITechnologicalEquipmentParametersProvider @object, MacroContext context)
        {
            // Null input returns null. Otherwise the provider must also be a ReferenceObject, or
            // the cast throws before the context is consulted.
            return (@object == null) ? null : context.GetObjectFromContext<Оснащение>((ReferenceObject)@object, null) ?? new Оснащение(@object, context);
        }

        private static Оснащение CreateInstance(ObjectAccessor source, MacroContext context)
        {
            return context.GetObjectFromContext<Оснащение>(source) ?? new Оснащение(source);
        }

        [Info(Language.RU)]
        public static explicit operator Оснащение(Объект @object)
        {
            // A null argument, or one that is not an ObjectAccessor, short-circuits to null.
            return (@object as ObjectAccessor)?.CastTo(obj => obj is ITechnologicalEquipmentParametersProvider, CreateInstance);
        }

        public static implicit operator Объект(Оснащение @object)
        {
            return @object?.CastFrom<Объект>(Объект.CreateInstance);
        }
    }
}
