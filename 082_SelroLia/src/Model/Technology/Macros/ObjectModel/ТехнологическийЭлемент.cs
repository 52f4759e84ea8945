/*
 * Builds the macro-level technological element over a parameters provider. It adds read access to
 * its process and parameters and a way to create parameters. Instances come from the context-first
 * factories, as with the other macro wrappers, and the conversion operators move between this type
 * and Объект. Related objects are wrapped on every property read with this element's Context,
 * rather than stored. Parameter creation runs through one full overload that brackets the base
 * CreateParameter call with change and creation notifications.
 */
using System.Linq;

using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Macros;
using SelroLia.DOCs.Model.Macros.ObjectModel;
using SelroLia.DOCs.Model.Macros.ObjectModel.Collections;
using SelroLia.DOCs.Model.Macros.ObjectModel.System;
using SelroLia.DOCs.Model.Macros.ObjectModel.Types;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.Users;
using SelroLia.DOCs.Model.Structure;
using SelroLia.Model.Technology.References.ParametersProvider;
using SelroLia.Model.Technology.References.Resources;

namespace SelroLia.Model.Technology.Macros.ObjectModel
{
    [TypeInfo(Language.RU, "Технологический элемент")]
    public class ТехнологическийЭлемент : TechnologicalElementAccessor
    {
        #region Конструкторы

        private ТехнологическийЭлемент(ObjectAccessor source) : base(source)
        {
        }

        private ТехнологическийЭлемент(ITechnologicalElementParametersProvider @object, MacroContext context) : base(@object, context)
        {
        }

        public static ТехнологическийЭлемент CreateInstance(ITechnologicalElementParametersProvider @object, MacroContext context)
        {
            // A null provider returns null. A non-null one must be a ReferenceObject, or the cast
            // throws before the context lookup.
            return (@object == null) ? null : context.GetObjectFromContext<ТехнологическийЭлемент>((ReferenceObject)@object, null) ?? new ТехнологическийЭлемент(@object, context);
        }

        private static ТехнологическийЭлемент CreateInstance(ObjectAccessor source, MacroContext context)
        {
            return context.GetObjectFromContext<ТехнологическийЭлемент>(source) ?? new ТехнологическийЭлемент(source);
        }

        [Info(Language.RU)]
        public static explicit operator ТехнологическийЭлемент(Объект @object)
        {
            return (@object as ObjectAccessor)?.CastTo(obj => obj is ITechnologicalElementParametersProvider, CreateInstance);
        }

        public static implicit operator Объект(ТехнологическийЭлемент @object)
        {
            return @object?.CastFrom<Объект>(Объект.CreateInstance);
        }
        #endregion

        #region Свойства

        [Info(Language.RU, "Технологический процесс")]
        public ТехнологическийПроцесс ТехнологическийПроцесс => ТехнологическийПроцесс.CreateInstance(ParametersProvider.TechnologicalProcess, Context);

        [Info(Language.RU)]
        public Параметр[] Параметры => ParametersProvider.Parameters.Select(o => global::SelroLia.Model.Technology.Macros.ObjectModel.Параметр.CreateInstance(o, Context)).ToArray();
        #endregion

        #region Методы

        #region СоздатьПараметр

        [Info(Language.RU, "Создать параметр", EndsWithSemicolon = true)]
        public Параметр СоздатьПараметр()
        {
            // Passes a null Параметр into the full overload.
            return СоздатьПараметр(default(Параметр));
        }

        public Параметр СоздатьПараметр(Объект параметр)
        {
            // Converts the argument with Параметр's explicit operator before delegating, so all
            // overloads end in the same path.
            return СоздатьПараметр((Параметр)параметр);
        }

        [Info(Language.RU, "Создать параметр (параметр)", EndsWithSemicolon = true)]
        public Параметр СоздатьПараметр(Параметр параметр)
        {
            // OnChanging runs before CreateParameter is called. OnCreated is called on the new
            // wrapper only after it has been built, just before it is returned.
            OnChanging();

            var createdParameter = global::SelroLia.Model.Technology.Macros.ObjectModel.Параметр.CreateInstance(CreateParameter(параметр), Context);

            createdParameter.OnCreated();

            return createdParameter;
        }
        #endregion
        #endregion
    }
}
