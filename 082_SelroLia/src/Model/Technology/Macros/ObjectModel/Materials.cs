/*
 * Wraps a technological material for the macro object model, and exposes its consumption-rate unit
 * and supplier as Объект wrappers built in the same MacroContext. Both factories ask the context
 * for an existing Материал first and construct one only when the context returns null. Conversions
 * go both ways between Материал and Объект.
 */
using SelroLia.DOCs.Model.Macros;
using SelroLia.DOCs.Model.Macros.ObjectModel;
using SelroLia.DOCs.Model.Macros.ObjectModel.Types;
using SelroLia.DOCs.Model.References;

namespace SelroLia.Model.Technology.Macros.ObjectModel
{
    [TypeInfo(Language.RU)]
    public class Материал : TechnologicalMaterialAccessor
    {
        private Материал(ObjectAccessor source) :
            base(source)
        {
        }

        private Материал(References.ParametersProvider.ITechnologicalMaterialParametersProvider @object, MacroContext context) :
            base(@object, context)
        {
        }

        public static Материал CreateInstance(References.ParametersProvider.ITechnologicalMaterialParametersProvider @object, MacroContext context)
        {
            // A null provider gives null rather than an empty wrapper, so callers must check the
            // result.
            if (@object == null)
                return null;
            // The context lookup comes first, and a new Материал is built only when it returns
            // null.
            return context.GetObjectFromContext<Материал>((ReferenceObject)@object, null) ?? new Материал(@object, context);
        }

        /// <summary>
        /// This overload is the factory handed to CastTo in the explicit conversion below.
        /// </summary>
        private static Материал CreateInstance(ObjectAccessor source, MacroContext context)
        {
            return context.GetObjectFromContext<Материал>(source) ?? new Материал(source);
        }

        [Info(Language.RU, "Единица измерения нормы расхода")]
        public Объект ЕиНормыРасхода
        {
            get
            {
                return Объект.CreateInstance((ReferenceObject)ParametersProvider.ConsumptionRateUnit, Context);
            }
        }

        [Info(Language.RU)]
        public Объект Поставщик
        {
            get
            {
                return Объект.CreateInstance((ReferenceObject)ParametersProvider.Supplier, Context);
            }
        }

        [Info(Language.RU)]
        public static explicit operator Материал(Объект @object)
        {
            // Casting to object compares the reference directly, bypassing any user-defined
            // equality operator on Объект.
            if ((object)@object != null)
                return @object.CastTo<Материал>(obj => obj is References.ParametersProvider.ITechnologicalMaterialParametersProvider, CreateInstance);
            return null;
        }

        public static implicit operator Объект(Материал @object)
        {
            // A null Материал converts to null, as in the explicit operator.
            if ((object)@object != null)
                return @object.CastFrom<Объект>(Объект.CreateInstance);
            return null;
        }
    }
}
