/*
 * Exposes one technological step to macros as a Russian-named object model over an
 * ITechnologicalStepParametersProvider. Factories first look the step up in the MacroContext and
 * only build a new wrapper when none is found. Read properties convert the provider's related
 * objects (operation, sketch, equipment, materials, parameters, modes, instructions, element) into
 * their own macro wrappers through each type's CreateInstance with the same context. Create
 * methods call OnChanging, build the item through the base class, wrap it, then call OnCreated.
 * Explicit and implicit operators convert between this type and the generic Объект.
 */
using System.Linq;

using SelroLia.DOCs.Model.Macros;
using SelroLia.DOCs.Model.Macros.ObjectModel;
using SelroLia.DOCs.Model.Macros.ObjectModel.Types;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.Resources;

using SelroLia.Model.Technology.References.ParametersProvider;


namespace SelroLia.Model.Technology.Macros.ObjectModel
{
    #region Переход

    [TypeInfo(Language.RU)]
    public partial class Переход : TechnologicalStepAccessor
    {
        #region Конструкторы
        
        /// <summary>
        /// Both constructors are private, so callers obtain instances only through the
        /// CreateInstance factories, which check the context first.
        /// </summary>
        private Переход(ObjectAccessor source) : base(source)
        {
        }

        private Переход(ITechnologicalStepParametersProvider @object, MacroContext context) : base(@object, context)
        {
        }

        public static Переход CreateInstance(ITechnologicalStepParametersProvider @object, MacroContext context)
        {
            // A null provider yields null rather than a wrapper, so missing links read as null in
            // macros.
            if (@object == null)
                return null;
            // The provider must also be a ReferenceObject, or this cast throws
            // InvalidCastException; an accessor already registered in the context for that object
            // is reused instead of a second one being made.
            return context.GetObjectFromContext<Переход>((ReferenceObject)@object, null) ?? new Переход(@object, context);
        }
        
        /// <summary>
        /// Used as the factory by the explicit conversion from Объект.
        /// </summary>
        private static Переход CreateInstance(ObjectAccessor source, MacroContext context)
        {
            return context.GetObjectFromContext<Переход>(source) ?? new Переход(source);
        }

        #endregion

        #region Операции

        [Info(Language.RU)]
        public Операция Операция
        {
            get
            {
                return SelroLia.Model.Technology.Macros.ObjectModel.Операция.CreateInstance(ParametersProvider.Operation, Context);
            }
        }
        
        [Info(Language.RU)]
        public Объект Эскиз
        {
            get
            {
                // The sketch is cast to ReferenceObject before wrapping as a generic Объект.
                return Объект.CreateInstance((ReferenceObject)ParametersProvider.Sketch, Context);
            }
        }
        
        [Info(Language.RU)]
        public Оснащение[] Оснащение
        {
            get
            {
                // Each read builds a new array, so changing the array does not change the step;
                // two equipment items give a two-element array, each item resolved through the
                // context.
                return ParametersProvider.Equipments.Select(o => SelroLia.Model.Technology.Macros.ObjectModel.Оснащение.CreateInstance(o, Context)).ToArray();
            }
        }
        
        [Info(Language.RU)]
        public Материал[] Материалы
        {
            get
            {
                return ParametersProvider.Materials.Select(o => SelroLia.Model.Technology.Macros.ObjectModel.Материал.CreateInstance(o, Context)).ToArray();
            }
        }
        
        [Info(Language.RU)]
        public Параметр[] Параметры
        {
            get
            {
                return ParametersProvider.Parameters.Select(o => SelroLia.Model.Technology.Macros.ObjectModel.Параметр.CreateInstance(o, Context)).ToArray();
            }
        }
        
        [Info(Language.RU)]
        public Режим[] Режимы
        {
            get
            {
                return ParametersProvider.ProcessingModes.Select(o => SelroLia.Model.Technology.Macros.ObjectModel.Режим.CreateInstance(o, Context)).ToArray();
            }
        }
        
        [Info(Language.RU)]
        public Инструкция[] Инструкции
        {
            get
            {
                return ParametersProvider.Instructions.Select(o => SelroLia.Model.Technology.Macros.ObjectModel.Инструкция.CreateInstance(o, Context)).ToArray();
            }
        }
        
        [Info(Language.RU, "Технологический элемент перехода")]
        public ТехнологическийЭлемент ТехнологическийЭлемент
        {
            get
            {
                return SelroLia.Model.Technology.Macros.ObjectModel.ТехнологическийЭлемент.CreateInstance(ParametersProvider.TechnologicalElement, Context);
            }
        }
        
        [Info(Language.RU, "Создать параметр", EndsWithSemicolon = true)]
        public Параметр СоздатьПараметр()
        {
            // The typed null selects the Параметр overload, so creation without a template runs
            // the same sequence.
            return СоздатьПараметр((Параметр)null);
        }

        public Параметр СоздатьПараметр(Объект параметр)
        {
            // Converting to Параметр routes this overload into the shared creation sequence below.
            return СоздатьПараметр((Параметр)параметр);
        }
        
        [Info(Language.RU, "Создать параметр (параметр)", EndsWithSemicolon = true)]
        public Параметр СоздатьПараметр(Параметр параметр)
        {
            // OnChanging runs before the new parameter is created, and OnCreated only after it is
            // wrapped, so the step and the new object are notified in that order.
            OnChanging();
            var obj = SelroLia.Model.Technology.Macros.ObjectModel.Параметр.CreateInstance(CreateParameter(параметр), Context);
            obj.OnCreated();
            return obj;
        }
        
        [Info(Language.RU, "Создать режим", EndsWithSemicolon = true)]
        public Режим СоздатьРежим(string параметрОбработки)
        {
            // The processing-parameter string is passed unchanged to CreateProcessingMode; the
            // same change-then-created order applies.
            OnChanging();
            var obj = Режим.CreateInstance(CreateProcessingMode(параметрОбработки), Context);
            obj.OnCreated();
            return obj;
        }
        
        [Info(Language.RU, "Создать оснащение (фильтр)", EndsWithSemicolon = true)]
        public Оснащение СоздатьОснащение(string фильтр)
        {
            // The filter string goes to CreateEquipment, which chooses the equipment.
            OnChanging();
            var obj = SelroLia.Model.Technology.Macros.ObjectModel.Оснащение.CreateInstance(CreateEquipment(фильтр), Context);
            obj.OnCreated();
            return obj;
        }
        
        [Info(Language.RU, "Создать оснащение (объект сто)", EndsWithSemicolon = true)]
        public Оснащение СоздатьОснащение(Объект сто)
        {
            // Here the equipment comes from the given object through CreateEquipmentObject instead
            // of a filter string.
            OnChanging();
            var obj = SelroLia.Model.Technology.Macros.ObjectModel.Оснащение.CreateInstance(CreateEquipmentObject(сто), Context);
            obj.OnCreated();
            return obj;
        }

        #endregion
    }
    
    #endregion
    #region Приведение типов

    public partial class Переход
    {
        [Info(Language.RU)]
        public static explicit operator Переход(Объект @object)
        {
            // Null maps to null; otherwise the conversion is allowed only when the underlying
            // object implements ITechnologicalStepParametersProvider, and the private factory
            // builds or reuses the wrapper.
            return @object?.CastTo<Переход>(obj => obj is ITechnologicalStepParametersProvider, CreateInstance);
        }

        public static implicit operator Объект(Переход @object)
        {
            // Null stays null; otherwise the step is rewrapped as a generic Объект through its
            // CreateInstance.
            return @object?.CastFrom<Объект>(SelroLia.DOCs.Model.Macros.ObjectModel.Объект.CreateInstance);
        }
    }

    #endregion
}
